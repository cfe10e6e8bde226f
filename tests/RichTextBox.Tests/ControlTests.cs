/*
 * Drives a C1RichTextBox through simulated keyboard, mouse and dispatcher input, then checks the
 * document text, its Html, the selection or what was drawn. Each test builds the control from HTML
 * and arranges it at a fixed size. The After helper then gives document positions: the tests place
 * the caret there, or turn them into mouse points through PointAt. Paragraphs flattens the result
 * into one string per paragraph, joined by "|", for compact asserts. Keyboard.Modifiers is static
 * state shared by all tests, so a test that sets it restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

// The stand-in's dispatcher is one for the whole process, so the tests that pump it don't run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RichTextBox.Tests
{
    public class ControlTests
    {
        private static C1RichTextBox Create(string html)
        {
            C1RichTextBox rtb = new C1RichTextBox { Html = html };
            // The arranged 400×300 layout is what GetRectFromPosition measures, so PointAt has
            // real coordinates only after this call.
            rtb.Arrange(new Rect(0, 0, 400, 300));
            return rtb;
        }

        /// <summary>The position just after the first occurrence of text.</summary>
        private static C1TextPointer After(C1RichTextBox rtb, string text)
        {
            // Every char symbol from the document start is appended, and the text is matched at
            // the tail; non-char symbols such as element boundaries add nothing, so a match may
            // span elements. For "Hel" in "Hello", seen is "Hel" after the second character l, and
            // the position one past it is returned. If the text never occurs, the result is null.
            string seen = string.Empty;
            foreach (C1TextPointer p in rtb.Document.ContentStart.Enumerate())
            {
                if (p.Symbol is char && (seen += p.Symbol).EndsWith(text))
                    return p.GetPositionAtOffset(1);
            }
            return null;
        }

        private static Point PointAt(C1RichTextBox rtb, string text)
        {
            Rect rect = rtb.GetRectFromPosition(After(rtb, text));
            // The point is one unit right of the caret rectangle's left edge, vertically centred
            // on its line.
            return new Point(rect.Left + 1, rect.Top + rect.Height / 2);
        }

        private static string Paragraphs(C1RichTextBox rtb)
        {
            // A soft line break stays inside one paragraph's text as "\n", so "Hel\nplo" is one
            // paragraph and "Hel|plo" is two.
            return string.Join("|", rtb.Document.Children.OfType<C1Paragraph>().Select(p => p.ContentRange.Text));
        }

        [Fact]
        public void TypedTextDeletionAndCaretMovesEditTheDocumentAndItsHtml()
        {
            C1RichTextBox rtb = Create("<p>Hello</p><p>There</p>");
            rtb.Selection = new C1TextRange(After(rtb, "Hello"));
            rtb.Focus();
            Keyboard.Type(" worlds");
            Keyboard.Press(Key.Back);
            Keyboard.Press(Key.Left);
            Keyboard.Press(Key.Left);
            Keyboard.Press(Key.Delete);
            Keyboard.Press(Key.Down);
            Keyboard.Type("!");
            // Trace: typing gives "Hello worlds". Back removes the s. Two Lefts put the caret
            // between r and l, and Delete removes the l, giving "Hello word". Down moves into the
            // shorter second line at the end of "There", where "!" is typed.
            Assert.Equal("Hello word|There!", Paragraphs(rtb));
            Assert.Contains(">Hello word<", rtb.Html);
        }

        [Theory]
        [InlineData(ReturnMode.Default, ModifierKeys.None, "Hel|plo")]
        [InlineData(ReturnMode.Default, ModifierKeys.Shift, "Hel\nplo")]
        [InlineData(ReturnMode.HardLineBreak, ModifierKeys.Shift, "Hel|plo")]
        [InlineData(ReturnMode.SoftLineBreak, ModifierKeys.None, "Hel\nplo")]
        public void ReturnInsertsTheBreakThatReturnModeGives(ReturnMode mode, ModifierKeys modifiers, string paragraphs)
        {
            C1RichTextBox rtb = Create("<p>Hello</p>");
            rtb.ReturnMode = mode;
            rtb.Selection = new C1TextRange(After(rtb, "Hel"));
            rtb.Focus();
            // Per the data, Default splits the paragraph on Enter and breaks the line on
            // Shift+Enter. HardLineBreak makes Shift+Enter a paragraph break. SoftLineBreak makes
            // plain Enter a line break. The "p" typed next lands after the break.
            Keyboard.Press(Key.Enter, modifiers);
            Keyboard.Type("p");
            Assert.Equal(paragraphs, Paragraphs(rtb));
        }

        [Theory]
        [InlineData(NavigationMode.Never, ModifierKeys.Control, false)]
        [InlineData(NavigationMode.Always, ModifierKeys.None, true)]
        [InlineData(NavigationMode.OnControlKey, ModifierKeys.None, false)]
        [InlineData(NavigationMode.OnControlKey, ModifierKeys.Control, true)]
        public void ClickOnHyperlinkNavigatesAsNavigationModeAllows(NavigationMode mode, ModifierKeys modifiers, bool navigates)
        {
            C1RichTextBox rtb = Create("<p>See <a href=\"http://example.com/\">the link</a> here</p>");
            rtb.NavigationMode = mode;
            C1Hyperlink navigated = null;
            rtb.RequestNavigate += (s, e) => navigated = e.Hyperlink;
            // The reset in finally runs even when the click throws, so Control is not left held
            // for later tests.
            Keyboard.Modifiers = modifiers;
            try
            {
                rtb.RaiseMouseLeftButtonDown(PointAt(rtb, "the l"));
            }
            finally
            {
                Keyboard.Modifiers = ModifierKeys.None;
            }
            Assert.Equal(navigates, navigated != null);
            if (navigates)
                Assert.Equal("http://example.com/", navigated.NavigateUri.ToString());
            else
                Assert.Equal(After(rtb, "the l"), rtb.Selection.Start);
        }

        private static IEnumerable<string> RedTexts(UIElement element)
        {
            // The visual tree is walked depth first. A TextBlock with a red SolidColorBrush
            // foreground gives its text, a Panel gives the red texts of its children, and any
            // other element gives none.
            TextBlock text = element as TextBlock;
            SolidColorBrush brush = text != null ? text.Foreground as SolidColorBrush : null;
            if (brush != null && brush.Color == Colors.Red)
                return new string[] { text.Text };
            Panel panel = element as Panel;
            return panel != null ? panel.Children.SelectMany(RedTexts) : new string[0];
        }

        [Fact]
        public void CtrlZUndoesAndCtrlYRedoesOneInputAtATime()
        {
            C1RichTextBox rtb = Create("<p>Hello</p><p>There</p>");
            rtb.Selection = new C1TextRange(After(rtb, "Hello"));
            rtb.Focus();
            // html[0] is the starting state. Each later entry is the Html after one input, so
            // every undo step can be compared on its own.
            List<string> html = new List<string> { rtb.Html };
            // typing, a new paragraph, a Back that joins it again, a Back that deletes a letter
            Keyboard.Type(" you");
            html.Add(rtb.Html);
            foreach (Key key in new Key[] { Key.Enter, Key.Back, Key.Back })
            {
                Keyboard.Press(key);
                html.Add(rtb.Html);
            }
            // Trace: "Hello you", then Enter opens an empty paragraph after it, the first Back
            // joins it back, and the second Back deletes the u.
            Assert.Equal("Hello yo|There", Paragraphs(rtb));
            // The last entry is the current state, so the first Ctrl+Z should give the one before
            // it. With 5 entries, i runs 3, 2, 1, 0, which is four undos for four inputs.
            for (int i = html.Count - 2; i >= 0; i--)
            {
                Keyboard.Press(Key.Z, ModifierKeys.Control);
                Assert.Equal(html[i], rtb.Html);
            }
            Assert.Equal(After(rtb, "Hello"), rtb.Selection.Start);
            // nothing is left to undo
            Keyboard.Press(Key.Z, ModifierKeys.Control);
            Assert.Equal(html[0], rtb.Html);
            // There are Count−1 redos, one for each undone input, so the final state and the caret
            // after "Hello yo" should return.
            for (int i = 1; i < html.Count; i++)
            {
                Keyboard.Press(Key.Y, ModifierKeys.Control);
            }
            Assert.Equal(html[html.Count - 1], rtb.Html);
            Assert.Equal(After(rtb, "Hello yo"), rtb.Selection.Start);
        }

        [Fact]
        public void RangeStyleIsDrawnUntilItIsRemoved()
        {
            C1RichTextBox rtb = Create("<p>Hello there</p>");
            C1TextRange range = new C1TextRange(After(rtb, "H"), After(rtb, "Hell"));
            C1TextElementStyle style = new C1TextElementStyle();
            style[C1TextElement.ForegroundProperty] = new SolidColorBrush(Colors.Red);
            rtb.RangeStyles.Add(new C1RangeStyle(range, style));
            // The range runs from after "H" to after "Hell", so only "ell" should be drawn red.
            Assert.Equal(new string[] { "ell" }, RedTexts(rtb._viewManager._canvas));
            // The style is removed by giving the same range, not the C1RangeStyle object.
            rtb.RangeStyles.RemoveRange(range);
            Assert.Empty(RedTexts(rtb._viewManager._canvas));
        }

        [Fact]
        public void ToolTipOpensAfterItsDelayAndClosesWhenTheMouseLeaves()
        {
            C1RichTextBox rtb = Create("<p>Plain <b>tipped</b></p>");
            ToolTip tip = new ToolTip { Content = "Bold" };
            // The tooltip goes on the element that holds the position after "tip", that is, the
            // bold text.
            After(rtb, "tip").Element.ToolTip = tip;
            DateTime entered = DateTime.Now;
            rtb.RaiseMouseMove(PointAt(rtb, "ti"));
            // One pump right after the move must not open the tip yet.
            Dispatcher.Current.Pump();
            Assert.False(tip.IsOpen);
            // The timer ticks on the thread pool, which parallel tests can hold up.
            for (int i = 0; i < 200 && !tip.IsOpen; i++)
            {
                Thread.Sleep(20);
                Dispatcher.Current.Pump();
            }
            Assert.True(tip.IsOpen);
            // The timestamp is taken before the move, so this checks that the tip opened no sooner
            // than 400 ms after the mouse entered.
            Assert.True(DateTime.Now - entered >= TimeSpan.FromMilliseconds(400));
            rtb.RaiseMouseLeave();
            // Leaving closes the tip at once, without a pump.
            Assert.False(tip.IsOpen);
        }
    }
}
