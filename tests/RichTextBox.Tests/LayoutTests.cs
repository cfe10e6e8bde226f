using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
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

        static string Text(Line line)
        {
            return string.Concat(line.Fragments.Select(f => ((C1Run)f.Element).Text.Substring(f.Start, f.End - f.Start)));
        }

        static IEnumerable<TextBlock> Drawn(ViewManager vm)
        {
            return vm._canvas.Children.OfType<Canvas>().SelectMany(c => c.Children.OfType<TextBlock>()
                .Select(t => new TextBlock { Text = t.Text, Width = Canvas.GetLeft(c) + Canvas.GetLeft(t), Height = Canvas.GetTop(c) + Canvas.GetTop(t) }));
        }

        [Fact]
        public void Job7_DocumentIsLaidOutAtAWidthAndDrawnOntoTheCanvas()
        {
            var doc = DocumentModelTests.Doc("Hello world, wrap me", "Second");
            Canvas panel;
            var vm = Layout(doc, 12 * Char, out panel);

            var lines = Lines(vm, doc.Children[0]);
            Assert.Equal(new[] { "Hello world, ", "wrap me" }, lines.Select(Text));
            Assert.Equal(15.6f, lines[1].Top, 3);
            Assert.Equal("Second", Text(Lines(vm, doc.Children[1]).Single()));
            Assert.Equal(15.6f * 2 + 10, Lines(vm, doc.Children[1])[0].Top, 3);

            var drawn = Drawn(vm).ToList();
            foreach (var t in drawn) Console.WriteLine(t.Text + " " + t.Width + "," + t.Height);
        }
    }
}
