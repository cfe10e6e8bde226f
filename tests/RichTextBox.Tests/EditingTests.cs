/*
 * Exercises the editing layer of the document model: text pointers and ranges moving across tags,
 * edit commands that replace, break, insert and delete text, swept range styles, and the list and
 * hyperlink commands. Each fact builds a fresh small document with Doc and Run from
 * DocumentModelTests, places pointers with At, runs a command and checks the resulting plain text
 * or the tree printed by Shape. No state is shared between facts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;
using static RichTextBox.Tests.DocumentModelTests;

namespace RichTextBox.Tests
{
    public class EditingTests
    {
        /// <summary>
        /// Shorthand for a pointer at an offset inside an element; inside a run the offset counts
        /// characters, inside a paragraph it counts children.
        /// </summary>
        static C1TextPointer At(C1TextElement element, int offset)
        {
            return new C1TextPointer(element, offset);
        }

        [Fact]
        public void PointersAndRangesNavigateAcrossTags()
        {
            // <p>"ab "<span>"cd"</span></p><p>"ef"</p>
            var doc = Doc("ab ", "ef");
            var span = new C1Span { new C1Run { Text = "cd" } };
            doc.Children[0].Children.Add(span);
            var cd = span.Children[0];

            // Tags count as symbols, so three steps from ContentStart cross the paragraph and run
            // start tags and then the 'a'.
            Assert.Equal(At(Run(doc, 0), 1), doc.ContentStart.GetPositionAtOffset(3));
            // With TextTagFilter the end tag of "ab " and the span and run start tags are skipped,
            // so one step lands just after 'c'.
            Assert.Equal(At(cd, 1), At(Run(doc, 0), 3).GetPositionAtOffset(1, C1TextRange.TextTagFilter));
            // Unfiltered, the same move is 4 symbols: the run end tag, the span start tag, the
            // "cd" run start tag and 'c'.
            Assert.Equal(4, At(Run(doc, 0), 3).GetOffsetToPosition(At(cd, 1)));
            // TextOffset counts characters plus one per paragraph break: "ab cd" is 5, the break
            // makes 6, 'e' makes 7.
            Assert.Equal(7, At(Run(doc, 1), 1).TextOffset);
            Assert.Equal('c', At(cd, 0).Symbol);
            // Offset 1 in the paragraph is after its first child, so the next symbol is the span's
            // start tag.
            Assert.Equal(span.StartTag, At(doc.Children[0], 1).Symbol);
            // A word start is found across the span tag, while offset 2 in "ab " ends the word
            // "ab".
            Assert.True(At(cd, 0).IsWordStart);
            Assert.True(At(Run(doc, 0), 2).IsWordEnd);
            Assert.False(At(cd, 1).IsWordStart);
            Assert.Equal(At(Run(doc, 0), 0), doc.ContentStart.ClosestCaret);

            var range = new C1TextRange(At(Run(doc, 0), 1), At(Run(doc, 1), 1));
            Assert.Equal("b cd\ne", range.Text);
            // Elements are listed in document order; the first paragraph, whose start lies before
            // the range, is absent, while the second, whose start tag lies inside it, is listed.
            Assert.Equal(new C1TextElement[] { Run(doc, 0), span, cd, doc.Children[1], Run(doc, 1) }, range.Elements);
            Assert.Equal(doc.Children.Cast<C1Block>(), range.Blocks);
            Assert.False(range.IsEmpty);
            // Between the end of "ab " and the start of "cd" there are only tags, so the range
            // holds no text and is empty.
            Assert.True(new C1TextRange(At(Run(doc, 0), 3), At(cd, 0)).IsEmpty);
            // A collapsed range at the range's end still intersects it; one character further on
            // it does not.
            Assert.True(range.Intersects(new C1TextRange(At(Run(doc, 1), 1))));
            Assert.False(range.Intersects(new C1TextRange(At(Run(doc, 1), 2))));
        }

        [Fact]
        public void EditCommandsReplaceBreakAndDeleteText()
        {
            var doc = Doc("Hello world");
            // Offsets 6 to 11 cover "world"; the returned range spans the inserted text.
            var replaced = EditExtensions.ReplaceText(new C1TextRange(At(Run(doc, 0), 6), At(Run(doc, 0), 11)), "there", null);
            Assert.Equal("Hello there\n", doc.ContentRange.Text);
            Assert.Equal("there", replaced.Text);

            // The break splits the paragraph before the space; the caret's offset is 6 because the
            // new break counts as one character.
            var caret = At(Run(doc, 0), 5).InsertHardLineBreak();
            Assert.Equal("Hello\n there\n", doc.ContentRange.Text);
            Assert.Equal(1, caret.TextOffset - 5);

            // A soft break stays inside the paragraph as a "\n" in the run, so "there" becomes
            // "th\nere" without a new block.
            caret = At(Run(doc, 1), 3).InsertSoftLineBreak();
            Assert.Equal("Hello\n th\nere\n", doc.ContentRange.Text);

            // An inline UI container appears in Text as U+FFFC.
            At(Run(doc, 0), 5).InsertInline(new C1InlineUIContainer { Child = new FrameworkElement() });
            Assert.Equal("Hello\uFFFC\n th\nere\n", doc.ContentRange.Text);

            // Deleting from "Hel|lo" to " t|h" joins the two paragraphs into "Helh"; the returned
            // start keeps text offset 3.
            var start = new C1TextRange(At(Run(doc, 0), 3), At(Run(doc, 1), 2)).Delete();
            Assert.Equal("Helh\nere\n", doc.ContentRange.Text);
            Assert.Equal(3, ((C1TextPointer)start).TextOffset);

            // Return at the very end gives a new paragraph with a run for the caret
            caret = doc.Children[0].Children.Last().ContentEnd.InsertHardLineBreak().ClosestCaret;
            Assert.Equal("Helh\nere\n\n", doc.ContentRange.Text);
            Assert.Same(Run(doc, 1), caret.Element);
        }

        [Fact]
        public void RangeStylesAreSweptIntoSegmentsAndMergedWithOtherOverrides()
        {
            var doc = Doc("0123456789");
            var run = Run(doc, 0);
            var bold = new C1TextElementStyle();
            bold[C1TextElement.FontWeightProperty] = FontWeights.Bold;
            var italic = new C1TextElementStyle();
            italic[C1TextElement.FontStyleProperty] = FontStyles.Italic;
            // Bold covers 2 to 6 and italic 4 to 8, so the two overlap on 4 to 6.
            var styles = new C1RangeStyleCollection
            {
                new C1RangeStyle(new C1TextRange(At(run, 2), At(run, 6)), bold),
                new C1RangeStyle(new C1TextRange(At(run, 4), At(run, 8)), italic),
            };
            // Prints each swept segment as start-end:count, where count is the number of
            // properties set in the segment's combined style.
            Func<IStyleOverride, string> describe = o => string.Join(" ", o.GetStyles(doc.ContentRange)
                .Select(s => s.Range.Start.Offset + "-" + s.Range.End.Offset + ":" + s.Style.Count));

            // The overlap 4-6 carries both properties; each outer part carries one.
            Assert.Equal("2-4:1 4-6:2 6-8:1", describe(styles));

            // the edges follow edits of the text
            run.Insert(0, "ab");
            // Inserting two characters before all ranges moves every edge by 2.
            Assert.Equal("4-6:1 6-8:2 8-10:1", describe(styles));

            var underline = new C1TextElementStyle();
            underline[C1TextElement.TextDecorationsProperty] = C1TextDecorations.Underline;
            // This override returns an underline over 0 to 5 whatever range it is asked about.
            var other = new DelegateStyleOverride(r => new[] { new C1RangeStyle(new C1TextRange(At(run, 0), At(run, 5)), underline) });
            var merged = new StyleOverrideMerger(new IStyleOverride[] { styles, other });
            // The merger cuts at every edge of both sources: 0-4 underline, 4-5 underline and
            // bold, 5-6 bold, 6-8 bold and italic, 8-10 italic.
            Assert.Equal("0-4:1 4-5:2 5-6:1 6-8:2 8-10:1", describe(merged));
        }

        /// <summary>
        /// Each item holds one paragraph holding one run with the given text.
        /// </summary>
        static C1List List(params string[] items)
        {
            var list = new C1List();
            foreach (var text in items)
                list.Add(new C1ListItem { new C1Paragraph { new C1Run { Text = text } } });
            return list;
        }

        /// <summary>
        /// Prints the tree with runs quoted and other elements as their type name minus its first
        /// two characters, so C1ListItem prints as ListItem.
        /// </summary>
        static string Shape(C1TextElement element)
        {
            var run = element as C1Run;
            if (run != null)
                return "'" + run.Text + "'";
            return element.GetType().Name.Substring(2) + "(" + string.Join(",", element.Children.Select(Shape)) + ")";
        }

        [Fact]
        public void DeleteAcrossListItemsJoinsThemAndKeepsTheCaretStyle()
        {
            var doc = new C1Document { List("one", "two", "three") };
            var items = doc.Children[0].Children;
            Func<int, C1Run> text = i => (C1Run)items[i].Children[0].Children[0];

            var caret = new C1TextRange(At(text(0), 1), At(text(1), 1)).Delete();
            // the items are joined; the paragraphs within the joined item stay apart
            Assert.Equal("Document(List(ListItem(Paragraph('o'),Paragraph('wo')),ListItem(Paragraph('three'))))", Shape(doc));
            // The caret sits right after the remaining 'o'.
            Assert.Equal(1, ((C1TextPointer)caret).TextOffset);

            // Bold is set before the delete so the fact can check that the surviving empty run
            // keeps it.
            text(0).FontWeight = FontWeights.Bold;
            // Offset 5 in the second item's run is the end of "three", so everything from the
            // first item's start to there goes.
            caret = new C1TextRange(At(text(0), 0), At(text(1), 5)).Delete();
            Assert.Equal("Document(List(ListItem(Paragraph(''))))", Shape(doc));
            // The caret's element is the surviving run, which still carries the bold weight.
            Assert.Equal(FontWeights.Bold, ((C1TextPointer)caret).Element.FontWeight);
        }

        [Fact]
        public void ListsAreMadeAroundBlocksAndUndone()
        {
            var doc = Doc("a", "b", "c");
            // The range covers paragraphs "a" and "b" and leaves "c" outside.
            var range = new C1TextRange(At(Run(doc, 0), 0), At(Run(doc, 1), 1));
            Assert.Null(range.List);

            range.MakeList(TextMarkerStyle.Decimal);
            Assert.Equal("Document(List(ListItem(Paragraph('a')),ListItem(Paragraph('b'))),Paragraph('c'))", Shape(doc));
            Assert.Equal(TextMarkerStyle.Decimal, ((C1List)doc.Children[0]).MarkerStyle);
            // The marker style is also readable from an item through GetValue with the list's
            // property, not only from the list.
            Assert.Equal(TextMarkerStyle.Decimal, doc.Children[0].Children[1].GetValue<TextMarkerStyle>(C1List.MarkerStyleProperty));
            Assert.Same(doc.Children[0], range.List);

            // a list of the second item alone: the first one leaves the list
            new C1TextRange(At(range.Start.Element, 0)).UndoList();
            Assert.Equal("Document(Paragraph('a'),List(ListItem(Paragraph('b'))),Paragraph('c'))", Shape(doc));

            // a range over a list and a paragraph makes one list of them
            new C1TextRange(At(Run(doc, 0), 0), At((C1Run)doc.Children[2].Children[0], 1)).MakeList();
            Assert.Equal("Document(List(ListItem(Paragraph('a')),ListItem(Paragraph('b')),ListItem(Paragraph('c'))))", Shape(doc));

            // Return in an empty item ends the list there
            var last = (C1Run)doc.Children[0].Children[2].Children[0].Children[0];
            last.Text = "";
            At(last, 0).InsertHardLineBreak();
            Assert.Equal("Document(List(ListItem(Paragraph('a')),ListItem(Paragraph('b'))),Paragraph(''))", Shape(doc));

            // Return at the end of an item adds an item
            var b = (C1Run)doc.Children[0].Children[1].Children[0].Children[0];
            At(b, 1).InsertHardLineBreak();
            // The list grows from two items to three.
            Assert.Equal(3, doc.Children[0].Children.Count);
        }

        [Fact]
        public void HyperlinksWrapTheRunsOfARangeAndAreRemoved()
        {
            var doc = Doc("Hello world!");
            var uri = new Uri("http://example.com/");
            var range = new C1TextRange(At(Run(doc, 0), 6), At(Run(doc, 0), 11));

            // Offsets 6 to 11 cover "world", so the run is split into three with the middle one
            // wrapped.
            range.MakeHyperlink(uri);
            Assert.Equal("Paragraph('Hello ',Hyperlink('world'),'!')", Shape(doc.Children[0]));
            var link = (C1Hyperlink)doc.Children[0].Children[1];
            Assert.Equal(uri, link.NavigateUri);
            // The link's run is given an underline and a blue foreground.
            Assert.Equal(C1TextDecorations.Underline, link.Children[0].TextDecorations);
            Assert.Equal(Colors.Blue, ((SolidColorBrush)link.Children[0].Foreground).Color);

            // a new link over part of the old one replaces it
            new C1TextRange(At(link.Children[0], 1), At(link.Children[0], 3)).MakeHyperlink(uri);
            // The parts of the old link outside the new range become plain runs beside it.
            Assert.Equal("Paragraph('Hello ','w',Hyperlink('or'),'ld','!')", Shape(doc.Children[0]));

            doc.ContentRange.RemoveHyperlinks();
            // Unwrapping keeps the runs apart rather than merging them, while the text is
            // unchanged.
            Assert.Equal("Paragraph('Hello ','w','or','ld','!')", Shape(doc.Children[0]));
            Assert.Equal("Hello world!\n", doc.ContentRange.Text);
        }

        [Fact]
        public void RangeStyleSweepSkipsEmptySegmentsAndRemoveRangeTakesTouchingStyles()
        {
            var doc = Doc("0123456789");
            var run = Run(doc, 0);
            Func<int, int, string, C1RangeStyle> style = (start, end, family) =>
            {
                var s = new C1TextElementStyle();
                s[C1TextElement.FontFamilyProperty] = new FontFamily(family);
                return new C1RangeStyle(new C1TextRange(At(run, start), At(run, end)), s);
            };
            // A covers 1 to 3 and B 3 to 5, touching at 3; C covers 7 to 9, leaving a gap from 5
            // to 7.
            var styles = new C1RangeStyleCollection { style(1, 3, "A"), style(3, 5, "B"), style(7, 9, "C") };
            var changed = new List<C1TextRange>();
            styles.StylesChanged += (s, e) => changed.Add(e.Range);
            // Prints each swept segment with its range and font family.
            Func<int, int, string> sweep = (start, end) => string.Join(" ", styles.GetStyles(new C1TextRange(At(run, start), At(run, end)))
                .Select(s => s.Range.Start.Offset + "-" + s.Range.End.Offset + ":" + s.Style[C1TextElement.FontFamilyProperty]));

            Assert.Equal("1-3:A 3-5:B 7-9:C", sweep(0, 10));
            // A query of 4 to 5 reports B with its whole range 3-5, not clipped to the query.
            Assert.Equal("3-5:B", sweep(4, 5));
            // The gap from 5 to 7 only touches B's end and C's start, and yields no segment.
            Assert.Equal("", sweep(5, 7));

            // Removing 5 to 7 takes both B, which ends at 5, and C, which starts at 7, leaving
            // only A.
            styles.RemoveRange(new C1TextRange(At(run, 5), At(run, 7)));
            Assert.Equal(new[] { "A" }, styles.Take(1).Select(s => s.Style[C1TextElement.FontFamilyProperty].ToString()));
            Assert.Single(styles);
            // The removal raised StylesChanged twice.
            Assert.Equal(2, changed.Count);
            Assert.Equal("1-3:A", sweep(0, 10));

            styles.Clear();
            Assert.Equal("", sweep(0, 10));
            // Clear raises StylesChanged once more.
            Assert.Equal(3, changed.Count);
        }
    }
}
