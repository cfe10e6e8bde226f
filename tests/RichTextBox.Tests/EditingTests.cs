using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;
using static RichTextBox.Tests.DocumentModelTests;

namespace RichTextBox.Tests
{
    public class EditingTests
    {
        static C1TextPointer At(C1TextElement element, int offset)
        {
            return new C1TextPointer(element, offset);
        }

        [Fact]
        public void Job4_PointersAndRangesNavigateAcrossTags()
        {
            // <p>"ab "<span>"cd"</span></p><p>"ef"</p>
            var doc = Doc("ab ", "ef");
            var span = new C1Span { new C1Run { Text = "cd" } };
            doc.Children[0].Children.Add(span);
            var cd = span.Children[0];

            Assert.Equal(At(Run(doc, 0), 1), doc.ContentStart.GetPositionAtOffset(3));
            Assert.Equal(At(cd, 1), At(Run(doc, 0), 3).GetPositionAtOffset(1, C1TextRange.TextTagFilter));
            Assert.Equal(4, At(Run(doc, 0), 3).GetOffsetToPosition(At(cd, 1)));
            Assert.Equal(7, At(Run(doc, 1), 1).TextOffset);
            Assert.Equal('c', At(cd, 0).Symbol);
            Assert.Equal(span.StartTag, At(doc.Children[0], 1).Symbol);
            Assert.True(At(cd, 0).IsWordStart);
            Assert.True(At(Run(doc, 0), 2).IsWordEnd);
            Assert.False(At(cd, 1).IsWordStart);
            Assert.Equal(At(Run(doc, 0), 0), doc.ContentStart.ClosestCaret);

            var range = new C1TextRange(At(Run(doc, 0), 1), At(Run(doc, 1), 1));
            Assert.Equal("b cd\ne", range.Text);
            Assert.Equal(new C1TextElement[] { Run(doc, 0), span, cd, doc.Children[1], Run(doc, 1) }, range.Elements);
            Assert.Equal(doc.Children.Cast<C1Block>(), range.Blocks);
            Assert.False(range.IsEmpty);
            Assert.True(new C1TextRange(At(Run(doc, 0), 3), At(cd, 0)).IsEmpty);
            Assert.True(range.Intersects(new C1TextRange(At(Run(doc, 1), 1))));
            Assert.False(range.Intersects(new C1TextRange(At(Run(doc, 1), 2))));
        }

        [Fact]
        public void Job5_EditCommandsReplaceBreakAndDeleteText()
        {
            var doc = Doc("Hello world");
            var replaced = EditExtensions.ReplaceText(new C1TextRange(At(Run(doc, 0), 6), At(Run(doc, 0), 11)), "there", null);
            Assert.Equal("Hello there\n", doc.ContentRange.Text);
            Assert.Equal("there", replaced.Text);

            var caret = At(Run(doc, 0), 5).InsertHardLineBreak();
            Assert.Equal("Hello\n there\n", doc.ContentRange.Text);
            Assert.Equal(1, caret.TextOffset - 5);

            caret = At(Run(doc, 1), 3).InsertSoftLineBreak();
            Assert.Equal("Hello\n th\nere\n", doc.ContentRange.Text);

            At(Run(doc, 0), 5).InsertInline(new C1InlineUIContainer { Child = new FrameworkElement() });
            Assert.Equal("Hello\uFFFC\n th\nere\n", doc.ContentRange.Text);

            var start = new C1TextRange(At(Run(doc, 0), 3), At(Run(doc, 1), 2)).Delete();
            Assert.Equal("Helh\nere\n", doc.ContentRange.Text);
            Assert.Equal(3, ((C1TextPointer)start).TextOffset);
        }

        [Fact]
        public void Job6_RangeStylesAreSweptIntoSegmentsAndMergedWithOtherOverrides()
        {
            var doc = Doc("0123456789");
            var run = Run(doc, 0);
            var bold = new C1TextElementStyle();
            bold[C1TextElement.FontWeightProperty] = FontWeights.Bold;
            var italic = new C1TextElementStyle();
            italic[C1TextElement.FontStyleProperty] = FontStyles.Italic;
            var styles = new C1RangeStyleCollection
            {
                new C1RangeStyle(new C1TextRange(At(run, 2), At(run, 6)), bold),
                new C1RangeStyle(new C1TextRange(At(run, 4), At(run, 8)), italic),
            };
            Func<IStyleOverride, string> describe = o => string.Join(" ", o.GetStyles(doc.ContentRange)
                .Select(s => s.Range.Start.Offset + "-" + s.Range.End.Offset + ":" + s.Style.Count));

            Assert.Equal("2-4:1 4-6:2 6-8:1", describe(styles));

            // the edges follow edits of the text
            run.Insert(0, "ab");
            Assert.Equal("4-6:1 6-8:2 8-10:1", describe(styles));

            var underline = new C1TextElementStyle();
            underline[C1TextElement.TextDecorationsProperty] = C1TextDecorations.Underline;
            var other = new DelegateStyleOverride(r => new[] { new C1RangeStyle(new C1TextRange(At(run, 0), At(run, 5)), underline) });
            var merged = new StyleOverrideMerger(new IStyleOverride[] { styles, other });
            Assert.Equal("0-4:1 4-5:2 5-6:1 6-8:2 8-10:1", describe(merged));
        }
    }
}
