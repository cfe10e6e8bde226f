/*
 * Keeps a set of styled text ranges and works out which combined styles apply over a span, and
 * carries the details of a text change to listeners. C1RangeStyleCollection mirrors its items in a
 * list of start and end edges sorted by position, each edge linked to the next. Every insert,
 * remove, replace or clear goes through the Collection overrides, which update the edges and raise
 * StylesChanged with the affected span. GetStyles sweeps those edges in order to split the text
 * into segments, each with the styles active in it. C1TextChangedEventArgs records the elements of
 * the old range when it is built, maps old pointers to new ones through per-element transforms,
 * and can run an action once on the source's next TextChanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Windows.Ink;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;
using System.IO.IsolatedStorage;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Represents the member :T:C1.Silverlight.RichTextBox.C1RangeStyleCollection.
    /// </summary>
    public class C1RangeStyleCollection : Collection<C1RangeStyle>, IStyleOverride
    {
        /// <summary>
        /// One boundary of a range style: its start when IsStart is true, otherwise its end. Next
        /// points to the following edge in _edges, so FindEdge can read the position that comes
        /// after this one.
        /// </summary>
        private class RangeStyleEdge
        {
            public C1RangeStyle RangeStyle;
            public bool IsStart;
            public AutoTextPosition Position { get; set; }
            public RangeStyleEdge Next { get; set; }

            public RangeStyleEdge(C1RangeStyle rangeStyle, bool isStart)
            {
                this.RangeStyle = rangeStyle;
                this.IsStart = isStart;
                this.Position = new AutoTextPosition(this.IsStart ? this.RangeStyle.Range.Start : this.RangeStyle.Range.End);
            }
        }

        /// <summary>
        /// Edges of all items, two per style, ordered by position. Only AddEdge and RemoveEdge
        /// change the list, and both keep each Next link matching list order.
        /// </summary>
        private List<RangeStyleEdge> _edges = new List<RangeStyleEdge>();

        /// <summary>
        /// Represents the member :M:C1.Silverlight.RichTextBox.C1RangeStyleCollection.RemoveRange(C1.Silverlight.RichTextBox.Documents.C1TextRange).
        /// </summary>
        public void RemoveRange(C1TextRange range)
        {
            // Used as a set of styles whose start edge lies at or before range.End. A style's end
            // edge is acted on only if its start was seen earlier in the sweep, so a style is
            // removed when it starts by range.End and ends at or after range.Start.
            Dictionary<C1RangeStyle, bool> started = new Dictionary<C1RangeStyle, bool>();
            // Iterates over a copy because Remove goes through RemoveItem and RemoveEdges, which
            // delete edges from _edges while the loop runs.
            foreach (var edge in _edges.ToList())
            {
                if (edge.IsStart)
                {
                    if (edge.Position <= range.End)
                        started[edge.RangeStyle] = true;
                }
                else if (edge.Position >= range.Start && started.ContainsKey(edge.RangeStyle))
                    Remove(edge.RangeStyle);
            }
        }

        /// <summary>
        /// Represents the member :M:C1.Silverlight.RichTextBox.C1RangeStyleCollection.GetStyles(C1.Silverlight.RichTextBox.Documents.C1TextRange).
        /// </summary>
        public IEnumerable<C1RangeStyle> GetStyles(C1TextRange range)
        {
            // With no edges there is nothing to yield. Otherwise the sweep starts at the first
            // edge, and applying holds the styles open at the current point.
            if (_edges.Count == 0)
                yield break;
            List<C1RangeStyle> applying = new List<C1RangeStyle>();
            C1TextPointer start = _edges[0].Position;
            // Stops once the segment start reaches range.End. Example: style A over 2..8 and style
            // B over 5..10 give edges at 2, 5, 8 and 10. For the range 6..9 the sweep yields 5..8
            // with A and B combined, then 8..10 with B alone, and stops at 10. Segments are not
            // clipped to the range, so 5..8 begins before 6.
            for (int i = 0; i < _edges.Count && start < range.End; i++)
            {
                var end = _edges[i].Position;
                // A segment is emitted only if some style is open, the segment is not empty, and
                // it ends after range.Start. Segments wholly before the range are passed over.
                if (applying.Count > 0 && start != end && end > range.Start)
                {
                    var combined = new C1TextElementStyle();
                    applying.ForEach(s => combined.Add(s.Style));
                    // Skips segments whose merged style holds no entries.
                    if (combined.Count > 0)
                        yield return new C1RangeStyle(new C1TextRange(start, end), combined);
                }
                if (_edges[i].IsStart)
                    applying.Add(_edges[i].RangeStyle);
                else
                    applying.Remove(_edges[i].RangeStyle);
                // The next segment begins where this edge sits, with applying already updated by
                // this edge.
                start = end;
            }
        }

        /// <summary>
        /// Represents the event C1.Silverlight.RichTextBox.C1RangeStyleCollection.StylesChanged.
        /// </summary>
        public event EventHandler<StyleOverrideChangeEventArgs> StylesChanged;

        /// <summary>
        /// Raises StylesChanged with the span whose appearance may differ. No event is raised when
        /// there are no subscribers.
        /// </summary>
        private void OnStylesChanged(C1TextRange range)
        {
            if (StylesChanged != null)
                StylesChanged(this, new StyleOverrideChangeEventArgs(range));
        }

        /// <summary>
        /// Clears the items of the <see cref="T:C1.Silverlight.RichTextBox.C1RangeStyleCollection" />.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            // The covered span is taken from the first and last edges before they are cleared,
            // because afterwards it cannot be found. An empty collection raises no event.
            C1TextRange range = null;
            if (this._edges.Count > 0)
                range = new C1TextRange(this._edges.First().Position, this._edges.Last().Position);
            this._edges.Clear();
            if (range != null)
                this.OnStylesChanged(range);
        }

        /// <summary>
        /// Inserts an element into the collection at the specified index.
        /// </summary>
        protected override void InsertItem(int index, C1RangeStyle item)
        {
            base.InsertItem(index, item);
            this.AddEdges(item);
            this.OnStylesChanged(item.Range);
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // The item is read before removal so that its edges can still be found. RemoveEdges
            // then raises the change for its old span.
            C1RangeStyle item = base[index];
            base.RemoveItem(index);
            this.RemoveEdges(item);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        protected override void SetItem(int index, C1RangeStyle item)
        {
            // Moves the edges from the old item to the new one. Each step raises StylesChanged,
            // first for the old span and then for the new one.
            C1RangeStyle oldItem = base[index];
            base.SetItem(index, item);
            this.RemoveEdges(oldItem);
            this.AddEdges(item);
        }

        private void AddEdges(C1RangeStyle item)
        {
            // Each edge goes in at the index FindEdge returns for its position, which keeps the
            // list sorted. The end edge is located after the start edge has already been added.
            AddEdge(FindEdge(item.Range.Start), new RangeStyleEdge(item, true));
            AddEdge(FindEdge(item.Range.End), new RangeStyleEdge(item, false));
            this.OnStylesChanged(item.Range);
        }

        /// <summary>
        /// Inserts at index and relinks Next: the new edge points to the edge it displaces, and the
        /// edge before it now points to the new edge.
        /// </summary>
        private void AddEdge(int index, RangeStyleEdge edge)
        {
            if (index < this._edges.Count)
                edge.Next = _edges[index];
            if (index > 0)
                _edges[index - 1].Next = edge;
            _edges.Insert(index, edge);
        }

        private void RemoveEdges(C1RangeStyle item)
        {
            C1TextPointer startPos = null, endPos = null;
            // The index advances only when nothing is removed, because RemoveEdge shifts the
            // following edges down by one.
            for (int i = 0; i < this._edges.Count; )
            {
                if (this._edges[i].RangeStyle == item)
                {
                    if (this._edges[i].IsStart)
                        startPos = this._edges[i].Position;
                    else
                        endPos = this._edges[i].Position;
                    this.RemoveEdge(i);
                }
                else
                    i++;
            }
            // Raises the change only when both edges of the item were found. An item with no edges
            // in the list raises nothing.
            if (startPos != null && endPos != null)
                this.OnStylesChanged(new C1TextRange(startPos, endPos));
        }

        private void RemoveEdge(int index)
        {
            // Before removal, the previous edge is linked to the one after, or to null when the
            // removed edge was the last.
            if (index > 0)
                this._edges[index - 1].Next = index + 1 < this._edges.Count ? this._edges[index + 1] : null;
            this._edges.RemoveAt(index);
        }

        /// <summary>
        /// Returns the index at which an edge with this position is inserted. An empty list or a
        /// negative search result gives 0, and a result equal to Count gives the end of the list.
        /// </summary>
        private int FindEdge(C1TextPointer position)
        {
            if (this._edges.Count == 0)
                return 0;
            int index = Algorithms.FindValue<RangeStyleEdge, C1TextPointer>(_edges, e => e.Position, e => e.Next != null ? e.Next.Position : e.Position, position);
            if (index < 0)
                return 0;
            else if (index == _edges.Count)
                return _edges.Count;
            // If the edge found sits at a different position, the new edge goes after it. At an
            // equal position, the new edge goes before the existing one.
            if (this._edges[index].Position != position)
                return index + 1;
            return index;
        }
    }

    /// <summary>
    /// Represents the member :T:C1.Silverlight.RichTextBox.C1TextChangedEventArgs.
    /// </summary>
    public class C1TextChangedEventArgs : EventArgs
    {
        internal C1TextChangedEventArgs(C1TextElement source, TextChangedAction change, C1TextRange oldRange, C1TextRange range, StyleProperty styleProperty, Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>> transforms,
            Action<C1TextPointer> undo, Action<C1TextPointer> redo)
        {
            // Collects the elements whose start tags lie in the old range at the moment the args
            // are built, so that OldElements can later compare them with the range after the
            // change.
            _oldRangeElements = oldRange.Symbols.Where(sym => sym is StartTag).Select(sym => (sym as StartTag).Element).ToList();
            this.Source = source;
            this.Action = change;
            this.OldRange = oldRange;
            this.Range = range;
            this.StyleProperty = styleProperty;
            // Per-element functions that map a pointer from before the change to where it falls
            // after the change. May be null.
            this._transformers = transforms;
            this.Redo = redo;
            this.Undo = undo;
        }

        private List<C1TextElement> _oldRangeElements;
        private Dictionary<C1TextElement, Func<C1TextPointer, bool, C1TextPointer>> _transformers;
        /// <summary>
        /// Cache for OldElements, filled on first read.
        /// </summary>
        private List<C1TextElement> _oldElements;

        /// <summary>
        /// Represents the member :P:C1.Silverlight.RichTextBox.C1TextChangedEventArgs.Source.
        /// </summary>
        public C1TextElement Source { get; private set; }
        /// <summary>
        /// Represents the member :P:C1.Silverlight.RichTextBox.C1TextChangedEventArgs.Action.
        /// </summary>
        public TextChangedAction Action { get; private set; }
        /// <summary>
        /// Represents the member :P:C1.Silverlight.RichTextBox.C1TextChangedEventArgs.OldRange.
        /// </summary>
        public C1TextRange OldRange { get; private set; }
        /// <summary>
        /// Represents the member :P:C1.Silverlight.RichTextBox.C1TextChangedEventArgs.Range.
        /// </summary>
        public C1TextRange Range { get; private set; }
        /// <summary>
        /// Represents the member :P:C1.Silverlight.RichTextBox.C1TextChangedEventArgs.StyleProperty.
        /// </summary>
        public StyleProperty StyleProperty { get; private set; }
        internal Action<C1TextPointer> Undo { get; private set; }
        internal Action<C1TextPointer> Redo { get; private set; }

        /// <summary>
        /// Represents the member :M:C1.Silverlight.RichTextBox.C1TextChangedEventArgs.Fix(C1.Silverlight.RichTextBox.Documents.C1TextPointer).
        /// </summary>
        public C1TextPointer Fix(C1TextPointer pos)
        {
            // Uses insertBefore set to false.
            return Fix(pos, false);
        }
        internal C1TextPointer Fix(C1TextPointer pos, bool insertBefore)
        {
            // A style change moves no text, so pointers are returned unchanged.
            if (Action == TextChangedAction.StyleChange)
                return pos;
            Func<C1TextPointer, bool, C1TextPointer> transformer;
            // Only pointers in an element that has a transform are mapped, with insertBefore
            // passed through. Pointers in any other element come back as they are.
            if (this._transformers != null && this._transformers.TryGetValue(pos.Element, out transformer))
                pos = transformer(pos, insertBefore);
            return pos;
        }

        internal IEnumerable<C1TextElement> FixedElements
        {
            // Elements that have a pointer transform. Empty when no transforms were given.
            get { return this._transformers == null ? new C1TextElement[0] : this._transformers.Keys; }
        }

        internal IEnumerable<C1TextElement> OldElements
        {
            get
            {
                if (this._oldElements == null)
                {
                    // Used as a set of the new range's elements, so each old element can be tested
                    // without a scan.
                    var newElements = new Dictionary<C1TextElement, bool>();
                    foreach (var el in this.Range.Elements)
                        newElements[el] = true;
                    // Elements that were in the old range but not in the new one, kept in the
                    // order they were found.
                    _oldElements = _oldRangeElements.Where(el => !newElements.ContainsKey(el)).ToList();
                }
                return _oldElements;
            }
        }

        internal IEnumerable<C1TextElement> NewElements
        {
            get
            {
                // Not cached: the query runs again over Range on each enumeration.
                return Range.Symbols.Where(sym => sym is StartTag).Select(sym => (sym as StartTag).Element);
            }
        }

        internal void OnChanged(Action a)
        {
            // Set to null first so that the delegate can refer to itself to unsubscribe.
            EventHandler<C1TextChangedEventArgs> onChanged = null;
            onChanged = delegate(object s, C1TextChangedEventArgs e)
            {
                // Unsubscribes before running the action. The action therefore runs on the next
                // TextChanged of Source only, even if it raises TextChanged again.
                Source.TextChanged -= onChanged;
                a();
            };
            Source.TextChanged += onChanged;
        }

    }
}
