/*
 * Draws list markers for a list element, on top of what the base flow view draws. For each visible
 * line whose first fragment is a direct item of this list, it numbers the item from the list's
 * start index. It builds a marker, either an image or text, and places it left of a line taken
 * from the item's view at its content start, matching baselines. Roman and Latin helpers turn the
 * number into marker text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using C1.Silverlight.RichTextBox.Documents;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox
{
    internal class ListView : FlowView
    {
        public ListView(ViewManager viewManager, C1TextElement element) 
            : base (viewManager, element)
        {
        }

        public override void Draw(DrawContext context)
        {
            base.Draw(context);

            double start = ViewManager.Viewport.Top;
            double end = ViewManager.Viewport.Bottom;

            // Uses each line's top and top plus height to choose lines against the viewport range,
            // so markers are only built for lines in view.
            IEnumerable<Line> lines = Algorithms.FindRange(Lines, i => i.Top, i => i.Top + i.Height, start, end);

            int startIndex = Element.GetValue<int>(C1List.StartIndexProperty);           
            foreach (var line in lines)
            {
                var fragments = line.Fragments;
                if (fragments.Count == 0) continue;
                var item = fragments[0].Element as C1ListItem;
                // Skips lines that do not start with a list item, and items whose parent is
                // another element, such as nested lists.
                if (item == null || item.Parent != Element) continue;
                
                // Counts only C1ListItem children before the item. With a start index of 1 and two
                // earlier items, the number is 3.
                int number = startIndex + Element.Children.Take(item.Index).Count(el => el is C1ListItem);

                FrameworkElement bullet;
                float baseline, width;
                CreateBullet(item, number, out bullet, out baseline, out width);

                Line l = ViewManager.GetView(item).GetLines(item.ContentStart.ClosestCaret).LastOrDefault();

                // No marker is placed when the marker style matched nothing or the item's view
                // returned no line.
                if (bullet != null && l != null)
                {
                    ViewManager.Draw(new Line(this), bullet);
                    Canvas.SetZIndex(bullet, ViewManager.InlineLayer);
                    // Puts the marker's measured width to the left of the line's left edge, and
                    // lines up the marker's baseline with the line's baseline.
                    Canvas.SetLeft(bullet, l.Left - width);
                    Canvas.SetTop(bullet, l.Top + l.Baseline - baseline);
                }
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private void CreateBullet(C1ListItem listItem, int index,
            out FrameworkElement element, out float baseline, out float width)
        {
            element = null;
            width = baseline = 0;

            var image = listItem.GetValue<BitmapSource>(C1List.MarkerImageProperty);
            if (image != null)
            {
                var imageControl = new Image()
                {
                    Source = image
                };
                imageControl.ImageFailed += (s, e) => { };
                
                element = imageControl;
                // The image bottom is used as its baseline. The width adds an 8-pixel gap after
                // the image.
                baseline = image.PixelHeight;
                width = image.PixelWidth + 8;

                // When the image reports zero width, a BitmapImage gets an ImageOpened handler
                // that removes itself and asks for a redraw. Attaching and detaching the handler
                // is handed to the view manager, keyed to this list element.
                if (image.PixelWidth == 0)
                {
                    var bitmap = image as BitmapImage;
                    if (bitmap != null)
                    {
                        EventHandler<RoutedEventArgs> onImageOpened = null;
                        onImageOpened = (s, e) =>
                        {
                            bitmap.ImageOpened -= onImageOpened;
                            ViewManager.Redraw();
                        };

                        ViewManager.AttachEvent(Element, 
                            () => bitmap.ImageOpened += onImageOpened,
                            () => bitmap.ImageOpened -= onImageOpened);
                    }
                }
            }
            else
            {
                // Unstyled markers use a fixed size-10 font with a line height of 10. Styled
                // markers copy the item's font size, weight, family and style.
                Func<string, bool, TextBlock> create =
                    (str, style) =>
                    {
                        var text = new TextBlock()
                        {
                            Text = str,
                            LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                            FontSize = 10,
                            LineHeight = 10
                        };

                        if (style)
                        {
                            text.FontSize = listItem.FontSize;
                            text.FontWeight = listItem.FontWeight;
                            text.FontFamily = listItem.FontFamily;
                            text.FontStyle = listItem.FontStyle;
                        }

                        return text;
                    };

                // Bullet styles ignore the number. Styles not listed here leave element null, so
                // nothing is drawn.
                switch (listItem.GetValue<TextMarkerStyle>(C1List.MarkerStyleProperty))
                {
                    case TextMarkerStyle.Box:
                        element = create("■ ", false);
                        break;
                    case TextMarkerStyle.Square:
                        element = create("□ ", false);
                        break;
                    case TextMarkerStyle.Disc:
                        element = create("● ", false);
                        break;
                    case TextMarkerStyle.Circle:
                        element = create("○ ", false);
                        break;
                    case TextMarkerStyle.Decimal:
                        element = create(index + ". ", true);
                        break;
                    case TextMarkerStyle.UpperLatin:
                        element = create(IntToLatin(index) + ". ", true);
                        break;
                    case TextMarkerStyle.LowerLatin:
                        element = create(IntToLatin(index).ToLower(CultureInfo.InvariantCulture) + ". ", true);
                        break;
                    case TextMarkerStyle.UpperRoman:
                        element = create(IntToRoman(index) + ". ", true);
                        break;
                    case TextMarkerStyle.LowerRoman:
                        element = create(IntToRoman(index).ToLower(CultureInfo.InvariantCulture) + ". ", true);
                        break;
                }

                if (element is TextBlock)
                {
                    // The baseline is the text's actual height scaled by the baseline ratio of its
                    // font family.
                    baseline = (float)element.ActualHeight * 
                               TextHelper.GetFontFamilyInfo(
                                    TextHelper.EncodeFamily(((TextBlock)element).FontFamily)).Baseline;
                    width = (float)element.ActualWidth;
                }
            }
        }

        /// <summary>
        /// Includes the subtractive pairs such as 900 and 4, so a greedy walk produces standard
        /// numerals.
        /// </summary>
        static Dictionary<int, string> elementalRomanNums = new Dictionary<int, string>()
        {
            { 1000, "M" },
            { 900, "CM" }, {  500, "D" }, {  400, "CD" }, {  100, "C" },
            { 90, "XC" }, {  50, "L" }, {  40, "XL" }, {  10, "X" },
            { 9, "IX" }, {  5, "V" }, {  4, "IV" }, {  1, "I" },
        };

        /// <summary>
        /// Keys in descending order, so First returns the largest value that is not more than the
        /// remaining number.
        /// </summary>
        static IEnumerable<int> sortedElementalRomanNums =
            elementalRomanNums.Keys.OrderBy(i => i).Reverse();

        /// <summary>
        /// Greedily takes the largest value that fits and appends its symbol. For 1994 this gives
        /// M, CM, XC, IV, that is MCMXCIV. Input is wrapped modulo 4000, and zero or negative
        /// numbers yield an empty string.
        /// </summary>
        private static string IntToRoman(int i)
        {
            string str = "";
            i = i % 4000;

            while (i > 0)
            {
                int e = sortedElementalRomanNums.First(e0 => e0 <= i);
            
                str += elementalRomanNums[e];
                i -= e;
            }

            return str;
        }

        private static string IntToLatin(int i)
        {
            // Maps 1 to A and 26 to Z, then wraps to a single letter again, so 27 gives A.
            return (((char)(('A') + ((i - 1) % ('Z' - 'A' + 1)))).ToString());
        }
    }
}
