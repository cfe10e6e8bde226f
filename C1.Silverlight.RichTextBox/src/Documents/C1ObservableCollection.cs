using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An observable collection that also tells of each change before it is made, while the items
    /// that the change removes or replaces are still in place.
    /// </summary>
    internal class C1ObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Occurs before the collection changes, with the arguments that CollectionChanged will have.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanging;

        private void OnCollectionChanging(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanging != null)
                CollectionChanging(this, e);
        }

        protected override void InsertItem(int index, T item)
        {
            OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this[index], index));
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, this[index], index));
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            base.ClearItems();
        }
    }
}
