/*
 * Lays documents out with ViewManager onto a Canvas and checks line breaking, line positions,
 * drawn TextBlocks, list markers, table cell placement, hit testing, and the drawing of style
 * overrides, the selection and the caret. Layout sets a width and a viewport; changing
 * AvailableSize, the document or its values lays it out again, and facts read the results from
 * views, from the canvas children and from the hit-test methods. Expected numbers are built from
 * Char and the line height 15.6.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

namespace RichTextBox.Tests
{
    public class LayoutTests
    {
        // The stand-in's TextBlock makes each character 0.6 x FontSize wide: 7.2 at the default 12;
        // a run line is 12 x LineHeight 1.3 = 15.6 tall.
        const float Char = 7.2f;

        /// <summary>
        /// An empty effect type, used only to check that a run's TextEffect reaches each drawn
        /// TextBlock as the same instance.
        /// </summary>
        class Glow : Effect
        {
        }

        /// <summary>
        /// The height is infinite so only the width wraps lines; the 1000-tall viewport holds
        /// everything these facts draw.
        /// </summary>
        static ViewManager Layout(C1Document doc, float width, out Canvas panel)
        {
            panel = new Canvas();
            var vm = new ViewManager(doc, panel, 4);
            vm.AvailableSize = new Sizef(width, float.PositiveInfinity);
            vm.Viewport = new Rect(0, 0, width, 1000);
            return vm;
        }

        static List<Line> Lines(ViewManager vm, C1TextElement element)
        {
            return vm.GetView(element).Lines;
        }

        /// <summary>
        /// Joins the slice of each fragment's run text; every fragment must belong to a C1Run or
        /// the cast throws.
        /// </summary>
        static string Text(Line line)
        {
            return string.Concat(line.Fragments.Select(f => ((C1Run)f.Element).Text.Substring(f.Start, f.End - f.Start)));
        }

        /// <summary>
        /// Flattens the TextBlocks of every line canvas into absolute positions, reusing Width for
        /// the left edge and Height for the top.
        /// </summary>
        static IEnumerable<TextBlock> Drawn(ViewManager vm)
        {
            return vm._canvas.Children.OfType<Canvas>().SelectMany(c => c.Children.OfType<TextBlock>()
                .Select(t => new TextBlock { Text = t.Text, Width = Canvas.GetLeft(c) + Canvas.GetLeft(t), Height = Canvas.GetTop(c) + Canvas.GetTop(t) }));
        }

        [Fact]
        public void DocumentIsLaidOutAtAWidthAndDrawnOntoTheCanvas()
        {
            var doc = DocumentModelTests.Doc("Hello world, wrap me", "Second");
            Canvas panel;
            var vm = Layout(doc, 12 * Char, out panel);

            var lines = Lines(vm, doc.Children[0]);
            // "Hello world," is 12 characters and fills the width of 86.4 exactly; its trailing
            // space stays on the first line.
            Assert.Equal(new[] { "Hello world, ", "wrap me" }, lines.Select(Text));
            Assert.Equal(15.6f, lines[1].Top, 3);
            Assert.Equal("Second", Text(Lines(vm, doc.Children[1]).Single()));
            // The second paragraph starts below two lines, 31.2, plus the first paragraph's bottom
            // margin of 10, giving 41.2.
            Assert.Equal(15.6f * 2 + 10, Lines(vm, doc.Children[1])[0].Top, 3);

            var drawn = Drawn(vm).Select(t => t.Text + "@" + t.Width + "," + Math.Round(t.Height, 1));
            Assert.Equal(new[] { "Hello world, @0,0", "wrap me@0,15.6", "Second@0,41.2" }, drawn);

            // each weight is measured as it is: from SemiBold up a character is 0.66 x FontSize wide
            Assert.Equal(3 * 0.66f * 12, TextHelper.Measure(new C1Run { Text = "abc", FontWeight = FontWeights.Black }, 0, 3), 3);
        }

        [Fact]
        public void NarrowerWidthWrapsMoreAndEditsAndNewlinesReflow()
        {
            var doc = DocumentModelTests.Doc("aa bb cc dd");
            Canvas panel;
            var vm = Layout(doc, 100 * Char, out panel);
            var paragraph = doc.Children[0];
            // A width of 100 characters holds the whole paragraph on one line.
            Assert.Single(Lines(vm, paragraph));

            vm.AvailableSize = new Sizef(6 * Char, float.PositiveInfinity);
            // A width of 6 characters fits "aa bb", with the trailing space kept on the line.
            Assert.Equal(new[] { "aa bb ", "cc dd" }, Lines(vm, paragraph).Select(Text));
            vm.AvailableSize = new Sizef(3 * Char, float.PositiveInfinity);
            Assert.Equal(new[] { "aa ", "bb ", "cc ", "dd" }, Lines(vm, paragraph).Select(Text));
            // a word wider than the line is cut where it overflows
            vm.AvailableSize = new Sizef(1.5f * Char, float.PositiveInfinity);
            // A width of 10.8 holds one 'a' at 7.2 but not two at 14.4.
            Assert.Equal("a", Text(Lines(vm, paragraph)[0]));

            vm.AvailableSize = new Sizef(6 * Char, float.PositiveInfinity);
            // The inserted "\n" ends a line and stays as the last character of that line's
            // fragment.
            DocumentModelTests.Run(doc, 0).Insert(2, "\nx");
            Assert.Equal(new[] { "aa\n", "x bb ", "cc dd" }, Lines(vm, paragraph).Select(Text));
            // The line after the break is drawn one line height, 15.6, down.
            Assert.Contains(Drawn(vm), t => t.Text == "x bb " && Math.Abs(t.Height - 15.6) < 0.01);
            // an inherited value set on the document reaches the paragraph's layout
            doc.FontSize = 24;
            // At 24 a character is 14.4 wide, so the width of 43.2 holds three characters per
            // line.
            Assert.Equal(new[] { "aa\n", "x ", "bb ", "cc ", "dd" }, Lines(vm, paragraph).Select(Text));

            // a section has no view: its inlines flow in the document's lines, but never on one
            // line with another section's
            var sections = new C1Document { new C1Section { Children = { new C1Run { Text = "A" } } }, new C1Section { Children = { new C1Run { Text = "B" } } } };
            vm = Layout(sections, 100, out panel);
            Assert.Equal(new[] { "A", "B" }, Lines(vm, sections).Select(Text));
        }

        [Fact]
        public void ListMarkersAreNumberedFromStartIndexBesideTheirItems()
        {
            var doc = new C1Document();
            // Numbering starts at 3 in upper Roman, so the markers are III and IV.
            var list = new C1List { StartIndex = 3, MarkerStyle = TextMarkerStyle.UpperRoman };
            foreach (var text in new[] { "one", "two" })
                list.Add(new C1ListItem { Children = { new C1Paragraph { new C1Run { Text = text } } } });
            doc.Children.Add(list);
            Canvas panel;
            var vm = Layout(doc, 200, out panel);

            // Markers are TextBlocks placed straight on the canvas, not inside the line canvases.
            var markers = vm._canvas.Children.OfType<TextBlock>().ToList();
            Assert.Equal(new[] { "III. ", "IV. " }, markers.Select(m => m.Text));
            var second = Lines(vm, list.Children[1].Children[0])[0];
            // The item's text is indented 40.
            Assert.Equal(40, second.Left);
            // Each marker ends where its item's text starts: its left is the line's left minus the
            // marker's width.
            Assert.Equal(second.Left - markers[1].ActualWidth, Canvas.GetLeft(markers[1]), 3);
            Assert.True(Canvas.GetTop(markers[1]) > Canvas.GetTop(markers[0]));
        }

        [Fact]
        public void TableCellsArePlacedWithTheirSpans()
        {
            var doc = new C1Document();
            var table = new C1Table { BorderSpacing = new Size(2, 2) };
            // The paragraph margin is cleared so every cell is exactly one line tall.
            Func<string, C1TableCell> cell = text => new C1TableCell { new C1Paragraph { Margin = new Thickness(), Children = { new C1Run { Text = text } } } };
            var yellow = new SolidColorBrush(Colors.Yellow);
            var wide = cell("wide");
            wide.ColumnSpan = 2;
            var tall = cell("t");
            tall.RowSpan = 2;
            table.Add(new C1TableRowGroup
            {
                new C1TableRow { Background = yellow, Children = { wide, tall } },
                new C1TableRow { Children = { cell("ab"), cell("abc") } }
            });
            doc.Children.Add(table);
            Canvas panel;
            var vm = Layout(doc, 500, out panel);

            var rows = ((BoxView)vm.GetView(table)).Content.Lines;
            // Each row holds two cells: "wide" and "t", then "ab" and "abc".
            Assert.Equal(new[] { 2, 2 }, rows.Select(r => r.Fragments.Count));
            // columns are as wide as "ab", "abc" and "t"; "wide" spans the first two
            Assert.Equal(new[] { 2f, 2 + 2 * Char + 2, 2 + 5 * Char + 4 }, new[] { rows[1].Fragments[0].Left, rows[1].Fragments[1].Left, rows[0].Fragments[1].Left });
            // "wide" spans the first two columns and the one spacing between them: 5 x 7.2 + 2 =
            // 38.
            Assert.Equal(5 * Char + 2, rows[0].Fragments[0].Width, 3);
            // The second row starts below a spacing, one line and a second spacing: 19.6.
            Assert.Equal(2 + 15.6f + 2, rows[1].Top, 3);
            // "t" spans two lines plus the spacing between the rows: 33.2.
            Assert.Equal(2 * 15.6f + 2, vm.GetView(tall).FinalSize.Height, 3);
            // The table is 6 characters wide plus four spacings of 2, counting both outer edges:
            // 51.2.
            Assert.Equal(2 + 6 * Char + 6, vm.GetView(table).DesiredSize.Width, 3);
            Assert.Contains(Drawn(vm), t => t.Text == "abc" && t.Width == 2 + 2 * Char + 2);
            // the first row's background spans the three columns (6 x Char + 4), behind the cells' text
            var back = vm._canvas.Children.OfType<Canvas>().Single(c => c.Children.OfType<Border>().Any(b => b.Background == yellow));
            var row = back.Children.OfType<Border>().Single();
            // The row background starts at 2,2 and is 6 x 7.2 + 4 = 47.2 wide and one line tall.
            Assert.Equal("2,2,47.2,15.6", string.Format("{0:0.#},{1:0.#},{2:0.#},{3:0.#}", Canvas.GetLeft(back) + Canvas.GetLeft(row), Canvas.GetTop(back) + Canvas.GetTop(row), row.Width, row.Height));
            Assert.True(Canvas.GetZIndex(back) < ViewManager.BackgroundLayer);
        }

        [Fact]
        public void RowGroupBordersSpanEveryColumnOfTheirRows()
        {
            Func<C1TableCell> cell = () => new C1TableCell { new C1Paragraph { new C1Run { Text = "x" } } };
            var head = new C1TableRowGroup { BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.Red) };
            head.Add(new C1TableRow { Children = { cell(), cell() } });
            var table = new C1Table { head };

            // CellGrid is built from the table alone; both GetBorder queries, one with a -1 index,
            // report the row group as the border's source.
            var grid = new CellGrid(table);
            Assert.Same(head, grid.GetBorder(0, 1, 0, 2).Source);
            Assert.Same(head, grid.GetBorder(-1, 1, 0, 1).Source);
        }

        [Fact]
        public void HitTestsMapPointsPositionsAndNextLines()
        {
            var doc = DocumentModelTests.Doc("Hello world, wrap me", "Second");
            Canvas panel;
            var vm = Layout(doc, 12 * Char, out panel);
            var run = DocumentModelTests.Run(doc, 0);
            var second = DocumentModelTests.Run(doc, 1);

            // point to position: the closest character edge on the line under the point
            Assert.Equal(new C1TextPointer(run, 15), vm.GetPositionFromPoint(new Point(2.2 * Char, 20)));
            // Far to the right of "Second" the position is its end, offset 6.
            Assert.Equal(new C1TextPointer(second, 6), vm.GetPositionFromPoint(new Point(50 * Char, 45)));
            Assert.Equal(second, vm.GetElementFromPoint(new Point(3 * Char, 45)));
            // Past the end of the run's text the hit element is the paragraph.
            Assert.Equal(doc.Children[1], vm.GetElementFromPoint(new Point(10 * Char, 45)));

            // position to rectangle; at a wrap a backward position stays at the end of the first line, before its trailing space
            Func<C1TextPointer, string> rect = p =>
            {
                var r = vm.GetRectFromPosition(p);
                return string.Format("{0:0.#},{1:0.#},{2:0.#},{3:0.#}", r.X / Char, r.Y, r.Width, r.Height);
            };
            // Offset 15 is 2 characters into the second line, at y 15.6.
            Assert.Equal("2,15.6,0,15.6", rect(new C1TextPointer(run, 15)));
            Assert.Equal("0,15.6,0,15.6", rect(new C1TextPointer(run, 13)));
            Assert.Equal("12,0,0,15.6", rect(new C1TextPointer(run, 13, LogicalDirection.Backward)));

            // the next line at the same x, within the paragraph, then into the next one, then none
            Assert.Equal(new C1TextPointer(run, 16), vm.GetPositionInNextLine(LogicalDirection.Forward, new C1TextPointer(run, 3), 3 * Char));
            Assert.Equal(new C1TextPointer(second, 2), vm.GetPositionInNextLine(LogicalDirection.Forward, new C1TextPointer(run, 15), 2 * Char));
            Assert.Equal(new C1TextPointer(run, 15), vm.GetPositionInNextLine(LogicalDirection.Backward, new C1TextPointer(second, 2), 2 * Char));
            var last = new C1TextPointer(second, 2);
            // With no line below, the same pointer instance is returned.
            Assert.Same(last, vm.GetPositionInNextLine(LogicalDirection.Forward, last, 2 * Char));
        }

        [Fact]
        public void DrawingSplitsTextByStyleOverridesAndDrawsSelectionAndCaret()
        {
            var doc = DocumentModelTests.Doc("abcdef", "ghi");
            var run = DocumentModelTests.Run(doc, 0);
            var red = new SolidColorBrush(Colors.Red);
            var glow = new Glow();
            run.TextEffect = glow;
            var style = new C1TextElementStyle();
            style[C1TextElement.ForegroundProperty] = red;
            var overrides = new C1RangeStyleCollection { new C1RangeStyle(new C1TextRange(new C1TextPointer(run, 2), new C1TextPointer(run, 4)), style) };
            var panel = new Canvas();
            // Overrides and the selection brush are set before the size and viewport, which make
            // the first layout.
            var vm = new ViewManager(doc, panel, 4) { StyleOverride = overrides, SelectionBackground = new SolidColorBrush(Colors.Blue) };
            vm.Selection = new C1TextRange(new C1TextPointer(run, 3), new C1TextPointer(run, 5));
            vm.DrawSelection = true;
            vm.AvailableSize = new Sizef(200, float.PositiveInfinity);
            vm.Viewport = new Rect(0, 0, 200, 100);

            var line = vm._canvas.Children.OfType<Canvas>().ToList();
            var texts = line[0].Children.OfType<TextBlock>().ToList();
            // The override's edges at 2 and 4 split the run into three TextBlocks.
            Assert.Equal(new[] { "ab", "cd", "ef" }, texts.Select(t => t.Text));
            Assert.Same(red, texts[1].Foreground);
            Assert.All(texts, t => Assert.Same(glow, t.Effect));
            // The third block starts after 4 characters, 28.8.
            Assert.Equal(4 * Char, Canvas.GetLeft(texts[2]), 3);
            // the selection covers characters 3 and 4 of the first paragraph only
            var marks = line.SelectMany(c => c.Children.OfType<Border>()).Select(b => Math.Round(Canvas.GetLeft(b) / Char, 1) + "+" + Math.Round(b.Width / Char, 1));
            // The selection of 3 to 5 is drawn as one Border per character, each one character
            // wide, and only on the first paragraph.
            Assert.Equal(new[] { "3+1", "4+1" }, marks);

            vm.DrawSelection = false;
            vm.Selection = new C1TextRange(new C1TextPointer(DocumentModelTests.Run(doc, 1), 1));
            vm.DrawCaret = true;
            // The caret is the only Border once selection drawing is off.
            var caret = vm._canvas.Children.OfType<Canvas>().SelectMany(c => c.Children.OfType<Border>()).Single();
            // The caret sits after the second paragraph's first character, at one character from
            // its line's left, and is 1 wide.
            Assert.Equal(Char, Canvas.GetLeft(caret), 3);
            Assert.Equal(1, caret.Width);
        }
    }
}
