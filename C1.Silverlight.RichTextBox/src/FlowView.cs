/*
 * Lays out an element's content as a list of lines and draws those lines. Layout gathers runs and
 * child elements that have views, flows them at the available width, stacks the resulting lines
 * top to bottom and links them, then sets DesiredSize and FinalSize. MeasureWidths walks the same
 * items without wrapping to answer the holding view's minimum and preferred width questions. Text
 * and style changes either relay out or only invalidate drawing, depending on whether the style
 * property affects flow. Draw builds or reuses one canvas per visible line with text, backgrounds,
 * selection, decorations and caret, and lets child views draw themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Flows the content of one element into lines at its available width: runs are measured with
    /// TextHelper and cut with Line.Break, a '\n' ends its line, tabs go to the next tab stop, child
    /// elements with views of their own become fragments (blocks on lines of their own). Elements
    /// without a view (spans, sections, ...) are flowed through as if their children were ours.
    /// </summary>
    internal class FlowView : TextElementView
    {
        /// <summary>
        /// Layer for text, between the backgrounds and the inline controls.
        /// </summary>
        private const int TextLayer = 20;

        /// <summary>
        /// Replaced as a whole by each Layout, and never edited in place; Draw, Lines and
        /// ChildSizeChanged all read this list.
        /// </summary>
        private List<Line> _lines = new List<Line>();
        /// <summary>
        /// Set while Flow runs, so that the size changes Flow causes in child views do not start
        /// another layout through Layout or ChildSizeChanged.
        /// </summary>
        private bool _layingOut;

        public FlowView(ViewManager viewManager, C1TextElement element)
            : base(viewManager, element)
        {
            // A new available width needs a new flow, while a new container size only changes
            // FinalSize, so Arrange alone is enough for it.
            AvailableSizeChanged += s => Layout();
            ContainerSizeChanged += s => Arrange();
            ViewManager.AttachEvent(Element,
                () => { Element.TextChanged += OnTextChanged; },
                () => { Element.TextChanged -= OnTextChanged; });
        }

        public override List<Line> Lines
        {
            get { return _lines; }
        }

        #region Layout

        /// <summary>
        /// The elements that are flowed: runs and elements with views, in document order.
        /// </summary>
        private List<C1TextElement> GetItems()
        {
            var items = new List<C1TextElement>();
            AddItems(Element, items);
            return items;
        }

        /// <summary>
        /// Skips collapsed children together with their content, and recurses into any child that
        /// is neither a run nor a view type. For example, a span holding two runs contributes both
        /// runs in order.
        /// </summary>
        private void AddItems(C1TextElement parent, List<C1TextElement> items)
        {
            foreach (var child in parent.Children)
            {
                if (child.IsCollapsed)
                    continue;
                if (child is C1Run || ViewManager.IsViewType(child))
                    items.Add(child);
                else
                    AddItems(child, items);
            }
        }

        protected void Layout()
        {
            // Re-entry during Flow returns at once; the outer call finishes the layout.
            if (_layingOut)
                return;
            _layingOut = true;
            List<Line> lines;
            // The flag is cleared in finally, so an exception from Flow does not leave every later
            // layout blocked.
            try
            {
                lines = Flow(AvailableSize.Width);
            }
            finally
            {
                _layingOut = false;
            }

            // Lines are stacked by height. For example, heights 14 and 20 give RelativeTop 0 and
            // 14, and the first line's Next points to the second.
            float top = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i].RelativeTop = top;
                top += lines[i].Height;
                if (i > 0)
                    lines[i - 1].Next = lines[i];
            }
            // The new list is published only after every line is positioned and linked.
            _lines = lines;
            ViewManager.IncrementLayoutGeneration();
            DesiredSize = LinesSize(lines);
            Arrange();
        }

        private void Arrange()
        {
            // The width is never less than the container's, and the height is the content's. For
            // example, desired 120 by 80 in a 300-wide container gives 300 by 80.
            FinalSize = new Sizef(Math.Max(ContainerSize.Width, DesiredSize.Width), DesiredSize.Height);
            ViewManager.IncrementLayoutGeneration();
        }

        private List<Line> Flow(float width)
        {
            var lines = new List<Line>();
            var items = GetItems();
            var line = new Line(this);
            // Only the first line gets the text indent; lines started later by EndLine are new
            // Line objects.
            if (items.Count > 0 && items[0] is C1Inline)
                line.RelativeLeft = (float)Element.GetValue<double>(C1Block.TextIndentProperty);

            // i indexes items, and offset is the character in the current run where the next
            // fragment starts; block is the block whose inlines fill the current line.
            int i = 0, offset = 0;
            C1TextElement block = null;
            while (i < items.Count)
            {
                var item = items[i];
                var run = item as C1Run;
                // Inlines of two blocks that have no view (sections) never share a line.
                if (item is C1Inline && offset == 0)
                {
                    var container = BlockOf(item);
                    if (container != block)
                        line = EndLine(lines, line);
                    block = container;
                }
                if (run == null)
                {
                    var view = ViewManager.GetView(item);
                    // The flow width bounds the child and its height is unbounded; DesiredSize is
                    // read after this assignment.
                    view.AvailableSize = new Sizef(width, float.PositiveInfinity);
                    var size = view.DesiredSize;
                    if (!(item is C1Inline))
                    {
                        // A block takes a line of its own.
                        line = EndLine(lines, line);
                        line.Add(new LineFragment(view, size));
                        view.ContainerSize = size;
                        line = EndLine(lines, line);
                        i++;
                        continue;
                    }
                    line.Add(new LineFragment(view, size));
                    view.ContainerSize = size;
                    i++;
                    // The line is cut only when something precedes this fragment, so a child wider
                    // than the width stays alone on its line and overflows.
                    if (line.Width > width && line.TotalWidth - size.Width > 0)
                    {
                        line.Break();
                        // Resume resets i and offset from the last fragment that Break left, so
                        // the items Break cut off are flowed again on the next line.
                        Resume(line, items, out i, out offset);
                        line = EndLine(lines, line);
                    }
                    continue;
                }

                string text = run.Text;
                uint font = TextHelper.PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
                float fontSize = (float)run.FontSize;
                var space = TextHelper.Measure(' ', font, fontSize);
                // For example, a space 16 high with LineHeight 1.2 gives fragments 19.2 high.
                float height = space.Height * (float)run.LineHeight;

                var fragment = NewFragment(run, offset, height);
                line.Add(fragment);
                // trailing is the width of the whitespace at the fragment's end; Width leaves it
                // out, while TotalWidth keeps it.
                float trailing = 0;
                int end = offset;
                bool endLine = false, broken = false;
                while (end < text.Length)
                {
                    char c = text[end];
                    if (c == '\t')
                    {
                        // A tab is a fragment of its own, as wide as the way to the next tab stop.
                        if (end > offset)
                        {
                            fragment.EndPosition = new AutoTextPosition(new C1TextPointer(run, end));
                            fragment = NewFragment(run, end, height);
                            line.Add(fragment);
                        }
                        float x = line.RelativeLeft + line.TotalWidth;
                        float stop = Math.Max(1, ViewManager.TabSize) * space.Width;
                        // The tab reaches the next multiple of the stop. For example, with x 50,
                        // TabSize 4 and space 5, stop is 20 and the width is 3*20-50 = 10. At x 60
                        // it is a full 20, so a tab always has width. A TabSize below 1 counts as
                        // 1.
                        fragment.TotalWidth = ((float)Math.Floor(x / stop) + 1) * stop - x;
                        fragment.Tab = fragment.Whitespace = true;
                        end++;
                        fragment.EndPosition = new AutoTextPosition(new C1TextPointer(run, end));
                        offset = end;
                        // A new fragment is only started when text remains; at the run's end the
                        // loop exits with the tab fragment last.
                        if (end < text.Length)
                        {
                            fragment = NewFragment(run, end, height);
                            line.Add(fragment);
                            trailing = 0;
                        }
                        continue;
                    }

                    // A newline is measured as a space, since it is drawn as one.
                    float w = c == '\n' ? space.Width : TextHelper.Measure(c, font, fontSize).Width;
                    fragment.TotalWidth += w;
                    // Consecutive whitespace accumulates, and any other character resets it. For
                    // example, "ab  " gets a Width of just "ab", and Whitespace is set when the
                    // fragment holds nothing else.
                    trailing = char.IsWhiteSpace(c) ? trailing + w : 0;
                    fragment.Width = fragment.TotalWidth - trailing;
                    fragment.Whitespace = fragment.Width == 0;
                    end++;
                    if (c == '\n')
                    {
                        // The newline stays in this fragment, and the line ends after the
                        // fragment's end is recorded below.
                        fragment.ForceBreak = true;
                        endLine = true;
                        break;
                    }
                    // The width is checked after every character. The second test keeps at least
                    // one character on a line. EndPosition is set first so that Break sees the
                    // fragment up to this character.
                    if (line.Width > width && line.TotalWidth - w > 0)
                    {
                        fragment.EndPosition = new AutoTextPosition(new C1TextPointer(run, end));
                        line.Break();
                        Resume(line, items, out i, out offset);
                        line = EndLine(lines, line);
                        broken = true;
                        break;
                    }
                }
                // Resume has already set i and offset for the next line.
                if (broken)
                    continue;
                fragment.EndPosition = new AutoTextPosition(new C1TextPointer(run, end));
                // end stops short of the text only after a newline, so the same run resumes after
                // it; a newline at the run's end moves on to the next item.
                if (end < text.Length)
                {
                    offset = end;
                }
                else
                {
                    i++;
                    offset = 0;
                }
                if (endLine)
                    line = EndLine(lines, line);
            }
            // Adds the last line if it holds anything; the fresh line it returns is not needed.
            EndLine(lines, line);
            return lines;
        }

        /// <summary>
        /// The nearest block holding the item below this view's element, or the element itself.
        /// </summary>
        private C1TextElement BlockOf(C1TextElement item)
        {
            // Starts at the parent and stops at Element, so inlines placed directly in the element
            // all share the element as their block.
            var element = item.Parent;
            while (element != Element && !(element is C1Block))
                element = element.Parent;
            return element;
        }

        private LineFragment NewFragment(C1Run run, int offset, float height)
        {
            // Start and end are both at offset, with zero widths; Flow grows the fragment by
            // moving EndPosition and adding widths.
            var position = new C1TextPointer(run, offset);
            return new LineFragment
            {
                StartPosition = new AutoTextPosition(position),
                EndPosition = new AutoTextPosition(position),
                Height = height
            };
        }

        /// <summary>
        /// Finds where the next line starts after Line.Break has cut this one.
        /// </summary>
        private static void Resume(Line line, List<C1TextElement> items, out int index, out int offset)
        {
            // Relies on Break leaving at least one fragment. For example, a last fragment ending
            // at 7 in a 20-character run resumes that run at 7, while one ending at 20, or holding
            // a child view, resumes at the next item with offset 0.
            var last = line.Fragments[line.Fragments.Count - 1];
            index = items.IndexOf(last.Element);
            var run = last.Element as C1Run;
            if (run != null && last.End < run.Text.Length)
            {
                offset = last.End;
            }
            else
            {
                index++;
                offset = 0;
            }
        }

        /// <summary>
        /// Adds the line if it holds anything and returns the line to fill next.
        /// </summary>
        private Line EndLine(List<Line> lines, Line line)
        {
            // An empty line is handed back for reuse, so EndLine calls in a row, as around blocks,
            // add no empty lines.
            if (line.Fragments.Count == 0)
                return line;
            lines.Add(line);
            return new Line(this);
        }

        public override float MinimumWidth
        {
            get
            {
                float min, pref;
                // Each read runs a full measuring pass over the items.
                MeasureWidths(out min, out pref);
                return min;
            }
        }

        public override float PreferredWidth
        {
            get
            {
                float min, pref;
                MeasureWidths(out min, out pref);
                return pref;
            }
        }

        /// <summary>
        /// The widest word or child (the least width without overflow) and the widest line when
        /// nothing wraps.
        /// </summary>
        private void MeasureWidths(out float min, out float pref)
        {
            min = pref = 0;
            // line is the width of the current unwrapped line, starting with the first line's
            // indent, and word is the width of the current run of non-whitespace characters.
            float line = (float)Element.GetValue<double>(C1Block.TextIndentProperty), word = 0;
            foreach (var item in GetItems())
            {
                var run = item as C1Run;
                if (run == null)
                {
                    var view = ViewManager.GetView(item);
                    if (item is C1Inline)
                    {
                        // A child view that has no available size yet gets an unbounded one before
                        // its preferred width is read.
                        if (view.AvailableSize == default(Sizef))
                            view.AvailableSize = new Sizef(float.PositiveInfinity, float.PositiveInfinity);
                        // An inline child counts as one unbreakable word at its preferred width.
                        min = Math.Max(min, view.PreferredWidth);
                        line += view.PreferredWidth;
                    }
                    else
                    {
                        // A block ends the current line. pref covers both the line before it and
                        // the block's preferred width, and the next line starts at 0 without
                        // indent.
                        min = Math.Max(min, view.MinimumWidth);
                        pref = Math.Max(pref, Math.Max(line, view.PreferredWidth));
                        line = 0;
                    }
                    word = 0;
                    continue;
                }
                uint font = TextHelper.PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
                float fontSize = (float)run.FontSize;
                foreach (char c in run.Text)
                {
                    if (c == '\n')
                    {
                        // A newline closes the line, and its own width is not counted.
                        pref = Math.Max(pref, line);
                        line = word = 0;
                        continue;
                    }
                    // A tab is measured as one space, not as the distance to a tab stop. For
                    // example, "ab cd" gives min = max(width of "ab", width of "cd") and pref =
                    // the width of all five characters.
                    float w = TextHelper.Measure(c == '\t' ? ' ' : c, font, fontSize).Width;
                    line += w;
                    if (char.IsWhiteSpace(c))
                    {
                        word = 0;
                    }
                    else
                    {
                        word += w;
                        min = Math.Max(min, word);
                    }
                }
            }
            pref = Math.Max(pref, line);
        }

        #endregion

        #region Changes

        /// <summary>
        /// Whether a change raised by source is the view's to lay out: a change inside a child that
        /// has a view of its own is that view's, except that the child itself (split, joined,
        /// removed) still belongs to the view holding it.
        /// </summary>
        internal static bool IsOwnChange(TextElementView view, C1TextElement source)
        {
            if (source == view.Element)
                return true;
            // The walk starts at the parent, so a source that is itself a view type is still ours.
            // A view-type element between the source and Element hands the change to that
            // element's view, and a source outside Element walks to the root and counts as ours.
            for (var el = source.Parent; el != null && el != view.Element; el = el.Parent)
                if (view.ViewManager.IsViewType(el))
                    return false;
            return true;
        }

        private void OnTextChanged(object sender, C1TextChangedEventArgs e)
        {
            var source = sender as C1TextElement;
            // Style changes on a child that has its own view are left to that child's view.
            if (source != null && IsOwnChange(this, source) &&
                !(source != Element && e.Action == TextChangedAction.StyleChange && ViewManager.IsViewType(source)))
            {
                // A style property that does not affect flow only needs the changed range redrawn.
                if (e.Action == TextChangedAction.StyleChange && e.StyleProperty != null && !e.StyleProperty.FlowOnChange)
                {
                    ViewManager.InvalidateDraw(e.Range);
                }
                else
                {
                    // Layout comes before OnTextChangedHandled.
                    Layout();
                    OnTextChangedHandled();
                }
            }
            // The document's handlers run last, when every view below has laid out the change.
            if (Element == ViewManager.Document)
                ViewManager.Redraw();
        }

        protected override void OnElementStyleChanged(C1TextElement source, StyleProperty prop)
        {
            // The element's own changes come as text changes too; an inherited value changed on an
            // ancestor comes only here.
            if (source == Element)
                return;
            // Either way the element is redrawn afterwards.
            if (prop.FlowOnChange)
                Layout();
            else
                ViewManager.InvalidateDraw(Element.ContentRange);
            ViewManager.Redraw();
        }

        public override void ChildSizeChanged(C1TextElement child)
        {
            // Flow sets the child sizes itself, so changes raised during it are ignored.
            if (_layingOut)
                return;
            var view = ViewManager.GetView(child);
            // Nothing to do when the fragment already has the child's size.
            if (view != null && _lines.Any(l => l.Fragments.Any(f => f.ChildView == view &&
                f.Width == view.DesiredSize.Width && f.Height == view.DesiredSize.Height)))
                return;
            // Any other case, including a child with no fragment on the current lines, flows the
            // whole element again.
            Layout();
        }

        #endregion

        #region Drawing

        public override void Draw(DrawContext context)
        {
            var viewport = ViewManager.Viewport;
            foreach (var line in Algorithms.FindRange(Lines, l => l.Top, l => l.Top + l.Height, viewport.Top, viewport.Bottom))
            {
                var lineContext = context.Skip(line.Start);
                bool inline = false;
                foreach (var fragment in line.Fragments)
                {
                    if (fragment.ChildView != null)
                        fragment.ChildView.Draw(lineContext);
                    // A line holding only blocks gets no line visual, because its child views have
                    // drawn it.
                    inline = inline || fragment.Element is C1Inline;
                }
                if (!inline)
                    continue;
                // A cached visual is reused, only moved to where the line is now.
                var visual = ViewManager.Lookup(line);
                if (visual == null)
                {
                    visual = CreateLineVisual(line, lineContext);
                    ViewManager.Draw(line, visual);
                }
                // The position is set again on every draw, for both new and reused visuals.
                Canvas.SetLeft(visual, line.Left);
                Canvas.SetTop(visual, line.Top);
            }
        }

        /// <summary>
        /// Draws the text of one line onto a canvas of its own, in line coordinates, chunk by chunk
        /// as the style overrides split it.
        /// </summary>
        private UIElement CreateLineVisual(Line line, DrawContext context)
        {
            var canvas = new Canvas();
            Canvas.SetZIndex(canvas, TextLayer);
            // A selection is only drawn when drawing is on and the selection is not empty.
            var selection = ViewManager.DrawSelection && ViewManager.Selection != null && !ViewManager.Selection.IsEmpty
                ? ViewManager.Selection : null;
            float left = line.Left;

            foreach (var fragment in line.Fragments)
            {
                // Everything on the canvas is placed relative to the line's left edge.
                float x = fragment.Left - left;
                var run = fragment.Element as C1Run;
                if (run == null)
                {
                    // An inline control: only the selection is drawn here.
                    if (selection != null && selection.Start <= fragment.StartPosition && fragment.EndPosition.Value <= selection.End)
                        AddRectangle(canvas, x, fragment.RelativeTop, fragment.Width, fragment.Height, ViewManager.SelectionBackground, ViewManager.BackgroundLayer + 1);
                    continue;
                }
                // Tab and empty fragments draw no text.
                if (fragment.Tab || fragment.End <= fragment.Start)
                    continue;

                C1TextPointer position = fragment.StartPosition;
                C1TextPointer end = fragment.EndPosition;
                double chunkLeft = x;
                while (position < end)
                {
                    var rangeStyle = context.NextRangeStyle(position);
                    // A chunk ends where the style range ends, if that is before the fragment's
                    // end and in the same run, and otherwise at the fragment's end. For example, a
                    // fragment 0..10 with a style range ending at 4 draws chunks 0..4 and then
                    // 4..10.
                    var chunkEnd = rangeStyle.Range.End < end && rangeStyle.Range.End.Element == run ? rangeStyle.Range.End : end;
                    var chunk = new FragmentChunk
                    {
                        Fragment = fragment,
                        Range = new C1TextRange(position, chunkEnd),
                        Style = rangeStyle.Style,
                        Left = chunkLeft,
                        Width = TextHelper.Measure(run, position.Offset, chunkEnd.Offset)
                    };
                    DrawChunk(canvas, chunk, selection);
                    // Chunks are laid side by side by their measured widths.
                    chunkLeft += chunk.Width;
                    position = chunkEnd;
                }
            }

            // The caret is drawn on the line the view manager finds for it.
            var caret = ViewManager.Selection;
            if (ViewManager.DrawCaret && caret != null && caret.IsEmpty && line.Start <= caret.Start && caret.Start <= line.End
                && ViewManager.GetLine(caret.Start) == line)
            {
                // The caret rectangle is moved into line coordinates and drawn as a 1-wide black
                // bar above the text layer.
                var rect = ViewManager.GetRectFromPosition(caret.Start);
                AddRectangle(canvas, rect.X - left, rect.Y - line.Top, 1, rect.Height, new SolidColorBrush(Colors.Black), TextLayer + 1);
            }
            return canvas;
        }

        private void DrawChunk(Canvas canvas, FragmentChunk chunk, C1TextRange selection)
        {
            var fragment = chunk.Fragment;
            var run = (C1Run)fragment.Element;
            float top = fragment.RelativeTop;

            // The chunk's background goes below the selection, which is one layer higher.
            if (chunk.Background != null)
                AddRectangle(canvas, chunk.Left, top, chunk.Width, fragment.Height, chunk.Background, ViewManager.BackgroundLayer);

            if (selection != null && selection.Start < chunk.Range.End && chunk.Range.Start < selection.End)
            {
                // The selection is clipped to the chunk in run offsets. For example, chunk 4..10
                // and selection 6..20 give a highlight starting at the width of 4..6 and as wide
                // as 6..10. A selection starting in an earlier run uses the chunk's start.
                int start = selection.Start > chunk.Range.Start ? selection.Start.Offset : chunk.Range.Start.Offset;
                int end = selection.End < chunk.Range.End ? selection.End.Offset : chunk.Range.End.Offset;
                if (start < end)
                    AddRectangle(canvas, chunk.Left + TextHelper.Measure(run, chunk.Range.Start.Offset, start), top,
                        TextHelper.Measure(run, start, end), fragment.Height, ViewManager.SelectionBackground, ViewManager.BackgroundLayer + 1);
            }

            // A newline is drawn as a space, matching how it was measured. BlockLineHeight with
            // the fragment's height makes the text box exactly as tall as the line.
            var text = new TextBlock
            {
                Text = chunk.Text.Replace('\n', ' '),
                FontFamily = chunk.FontFamily,
                FontSize = chunk.FontSize,
                FontWeight = chunk.FontWeight,
                FontStyle = chunk.FontStyle,
                Foreground = chunk.Foreground,
                Effect = chunk.TextEffect,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                LineHeight = fragment.Height
            };
            Canvas.SetLeft(text, chunk.Left);
            Canvas.SetTop(text, top);
            Canvas.SetZIndex(text, TextLayer);
            canvas.Children.Add(text);

            if (chunk.TextDecorations != null)
            {
                foreach (var decoration in chunk.TextDecorations)
                {
                    // Font units scale by font size over 12 and Line units by line height over 12;
                    // other units are taken as they are. For example, width 1 in Font units at
                    // size 24 gives 2.
                    double thickness = decoration.Unit == C1TextDecorationUnit.Font ? decoration.Width * chunk.FontSize / 12
                        : decoration.Unit == C1TextDecorationUnit.Line ? decoration.Width * fragment.Height / 12 : decoration.Width;
                    double y;
                    switch (decoration.Location)
                    {
                        case C1TextDecorationLocation.OverLine:
                            y = top;
                            break;
                        case C1TextDecorationLocation.Strikethrough:
                            y = top + fragment.Baseline - fragment.XHeight / 2;
                            break;
                        case C1TextDecorationLocation.Baseline:
                            y = top + fragment.Baseline;
                            break;
                        case C1TextDecorationLocation.Line:
                            y = top + fragment.Height - thickness;
                            break;
                        // Any other location, such as underline, sits one unit below the baseline.
                        default:
                            y = top + fragment.Baseline + 1;
                            break;
                    }
                    AddRectangle(canvas, chunk.Left, y, chunk.Width, thickness, chunk.Foreground, TextLayer);
                }
            }
        }

        private static void AddRectangle(Canvas canvas, double left, double top, double width, double height, Brush brush, int layer)
        {
            // Negative sizes are clamped to 0.
            var rect = new Border { Background = brush, Width = Math.Max(0, width), Height = Math.Max(0, height) };
            Canvas.SetLeft(rect, left);
            Canvas.SetTop(rect, top);
            Canvas.SetZIndex(rect, layer);
            canvas.Children.Add(rect);
        }

        #endregion
    }
}
