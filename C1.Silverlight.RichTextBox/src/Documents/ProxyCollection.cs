using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents the collection of document elements of specified type. Used to get the 
    /// collection of children of document elements.
    /// </summary>
    public class ProxyCollection<T> : IList<T>, IList
        where T : C1TextElement
    {
        /// <summary>
        /// The underlying list is shared, not copied; every change made through this proxy lands in
        /// the owner's children, and elements of other types stay in place.
        /// </summary>
        private IList<C1TextElement> _list;

        internal ProxyCollection(IList<C1TextElement> list)
        {
            this._list = list;
        }

        /// <summary>
        /// Gets the index of the specified object in the collection.
        /// </summary>
        /// <param name="item">Object to get the index of.</param>
        /// <returns>The index of the specified object in the collection.</returns>
        public int IndexOf(T item)
        {
            // Indices count only elements of type T, so a result here is a position in the
            // filtered view, not in the underlying list.
            int index = 0;
            foreach (T t in EnumerateT())
            {
                if (t == item)
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Inserts an item to the collection at the specified index.
        /// </summary>
        /// <param name="index">Index to insert item at.</param>
        /// <param name="item">Object to insert.</param>
        public void Insert(int index, T item)
        {
            // The proxy index is mapped to a position in the full list. An index equal to Count
            // appends at the end.
            _list.Insert(TransformIndex(index), item);
        }

        /// <summary>
        /// Removes an item at the specified index.
        /// </summary>
        /// <param name="index">Index to remove item from.</param>
        public void RemoveAt(int index)
        {
            _list.RemoveAt(TransformIndex(index));
        }

        /// <summary>
        /// Gets or sets an item at the specified index.
        /// </summary>
        /// <param name="index">Index for get or set items.</param>
        /// <returns>An item at the specified index.</returns>
        public T this[int index]
        {
            get
            {
                // This walks the filtered sequence each time, so indexed access costs O(n).
                return EnumerateT().ElementAt<T>(index);
            }
            set
            {
                _list[TransformIndex(index)] = value;
            }
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="item">Item to add.</param>
        public void Add(T item)
        {
            _list.Add(item);
        }

        /// <summary>
        /// Removes all elements from collection.
        /// </summary>
        public void Clear()
        {
            // When every element is a T, one Clear is enough. Otherwise only the T elements are
            // removed, and ToList takes a snapshot so the list is not changed while it is being
            // enumerated.
            if (_list.All(e => e is T))
                _list.Clear();
            else
                foreach (T t in EnumerateT().ToList())
                    _list.Remove(t);
        }

        /// <summary>
        /// Specifies whether the collection contains the given item.
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <returns>True if collection contains the item; otherwise false.</returns>
        public bool Contains(T item)
        {
            // Checks the full list, which gives the same answer because the item is a T.
            return _list.Contains(item);
        }

        /// <summary>
        /// Copies collection to the given array.
        /// </summary>
        /// <param name="array">An array to copy to.</param>
        /// <param name="arrayIndex">An index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            this.EnumerateT().ToList().CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the count of items in collection. 
        /// </summary>
        public int Count
        {
            get
            {
                // Recounted on every call. Loops that test Count on each pass are quadratic.
                return EnumerateT().Count();
            }
        }

        /// <summary>
        /// Gets a value specifying whether collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _list.IsReadOnly;
            }
        }

        /// <summary>
        /// Removes an item from collection.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        /// <returns>True if item is removed from collection; otherwise false.</returns>
        public bool Remove(T item)
        {
            return _list.Remove(item);
        }

        /// <summary>
        /// Gets the enumerator for the item of given collection.
        /// </summary>
        /// <returns>Enumerator of the items of the collection.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return EnumerateT().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #region implementation details
        /// <summary>
        /// Lazy filter over the live list, so results follow later changes and must not be
        /// enumerated while the list is being changed.
        /// </summary>
        private IEnumerable<T> EnumerateT()
        {
            return _list.Where<C1TextElement>(el => el is T).Cast<T>();
        }

        /// <summary>
        /// Maps a proxy index to a full-list index. For example, with list [A:T, b, C:T], proxy
        /// index 1 maps to 2.
        /// </summary>
        private int TransformIndex(int index)
        {
            int listIndex = 0;
            foreach (C1TextElement element in _list)
            {
                if (element is T)
                {
                    if (index == 0)
                        return listIndex;
                    index--;
                }
                // Counts every element, T or not, so the result is a position in the full list.
                listIndex++;
            }
            // Past the last T, the leftover index is added to the list length. For example, with 3
            // elements of which 2 are T, proxy index 2 gives 3 (append) and proxy index 3 gives 4.
            return _list.Count + index;
        }
        #endregion

        #region statisfication IList
        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="value">Item to add.</param>
        /// <returns>A system-specific collection index value, which 
        /// contains the position at which the value has been added.</returns>
        public int Add(object value)
        {
            // Values that are not T are ignored silently, and -1 is returned for them.
            if (!(value is T))
                return -1;
            this.Add((T)value);
            return this.Count - 1;
        }

        /// <summary>
        /// Specifies whether the collection contains the given item.
        /// </summary>
        /// <param name="value">Item to check.</param>
        /// <returns>True if collection contains the item; otherwise false.</returns>
        public bool Contains(object value)
        {
            return (value is T) && this.Contains((T)value);
        }

        /// <summary>
        /// Gets the index of the specified object in the collection.
        /// </summary>
        /// <param name="value">Object to get the index of.</param>
        /// <returns>The index of the specified object in the collection.</returns>
        public int IndexOf(object value)
        {
            if (value is T)
                return this.IndexOf((T)value);
            return -1;
        }

        /// <summary>
        /// Inserts an item to the collection at the specified index.
        /// </summary>
        /// <param name="index">Index to insert item at.</param>
        /// <param name="value">Object to insert.</param>
        public void Insert(int index, object value)
        {
            // Values that are not T are dropped without an exception, as in the other non-generic
            // members.
            if (value is T)
                this.Insert(index, (T)value);
        }

        /// <summary>
        /// Gets a value specifying whether collection is fixed size.
        /// </summary>
        public bool IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Removes an item from collection.
        /// </summary>
        /// <param name="value">Item to remove.</param>
        public void Remove(object value)
        {
            if (value is T)
                this.Remove((T)value);
        }

        /// <summary>
        /// Gets or sets an item at the specified index.
        /// </summary>
        /// <param name="index">Index for get or set items.</param>
        /// <returns>An item at the specified index.</returns>
        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                if (value is T)
                    this[index] = (T)value;
            }
        }

        /// <summary>
        /// Copies collection to the given array.
        /// </summary>
        /// <param name="array">An array to copy to.</param>
        /// <param name="index">An index in array at which copying begins.</param>
        public void CopyTo(Array array, int index)
        {
            // Each this[i] re-enumerates the list, so this copy is O(n²).
            for (int i = 0; i < this.Count; i++)
                array.SetValue(this[i], index + i);
        }

        /// <summary>
        /// Gets a value specifying whether collection is synchronized.
        /// </summary>
        public bool IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the object which can be used to synchronize access to the collection.
        /// </summary>
        public object SyncRoot
        {
            // The owner's children collection, which every proxy over it shares.
            get { return ((ICollection)_list).SyncRoot; }
        }
        #endregion
    }
}
