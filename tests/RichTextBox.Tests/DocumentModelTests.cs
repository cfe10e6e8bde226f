/*
 * Tests the document model without a control. Documents are built in code, then edited by
 * splitting, joining, grouping, removing and styling. Each edit must raise TextChanged with the
 * right action. Undoing an event with its Range.Start, or redoing it with its OldRange.Start, must
 * restore the text. AutoTextPosition and AutoTextRange must keep pointing at the same content
 * through each edit and its undo. ContentRange.Text ends every paragraph with "\n", which the text
 * asserts rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

namespace RichTextBox.Tests
{
    public class DocumentModelTests
    {
        internal static C1Document Doc(params string[] paragraphs)
        {
            var doc = new C1Document();
            foreach (var text in paragraphs)
                doc.Children.Add(new C1Paragraph { new C1Run { Text = text } });
            return doc;
        }

        internal static C1Run Run(C1Document doc, int paragraph, int run = 0)
        {
            // The cast throws InvalidCastException when that child is not a C1Run.
            return (C1Run)doc.Children[paragraph].Children[run];
        }

        [Fact]
        public void EditsRaiseChangesThatUndoAndRedoWhileTrackedPositionsFollow()
        {
            var doc = Doc("Hello world");
            var events = new List<C1TextChangedEventArgs>();
            doc.TextChanged += (s, e) => events.Add(e);
            // Offset 8 in "Hello world" is just before the r.
            var tracked = new AutoTextPosition(new C1TextPointer(Run(doc, 0), 8));

            // Splitting at 5 leaves "Hello" and " world". The position before r moves into the new
            // run at 8 − 5 = 3.
            Run(doc, 0).Split(5);
            Assert.Equal(TextChangedAction.Insert, events.Last().Action);
            Assert.Equal(" world", Run(doc, 0, 1).Text);
            Assert.Equal(new C1TextPointer(Run(doc, 0, 1), 3), tracked.Value);

            // Here the paragraph is split at child index 1, so " world" becomes the run of a new
            // second paragraph, still at offset 3.
            doc.Children[0].Split(1);
            Assert.Equal(2, doc.Children.Count);
            Assert.Equal("Hello\n world\n", doc.ContentRange.Text);
            Assert.Equal(new C1TextPointer(Run(doc, 1), 3), tracked.Value);

            // Deleting the leading space shifts the tracked offset from 3 to 2.
            Run(doc, 1).Remove(0, 1);
            Assert.Equal(TextChangedAction.Delete, events.Last().Action);
            Assert.Equal(new C1TextPointer(Run(doc, 1), 2), tracked.Value);

            // undo everything, newest first
            foreach (var e in events.ToList().AsEnumerable().Reverse())
                e.Undo(e.Range.Start);
            Assert.Single(doc.Children);
            Assert.Equal("Hello world\n", doc.ContentRange.Text);
            Assert.Equal(new C1TextPointer(Run(doc, 0), 8), tracked.Value);

            // Changing the original's font size must leave the clone at 12, so the clone keeps its
            // own run and style.
            var clone = (C1Document)doc.Clone();
            Run(doc, 0).FontSize = 20;
            Assert.Equal(12, Run(clone, 0).FontSize);
            Assert.Equal("Hello world\n", clone.ContentRange.Text);
        }

        static C1Paragraph Runs(params string[] texts)
        {
            var paragraph = new C1Paragraph();
            foreach (var text in texts)
                paragraph.Add(new C1Run { Text = text });
            return paragraph;
        }

        [Fact]
        public void GroupAndUngroupMoveTrackedPositionsAndUndo()
        {
            var doc = new C1Document { Runs("a", "b", "c", "d") };
            var p = doc.Children[0];
            var events = new List<C1TextChangedEventArgs>();
            doc.TextChanged += (s, e) => events.Add(e);
            // Paragraph offsets count children: 4 is after d, 3 is between c and d, and inside
            // sits within run c after its one character.
            var after = new AutoTextPosition(new C1TextPointer(p, 4));
            var between = new AutoTextPosition(new C1TextPointer(p, 3));
            var inside = new AutoTextPosition(new C1TextPointer(p.Children[2], 1));

            var span = new C1Span();
            // Children b and c are wrapped into the span, leaving three children. The position
            // after d drops from 4 to 3. The position between c and d becomes offset 2 in the
            // span, after its two children. The inside position stays in run c, now the span's
            // second child.
            p.Group(span, 1, 2);
            Assert.Equal(new[] { "C1Run", "C1Span", "C1Run" }, p.Children.Select(c => c.GetType().Name));
            Assert.Equal(TextChangedAction.Group, events.Single().Action);
            Assert.Equal(new C1TextPointer(p, 3), after.Value);
            Assert.Equal(new C1TextPointer(span, 2), between.Value);
            Assert.Equal(span.Children[1], inside.Value.Element);

            // Undoing the group is reported as a Group change of its own, appended as events[1].
            // The positions return to 4 and 3.
            events[0].Undo(events[0].Range.Start);
            Assert.Equal(TextChangedAction.Group, events[1].Action);
            Assert.Equal(4, p.Children.Count);
            Assert.Equal(new C1TextPointer(p, 4), after.Value);
            Assert.Equal(new C1TextPointer(p, 3), between.Value);

            var redo = events[0];
            redo.Redo(redo.OldRange.Start);
            Assert.IsType<C1Span>(p.Children[1]);
            // Grouping changes structure only, so the text is still "abcd\n".
            Assert.Equal("abcd\n", doc.ContentRange.Text);
        }

        [Fact]
        public void JoinMergesSiblingsAndMovesTheirPositions()
        {
            var doc = new C1Document { Runs("ab"), Runs("cd", "e") };
            // tracked sits between runs cd and e. range runs from after "ab" to the end of the
            // second paragraph.
            var tracked = new AutoTextPosition(new C1TextPointer(doc.Children[1], 1));
            var range = new AutoTextRange(new C1TextRange(new C1TextPointer(doc.Children[0], 1), new C1TextPointer(doc.Children[1], 2)));
            C1TextChangedEventArgs change = null;
            doc.TextChanged += (s, e) => change = e;

            // The second paragraph's children are moved into the first, giving ab, cd, e, and this
            // is reported as a Remove. Offsets in the old second paragraph shift by one child:
            // tracked goes 1 → 2 and the range end goes 2 → 3.
            doc.Children[0].JoinSibling();
            Assert.Single(doc.Children);
            Assert.Equal(TextChangedAction.Remove, change.Action);
            Assert.Equal(new C1TextPointer(doc.Children[0], 2), tracked.Value);
            Assert.Equal(new C1TextPointer(doc.Children[0], 3), range.Value.End);
            Assert.Equal("abcde\n", doc.ContentRange.Text);

            change.Undo(change.Range.Start);
            Assert.Equal("ab\ncde\n", doc.ContentRange.Text);
            Assert.Equal(new C1TextPointer(doc.Children[1], 1), tracked.Value);
            // After the undo, the range again spans the paragraph break and "cde".
            Assert.Equal("\ncde", range.Value.Text);

            // Joining run cd with its sibling run e gives one run, "cde".
            Run(doc, 1).JoinSibling();
            Assert.Equal("cde", Run(doc, 1).Text);
            doc.Children[1].Children.Add(new C1Span());
            // With a C1Span as the next sibling, the run's join throws. Splitting the document
            // itself throws too.
            Assert.Throws<InvalidOperationException>(() => Run(doc, 1).JoinSibling());
            Assert.Throws<InvalidOperationException>(() => doc.Split(0));
        }

        [Fact]
        public void StyleValuesInheritCoerceKeepTheirCodesAndUndo()
        {
            var doc = Doc("text");
            var p = doc.Children[0];
            var run = Run(doc, 0);
            var events = new List<C1TextChangedEventArgs>();
            doc.TextChanged += (s, e) => events.Add(e);

            p.FontFamily = new FontFamily("Arial");
            p.Background = new SolidColorBrush(Colors.Red);
            // Runs read FontFamily from their paragraph, compared here by a name that differs only
            // in case.
            Assert.Equal(new FontFamily("arial"), run.FontFamily);
            Assert.Equal(1u, run.FontFamilyCode);
            // Background is not taken from the paragraph: the run's value stays null even though
            // the paragraph is red.
            Assert.Null(run.Background);
            Assert.Equal(StyleChange(2), events.Select(e => e.Action));
            Assert.Same(C1TextElement.FontFamilyProperty, events[0].StyleProperty);

            p.FontFamily = new FontFamily("Arial");
            // Setting a value equal to the current one raises no event, so the count stays at 2.
            Assert.Equal(2, events.Count);

            run.FontSize = 0;
            run.FontWeight = FontWeights.Bold;
            // A font size of 0 is stored as 1.
            Assert.Equal(1, run.FontSize);
            Assert.Equal(FontWeights.Bold, run.ComputedStyle[C1TextElement.FontWeightProperty]);
            Assert.Equal(TextHelper.EncodeWeight(FontWeights.Bold), run.FontWeightCode);

            run.ClearValue(C1TextElement.FontWeightProperty);
            // Clearing the run's own Bold leaves Normal, because no ancestor sets a weight yet,
            // and the weight code follows. Undoing that clear brings Bold back.
            Assert.Equal(FontWeights.Normal, run.FontWeight);
            Assert.Equal(TextHelper.EncodeWeight(FontWeights.Normal), run.FontWeightCode);
            events.Last().Undo(events.Last().Range.Start);
            Assert.Equal(FontWeights.Bold, run.FontWeight);

            events[0].Undo(events[0].Range.Start);
            Assert.Equal(0u, run.FontFamilyCode);
            // Undoing the first change removes the FontFamily entry from the paragraph's style
            // altogether, rather than storing a default value.
            Assert.False(p.Style.ContainsKey(C1TextElement.FontFamilyProperty));

            // the computed style takes the element's own value, else the nearest ancestor's
            doc.FontWeight = FontWeights.Light;
            p.FontWeight = FontWeights.Black;
            // The run's own Bold, restored by the undo above, wins over both the paragraph's Black
            // and the document's Light. Once it is cleared, the nearest ancestor, the paragraph,
            // gives Black.
            Assert.Equal(FontWeights.Bold, run.ComputedStyle[C1TextElement.FontWeightProperty]);
            run.ClearValue(C1TextElement.FontWeightProperty);
            Assert.Equal(FontWeights.Black, run.ComputedStyle[C1TextElement.FontWeightProperty]);
        }

        static IEnumerable<TextChangedAction> StyleChange(int count)
        {
            return Enumerable.Repeat(TextChangedAction.StyleChange, count);
        }

        [Fact]
        public void RemovingChildrenIsAnnouncedBeforehandAndCanBeUndone()
        {
            var doc = Doc("one", "two");
            var tracked = new AutoTextPosition(new C1TextPointer(Run(doc, 0), 2));
            var countWhileChanging = new List<int>();
            var changes = new List<C1TextChangedEventArgs>();
            // The count recorded here is taken before the removal happens, so it shows that the
            // change is announced beforehand.
            doc.TextChanging += (s, e) => countWhileChanging.Add(doc.Children.Count);
            doc.TextChanged += (s, e) => changes.Add(e);

            doc.Children[0].Remove();
            Assert.Equal(new[] { 2 }, countWhileChanging);
            Assert.Equal(TextChangedAction.Remove, changes[0].Action);
            // A position inside the removed paragraph moves to the document's ContentStart.
            Assert.Equal(doc.ContentStart, tracked.Value);
            Assert.Equal("two\n", doc.ContentRange.Text);

            changes[0].Undo(changes[0].Range.Start);
            Assert.Equal("one\ntwo\n", doc.ContentRange.Text);

            doc.Children.Clear();
            // Clear is announced once, with both paragraphs still present. A single undo of the
            // last change restores both, so the whole clear is one change.
            Assert.Equal(2, countWhileChanging.Last());
            // A document with no paragraphs has empty text, with no trailing "\n".
            Assert.Equal(string.Empty, doc.ContentRange.Text);
            changes.Last().Undo(changes.Last().Range.Start);
            Assert.Equal("one\ntwo\n", doc.ContentRange.Text);
        }
    }
}
