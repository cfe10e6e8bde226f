using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;
using C1.Silverlight.RichTextBox;

namespace C1.Silverlight.RichTextBox.Documents
{
    using System.Diagnostics;
    /// <summary>
    /// Describes a text position within a C1TextElement.
    /// </summary>
    [DebuggerDisplayAttribute("{Element}, {Offset}")]
    public class C1TextPointer : IComparable<C1TextPointer>
    {
        /// <summary>
        /// Initializes a new instance of the C1TextPointer class that is based on a specified element and offset.
        /// </summary>
        /// <param name="element">The C1TextElement for the initialized instance of C1TextPointer.</param>
        /// <param name="offset">The offset for the initialized instance of C1TextPointer.</param>
        public C1TextPointer(C1TextElement element, int offset)
        {
            Element = element;
            Offset = offset;
            LogicalDirection = LogicalDirection.Forward;
        }

        /// <summary>
        /// Initializes a new instance of the C1TextPointer class that is based on a specified element, 
        /// offset, and gravity direction.
        /// </summary>
        /// <param name="element">
        /// The C1TextElement for the initialized instance of C1TextPointer.
        /// </param>
        /// <param name="offset">The offset for the initialized instance of C1TextPointer.</param>
        /// <param name="logicalDirection">
        /// The gravity direction for the initialized instance of C1TextPointer.
        /// </param>
        public C1TextPointer(C1TextElement element, int offset, LogicalDirection logicalDirection)
        {
            Element = element;
            Offset = offset;
            LogicalDirection = logicalDirection;
        }

        /// <summary>
        /// Initializes a new instance of the C1TextPointer class that is based on an existing instance 
        /// of C1TextPointer.
        /// </summary>
        /// <param name="position">
        /// An existing instance of C1TextPointer to use as the starting point for a new one.
        /// </param>
        public C1TextPointer(C1TextPointer position)
        {
            Element = position.Element;
            Offset = position.Offset;
            LogicalDirection = position.LogicalDirection;
        }

        /// <summary>
        /// Adapter method for C1TextElement enumeration.
        /// </summary>
        /// <param name="other">Another text pointer.</param>
        /// <returns></returns>
        public int CompareTo(C1TextPointer other)
        {
            // Same element: order is simply by offset within it.
            if (Element == other.Element)
            {
                return Offset.CompareTo(other.Offset);
            }
            else
            {
                // Build each pointer's ancestor chain from the root down to its own element, so
                // both chains can be walked in step.
                var p1 = Element.GetParents();
                var p2 = other.Element.GetParents();
                p1.Add(Element);
                p2.Add(other.Element);
                // Chains that start at different roots have no common order.
                if (p1[0] != p2[0])
                {
                    throw new ArgumentException("Argument not in the same document.", "other");
                }
                // Advance to the deepest element shared by both chains; i1 ends as its index in
                // both lists.
                int i1 = 0;
                while (i1 + 1 < p1.Count && i1 + 1 < p2.Count &&
                    p1[i1 + 1] == p2[i1 + 1])
                {
                    i1++;
                }
                // Child positions and offsets are merged into one scale: a child at Index k maps
                // to 2k+1 and an offset n maps to 2n. A child at index 2 (value 5) sorts after
                // offset 2 (value 4) and before offset 3 (value 6).
                int o1 = i1 + 1 < p1.Count ? p1[i1 + 1].Index << 1 | 1 : Offset << 1;
                int o2 = i1 + 1 < p2.Count ? p2[i1 + 1].Index << 1 | 1 : other.Offset << 1;
                return o1.CompareTo(o2);
            }
        }

        /// <summary>
        /// Determines whether the specifed System.Object is equal to the current instance.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current instance.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            C1TextPointer other = obj as C1TextPointer;
            // Equality ignores LogicalDirection; only Element and Offset are compared.
            return (object)other != null && other == this;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Matches the == operator, which also ignores LogicalDirection.
            return Element.GetHashCode() + Offset.GetHashCode();
        }

        /// <summary>
        /// Indicates whether two C1TextPointer objects are equal.
        /// </summary>
        /// <param name="pointer1">The first C1TextPointer.</param>
        /// <param name="pointer2">The second C1TextPointer.</param>
        /// <returns></returns>
        public static bool operator ==(C1TextPointer pointer1, C1TextPointer pointer2)
        {
            // Two nulls are equal; one null and one pointer are not.
            return (object)pointer1 == null && (object)pointer2 == null || (object)pointer1 != null && (object)pointer2 != null && pointer1.Element == pointer2.Element && pointer1.Offset == pointer2.Offset;
        }

        /// <summary>
        ///  Indicates whether two C1TextPointer objects are not equal.
        /// </summary>
        /// <param name="pointer1">The first C1TextPointer.</param>
        /// <param name="pointer2">The second C1TextPointer.</param>
        /// <returns></returns>
        public static bool operator !=(C1TextPointer pointer1, C1TextPointer pointer2)
        {
            return !(pointer1 == pointer2);
        }

        /// <summary>
        /// Adapter method for C1TextElement enumeration
        /// </summary>
        /// <param name="pointer1"></param>
        /// <param name="pointer2"></param>
        /// <returns></returns>
        public static bool operator <(C1TextPointer pointer1, C1TextPointer pointer2)
        {
            // Throws when pointer1 is null or when the two pointers are in different documents, as
            // CompareTo does.
            return pointer1.CompareTo(pointer2) < 0;
        }

        /// <summary>
        /// Adapter method for C1TextElement enumeration
        /// </summary>
        /// <param name="pointer1"></param>
        /// <param name="pointer2"></param>
        /// <returns></returns>
        public static bool operator >(C1TextPointer pointer1, C1TextPointer pointer2)
        {
            return pointer1.CompareTo(pointer2) > 0;
        }

        /// <summary>
        /// Adapter method for C1TextElement enumeration
        /// </summary>
        /// <param name="pointer1"></param>
        /// <param name="pointer2"></param>
        /// <returns></returns>
        public static bool operator <=(C1TextPointer pointer1, C1TextPointer pointer2)
        {
            return pointer1.CompareTo(pointer2) <= 0;
        }

        /// <summary>
        /// Adapter method for C1TextElement enumeration
        /// </summary>
        /// <param name="pointer1"></param>
        /// <param name="pointer2"></param>
        /// <returns></returns>
        public static bool operator >=(C1TextPointer pointer1, C1TextPointer pointer2)
        {
            return pointer1.CompareTo(pointer2) >= 0;
        }

        /// <summary>
        /// Gets a C1TextPointer to a specified offset from the initial instance of C1TextPointer 
        /// implementing this method and filters tags when navigating by means of a supplied predicate.
        /// </summary>
        /// <param name="offset">the offset to return</param>
        /// <param name="tagFilter">a predicate that filters tags (may be null)</param>
        /// <returns></returns>
        public C1TextPointer GetPositionAtOffset(int offset, Predicate<Tag> tagFilter)
        {
            // Work on a fresh copy with Forward direction so that this pointer's Offset is never
            // changed.
            C1TextPointer ptr = new C1TextPointer(Element, Offset);
            while (offset > 0)
            {
                // At the end of an element, step out past its end tag into the parent. The tag
                // counts as one step unless the filter rejects it.
                if (ptr == ptr.Element.ContentEnd)
                {
                    if (ptr.Element.Parent != null)
                    {
                        if (tagFilter == null || !tagFilter(ptr.Element.EndTag))
                        {
                            offset--;
                        }
                        ptr = new C1TextPointer(ptr.Element.Parent, ptr.Element.Index + 1);
                    }
                    else
                    {
                        // Moving past the root's end gives null, not a clamped position.
                        return null;
                    }
                }
                else if (ptr.Element.Children.Count > ptr.Offset)
                {
                    // A child sits at this offset: enter it past its start tag.
                    ptr = ptr.Element.Children[ptr.Offset].ContentStart;
                    if (tagFilter == null || !tagFilter(ptr.Element.StartTag))
                    {
                        offset--;
                    }
                }
                else
                {
                    // Leaf content: skip as many symbols as remain, in one step.
                    int delta = Math.Min(ptr.Element.ContentEnd.Offset - ptr.Offset, offset);
                    ptr.Offset += delta;
                    offset -= delta;
                }
            }
            // This is the mirror of the forward loop. Entering a child uses the child before the
            // offset, so the pointer lands on that child's ContentEnd.
            while (offset < 0)
            {
                if (ptr == ptr.Element.ContentStart)
                {
                    if (ptr.Element.Parent != null)
                    {
                        if (tagFilter == null || !tagFilter(ptr.Element.StartTag))
                        {
                            offset++;
                        }
                        ptr = new C1TextPointer(ptr.Element.Parent, ptr.Element.Index);
                    }
                    else
                    {
                        // Moving before the root's start gives null.
                        return null;
                    }
                }
                else if (ptr.Element.Children.Count > ptr.Offset - 1)
                {
                    ptr = ptr.Element.Children[ptr.Offset - 1].ContentEnd;
                    if (tagFilter == null || !tagFilter(ptr.Element.EndTag))
                    {
                        offset++;
                    }
                }
                else
                {
                    int delta = Math.Min(ptr.Offset - ptr.Element.ContentStart.Offset, -offset);
                    ptr.Offset -= delta;
                    offset += delta;
                }
            }
            return ptr;
        }

        /// <summary>
        /// Gets a C1TextPointer to a specified offset from the initial instance of C1TextPointer.
        /// </summary>
        /// <param name="offset">The symbol offset from the original position.</param>
        /// <returns></returns>
        public C1TextPointer GetPositionAtOffset(int offset)
        {
            return GetPositionAtOffset(offset, null);
        }

        /// <summary>
        /// Gets the offset between two C1TextPointer positions and filters tags when navigating by 
        /// means of a supplied predicate.
        /// </summary>
        /// <param name="position">
        /// The ending position of use in calculation of the offset.
        /// </param>
        /// <param name="tagFilter">a predicate that filters tags (may be null)</param>
        /// <returns></returns>
        public int GetOffsetToPosition(C1TextPointer position, Predicate<Tag> tagFilter)
        {
            // CompareTo throws if the two pointers are in different documents.
            int ordering = this.CompareTo(position);
            C1TextPointer start, end;
            int delta = 1;

            if (ordering < 0)
            {
                start = this;
                end = position;
            }
            else if (ordering > 0)
            {
                start = position;
                end = this;
                // Walk forward from the earlier pointer in either case, then negate the count at
                // the end.
                delta = -1;
            }
            else
            {
                return 0;
            }

            int curOffset = 0;
            C1TextPointer curPos = start;
            while (curPos != end)
            {
                // Leaf text is counted in bulk up to the end or the element end. Each step that
                // crosses a tag goes one position at a time so the filter can check that tag.
                if (curPos.Element.IsLeaf && curPos != curPos.Element.ContentEnd)
                {
                    if (end.Element == curPos.Element)
                    {
                        // We reached end' element
                        curOffset += end.Offset - curPos.Offset;
                        curPos = end;
                    }
                    else
                    {
                        curOffset += curPos.Element.ContentEnd.Offset - curPos.Offset;
                        curPos = curPos.Element.ContentEnd;
                    }
                }
                else
                {
                    // The forward symbol here is assumed to be a Tag; the cast throws if it is
                    // not.
                    if (tagFilter == null || !tagFilter((Tag)curPos.GetSymbol(LogicalDirection.Forward)))
                    {
                        curOffset++;
                    }
                    curPos = curPos.GetPositionAtOffset(1);
                }
            }
            return curOffset * delta;
        }

        /// <summary>
        /// Gets the offset between two C1TextPointer positions.
        /// </summary>
        /// <param name="position">
        /// The ending position of use in calculation of the offset.
        /// </param>
        /// <returns></returns>
        public int GetOffsetToPosition(C1TextPointer position)
        {
            return GetOffsetToPosition(position, null);
        }

        /// <summary>
        /// Gets an element of the C1TextPointer.
        /// </summary>
        public C1TextElement Element { get; private set; }

        /// <summary>
        /// Gets an offset of the C1TextPointer. Represents the position of the character 
        /// (or of any symbol in a C1TextElement).
        /// </summary>
        public int Offset { get; private set; }

        /// <summary>
        /// Gets the intensity that determines which text element scope edge is towards C1TextPointer.
        /// </summary>
        public LogicalDirection LogicalDirection { get; private set; }

        /// <summary>
        /// Gets a collection enumerator of C1TextPointers specified by logical direction.
        /// </summary>
        /// <param name="dir">The specified logical direction.</param>
        ///
        public IEnumerable<C1TextPointer> Enumerate(LogicalDirection dir)
        {
            // Yields every position one symbol apart. The start pointer itself is not included,
            // and the sequence stops at the document edge.
            var offset = dir == LogicalDirection.Forward ? 1 : -1;
            var pointer = GetPositionAtOffset(offset);
            while (pointer != null)
            {
                yield return pointer;
                pointer = pointer.GetPositionAtOffset(offset);
            }
        }

        /// <summary>
        /// Gets a collection enumerator of C1TextPointers in the Forward direction.
        /// </summary>
        public IEnumerable<C1TextPointer> Enumerate()
        {
            return Enumerate(LogicalDirection.Forward);
        }

        /// <summary>
        /// Gets the number of previous (ignoring tags) characters in the content of the root text element.
        /// </summary>
        public int TextOffset
        {
            get
            {
                // Counts only what C1TextRange.TextTagFilter lets through, from the root's start
                // to this pointer.
                return Element.Root.ContentStart.GetOffsetToPosition(this, C1TextRange.TextTagFilter);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a text pointer is placed at a word's start.
        /// </summary>
        public bool IsWordStart
        {
            get
            {
                // A word start has a letter or digit after it and no letter or digit before it.
                return IsWordBoundary(GetContent(LogicalDirection.Backward), GetContent(LogicalDirection.Forward));
            }
        }

        /// <summary>
        /// Gets a value indicating whether a text pointer is placed at a word's end.
        /// </summary>
        public bool IsWordEnd
        {
            get
            {
                // The same test with the two sides swapped: a letter or digit before the pointer
                // and none after it.
                return IsWordBoundary(GetContent(LogicalDirection.Forward), GetContent(LogicalDirection.Backward));
            }
        }

        /// <summary>
        /// Gets a C1TextPointer content in the specified direction.
        /// </summary>
        /// <param name="direction">Specified direction.</param>
        /// <returns></returns>
        public object GetSymbol(LogicalDirection direction)
        {
            // A backward symbol is read as the forward symbol one step back. At the document start
            // there is no such position, so the element's start tag is returned.
            var position = direction == LogicalDirection.Forward ? this : GetPositionAtOffset(-1);
            if (position == null)
            {
                return Element.StartTag;
            }
            // An offset below the child count means the next symbol is that child's start tag.
            if (position.Offset < position.Element.Children.Count)
            {
                return position.Element.Children[position.Offset].StartTag;
            }
            if (position == position.Element.ContentEnd)
	        {
		        return position.Element.EndTag;
	        }
            return position.Element.GetContent(position.Offset);
        }

        /// <summary>
        /// Gets selected text element's symbol on the right (next to cursor).
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        public object Symbol
        {
            get { return GetSymbol(LogicalDirection.Forward); }
        }

        /// <summary>
        /// Gets selected text element's symbol on the left (previous to cursor).
        /// </summary>
        public object PreviousSymbol
        {
            get { return GetSymbol(LogicalDirection.Backward); }
        }

        /// <summary>
        /// Gets a value indicating whether the cursor is either placed in an editable element or 
        /// next to an editable element.
        /// </summary>
        public bool IsCaretPosition
        {
            get
            {
                Func<C1TextElement, bool> editable = e =>
                    e.IsEditable &&
                    e.Visibility == C1Visibility.Visible &&
                    !e.IsCollapsed;

                // A caret may rest inside an editable element only if none of its children are
                // editable; a non-editable root also allows a caret at offset 0. Either way, a
                // caret is not allowed at an element end that directly follows '\n'.
                return (editable(Element) && Element.Children.All(c => !editable(c))
                    || Element.IsRoot && Offset == 0 && !editable(Element))
                    && (this != Element.ContentEnd || !Equals(PreviousSymbol, '\n'));
            }
        }

        /// <summary>
        /// Split a text element at the end of the current position.
        /// </summary>
        /// <param name="splitEdges"></param>
        /// <returns></returns>
        public C1TextPointer Split(bool splitEdges)
        {
            return Element.Split(Offset, splitEdges);
        }

        /// <summary>
        /// Split a text element at the end of the current position.
        /// </summary>
        /// <returns></returns>
        public C1TextPointer Split()
        {
            return Element.Split(Offset);
        }

        /// <summary>
        /// Caret stops that sit at distance 0 from the previous stop (only non-block tags between
        /// them) are merged into one. Going forward the first of such a run is yielded; going
        /// backward the last one is.
        /// </summary>
        internal IEnumerable<C1TextPointer> EnumerateCarets(LogicalDirection dir)
        {
            C1TextPointer pos = this;
            int offset = 0;
            foreach (var p in Enumerate(dir).Where(c => c.IsCaretPosition))
            {
                int delta = p.DistanceTo(pos);
                if (delta != 0)
                {
                    if (dir == LogicalDirection.Forward)
                    {
                        yield return p;
                    }
                    else if (offset > 0)
                    {
                        yield return pos;
                    }
                }
                offset += delta;
                pos = p;
            }
            // Backward, the final stop is held in the loop, so it is emitted here once the loop
            // has run.
            if (dir == LogicalDirection.Backward && pos != this)
            {
                yield return pos;
            }
        }

        internal bool IsPreferredCaretPosition
        {
            get
            {
                var prev = Enumerate(LogicalDirection.Backward)
                    .FirstOrDefault(p => p.IsCaretPosition);
                // A caret is preferred when no earlier caret position exists or when content lies
                // between it and the previous one.
                return prev == null || DistanceTo(prev) > 0;
            }
        }

        internal C1TextPointer ClosestCaret
        {
            get
            {
                return Closest(p => p.IsCaretPosition, (p1, p2) => p1.DistanceTo(p2));
            }
        }

        internal C1TextPointer Closest(Func<C1TextPointer, bool> predicate,
            Func<C1TextPointer, C1TextPointer, int> distance)
        {
            if (predicate(this))
            {
                return this;
            }
            var next = Enumerate(LogicalDirection.Forward).Where(predicate).FirstOrDefault();
            var prev = Enumerate(LogicalDirection.Backward).Where(predicate).FirstOrDefault();
            // On equal distance, the backward candidate wins.
            if (prev != null && (next == null || distance(prev, this) <= distance(next, this)))
            {
                return prev;
            }
            return next;
        }

        internal int DistanceTo(C1TextPointer position)
        {
            // Only tags of C1Block elements are counted, so crossing inline element edges adds
            // nothing to the distance.
            return Math.Abs(GetOffsetToPosition(position,
                tag => !(tag.Element is C1Block)));
        }

        internal object GetContent(LogicalDirection dir)
        {
            var query = Enumerate(dir);
            if (dir == LogicalDirection.Forward)
            {
                // Forward search includes the symbol right at this pointer.
                query = new[] { this }.Concat(query);
            }
            foreach (var p in query)
            {
                var value = p.Symbol;
                var tag = value as Tag;
                // Tags of non-block elements are skipped; block tags stop the search, so paragraph
                // edges act as boundaries.
                if (value != null && (tag == null || tag.Element is C1Block))
                {
                    return value;
                }
            }
            return null;
        }

        private static bool IsWordBoundary(object outside, object inside)
        {
            if (inside is char)
            {
                if (char.IsWhiteSpace((char)inside) ||
                    char.IsLetterOrDigit((char)inside))
                {
                    // A whitespace or letter/digit inside makes a boundary only when inside is a
                    // letter or digit and outside is not. Any other char, or a non-char such as a
                    // block tag, always counts as a boundary.
                    return (!(outside is char) || !char.IsLetterOrDigit((char)outside)) && char.IsLetterOrDigit((char)inside);
                }
            }
            return true;
        }
    }
}
