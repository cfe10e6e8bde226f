using System;
using System.Collections.Generic;
using System.Linq;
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
            return (C1Run)doc.Children[paragraph].Children[run];
        }

        [Fact]
        public void Job3_EditsRaiseChangesThatUndoAndRedoWhileTrackedPositionsFollow()
        {
            var doc = Doc("Hello world");
            var events = new List<C1TextChangedEventArgs>();
            doc.TextChanged += (s, e) => events.Add(e);
            var tracked = new AutoTextPosition(new C1TextPointer(Run(doc, 0), 8));

            Run(doc, 0).Split(5);
            Assert.Equal(TextChangedAction.Insert, events.Last().Action);
            Assert.Equal(" world", Run(doc, 0, 1).Text);
            Assert.Equal(new C1TextPointer(Run(doc, 0, 1), 3), tracked.Value);

            doc.Children[0].Split(1);
            Assert.Equal(2, doc.Children.Count);
            Assert.Equal("Hello\n world\n", doc.ContentRange.Text);
            Assert.Equal(new C1TextPointer(Run(doc, 1), 3), tracked.Value);

            Run(doc, 1).Remove(0, 1);
            Assert.Equal(TextChangedAction.Delete, events.Last().Action);
            Assert.Equal(new C1TextPointer(Run(doc, 1), 2), tracked.Value);

            // undo everything, newest first
            foreach (var e in events.ToList().AsEnumerable().Reverse())
                e.Undo(e.Range.Start);
            Assert.Single(doc.Children);
            Assert.Equal("Hello world\n", doc.ContentRange.Text);
            Assert.Equal(new C1TextPointer(Run(doc, 0), 8), tracked.Value);

            var clone = (C1Document)doc.Clone();
            Run(doc, 0).FontSize = 20;
            Assert.Equal(12, Run(clone, 0).FontSize);
            Assert.Equal("Hello world\n", clone.ContentRange.Text);
        }
    }
}
