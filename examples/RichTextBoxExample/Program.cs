using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;

namespace RichTextBoxExample
{
    /// <summary>
    /// Usage: RichTextBoxExample file.html [width] [text]. Loads the HTML into a C1RichTextBox, lays it out
    /// at the width, prints each line with its position, types the text and a Return at the end of the
    /// document and prints the HTML that results.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: RichTextBoxExample file.html [width] [text]");
                return;
            }
            double width = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 300;
            string text = args.Length > 2 ? args[2] : "Typed text";

            C1RichTextBox rtb = new C1RichTextBox();
            rtb.Html = File.ReadAllText(args[0]);
            rtb.Arrange(new Rect(0, 0, width, 1000));

            // A character starts a new line where its rectangle's top differs from the one before.
            Console.WriteLine("Lines at width {0}:", width);
            StringBuilder line = new StringBuilder();
            Rect first = Rect.Empty;
            for (C1TextPointer p = rtb.Document.ContentStart; p != null; p = p.GetPositionAtOffset(1))
            {
                if (!(p.Symbol is char))
                    continue;
                Rect rect = rtb.GetRectFromPosition(p);
                if (line.Length > 0 && rect.Top != first.Top)
                {
                    PrintLine(first, line);
                }
                if (line.Length == 0)
                    first = rect;
                line.Append((char)p.Symbol);
            }
            PrintLine(first, line);

            rtb.Selection = new C1TextRange(rtb.Document.ContentEnd, rtb.Document.ContentEnd);
            rtb.Focus();
            Keyboard.Type(text);
            Keyboard.Press(Key.Enter);
            Console.WriteLine();
            Console.WriteLine("HTML after typing \"{0}\" and Return:", text);
            Console.WriteLine(rtb.Html);
        }

        private static void PrintLine(Rect first, StringBuilder line)
        {
            if (line.Length > 0)
                Console.WriteLine("  ({0,5:0.#}, {1,5:0.#}) {2}", first.Left, first.Top, line.ToString().Replace("\n", "\\n"));
            line.Length = 0;
        }
    }
}
