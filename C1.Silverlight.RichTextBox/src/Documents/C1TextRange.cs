using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A span of a document between two positions.
    /// </summary>
    public class C1TextRange
    {
        /// <summary>
        /// The tag filter of text offsets (<see cref="C1TextPointer.TextOffset"/>): it lets through, as
        /// one character, only the end tag of a block that holds no blocks (the line break after a
        /// paragraph), and filters out every other tag.
        /// </summary>
        public static readonly Predicate<Tag> TextTagFilter = tag =>
            !(tag is EndTag && tag.Element is C1Block && !(tag.Element.Children.FirstOrDefault() is C1Block));

        /// <summary>
        /// Initializes a new, empty range at a position.
        /// </summary>
        /// <param name="position">Start and end of the range.</param>
        public C1TextRange(C1TextPointer position)
            : this(position, position)
        {
        }

        /// <summary>
        /// Initializes a new range between two positions.
        /// </summary>
        /// <param name="start">The start of the range.</param>
        /// <param name="end">The end of the range.</param>
        public C1TextRange(C1TextPointer start, C1TextPointer end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Gets the start of the range.
        /// </summary>
        public C1TextPointer Start { get; private set; }

        /// <summary>
        /// Gets the end of the range.
        /// </summary>
        public C1TextPointer End { get; private set; }

        /// <summary>
        /// Gets whether the range holds no content: only tags of inline elements lie between its ends.
        /// </summary>
        public bool IsEmpty
        {
            get { return Start == End || Start.DistanceTo(End) == 0; }
        }

        /// <summary>
        /// Gets the symbols between the start and the end, in order: start and end tags, characters
        /// and hosted content.
        /// </summary>
        public IEnumerable<object> Symbols
        {
            get
            {
                for (var p = Start; p != null && p != End && p.CompareTo(End) < 0; p = p.GetPositionAtOffset(1))
                    yield return p.Symbol;
            }
        }

        /// <summary>
        /// Gets the elements that the range touches, in document order: the element holding the start,
        /// then every element whose start tag lies in the range.
        /// </summary>
        public IEnumerable<C1TextElement> Elements
        {
            get
            {
                yield return Start.Element;
                foreach (var symbol in Symbols)
                {
                    var tag = symbol as StartTag;
                    if (tag != null)
                        yield return tag.Element;
                }
            }
        }

        /// <summary>
        /// Gets the sibling blocks that the range covers, from the one holding the start to the one
        /// holding the end; a range within one block gives that block.
        /// </summary>
        public IEnumerable<C1Block> Blocks
        {
            get
            {
                var parent = CommonAncestor;
                if (!(parent.Children.FirstOrDefault() is C1Block))
                {
                    // The range lies within inline content: the nearest block holds it.
                    while (parent != null && !(parent is C1Block))
                        parent = parent.Parent;
                    return parent == null ? Enumerable.Empty<C1Block>() : new C1Block[] { (C1Block)parent };
                }
                int first = Start.Element == parent ? Start.Offset : ChildHolding(parent, Start.Element).Index;
                int last = End.Element == parent ? End.Offset - 1 : ChildHolding(parent, End.Element).Index;
                first = Math.Min(first, parent.Children.Count - 1);
                last = Math.Max(first, Math.Min(last, parent.Children.Count - 1));
                return parent.Children.Skip(first).Take(last - first + 1).OfType<C1Block>().ToList();
            }
        }

        /// <summary>
        /// Gets the nearest list that holds the whole range, or null.
        /// </summary>
        public C1List List
        {
            get
            {
                for (var el = CommonAncestor; el != null; el = el.Parent)
                    if (el is C1List)
                        return (C1List)el;
                return null;
            }
        }

        /// <summary>
        /// Gets the text of the range: its characters, a line break for the end of each block that
        /// holds no blocks, and U+FFFC for hosted content, so that each character stands for one step
        /// of <see cref="C1TextPointer.TextOffset"/>.
        /// </summary>
        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var symbol in Symbols)
                {
                    if (symbol is char)
                        sb.Append((char)symbol);
                    else if (symbol is Tag)
                    {
                        if (!TextTagFilter((Tag)symbol))
                            sb.Append('\n');
                    }
                    else if (symbol != null)
                        sb.Append('\uFFFC');
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Tests whether two ranges overlap; ranges that only touch overlap too.
        /// </summary>
        /// <param name="range">The other range.</param>
        public bool Intersects(C1TextRange range)
        {
            return Start <= range.End && range.Start <= End;
        }

        /// <summary>
        /// Splits the runs that the start and the end fall within, so that the range covers whole runs;
        /// its ends then lie between the runs.
        /// </summary>
        public void TrimRuns()
        {
            var root = Start.Element.Root;
            var end = End;
            EventHandler<C1TextChangedEventArgs> fix = (s, e) => { end = e.Fix(end); };
            root.TextChanged += fix;
            try
            {
                if (Start.Element is C1Run && Start.Element.Parent != null)
                    Start = Start.Split(false);
                if (end.Element is C1Run && end.Element.Parent != null)
                    end = end.Split(false);
            }
            finally
            {
                root.TextChanged -= fix;
            }
            End = end;
        }

        private C1TextElement CommonAncestor
        {
            get
            {
                var ancestors = new HashSet<C1TextElement>(Start.Element.GetParents());
                ancestors.Add(Start.Element);
                var el = End.Element;
                while (el != null && !ancestors.Contains(el))
                    el = el.Parent;
                return el ?? Start.Element;
            }
        }

        private static C1TextElement ChildHolding(C1TextElement parent, C1TextElement element)
        {
            while (element.Parent != parent)
                element = element.Parent;
            return element;
        }
    }
}
