// Stand-in for Silverlight's System.Windows.Controls.TextBlock. There is no font rasteriser here, so a
// TextBlock measures itself at once, whenever it is asked, by this fixed rule:
//   - each character (line breaks aside) is 0.6 x FontSize wide, 0.66 x FontSize when the weight is
//     SemiBold or heavier; ActualWidth is the widest line of Text ('\n' starts a new line);
//   - each line is LineHeight tall when LineStackingStrategy is BlockLineHeight and LineHeight > 0, else
//     the larger of LineHeight and 1.2 x FontSize; ActualHeight is lines x that (empty text is one line);
//   - an explicit Width or Height wins over the measured value; text is never wrapped.
// The family and style do not change the size. A new TextBlock has the family "Portable User Interface",
// FontSize 11, normal weight and style, as in Silverlight.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class TextBlock : FrameworkElement
    {
        public TextBlock()
        {
            FontFamily = new FontFamily("Portable User Interface");
            FontSize = 11;
            FontWeight = FontWeights.Normal;
            FontStyle = FontStyles.Normal;
            Text = string.Empty;
        }

        public string Text { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public Brush Foreground { get; set; }
        public double LineHeight { get; set; }
        public LineStackingStrategy LineStackingStrategy { get; set; }

        public override double ActualWidth
        {
            get
            {
                if (!double.IsNaN(Width))
                {
                    return Width;
                }
                double advance = FontSize * (FontWeight.ToOpenTypeWeight() >= FontWeights.SemiBold.ToOpenTypeWeight() ? 0.66 : 0.6);
                int widest = 0;
                foreach (string line in Lines)
                {
                    widest = Math.Max(widest, line.Length);
                }
                return widest * advance;
            }
        }

        public override double ActualHeight
        {
            get
            {
                if (!double.IsNaN(Height))
                {
                    return Height;
                }
                double lineHeight = LineStackingStrategy == LineStackingStrategy.BlockLineHeight && LineHeight > 0
                    ? LineHeight
                    : Math.Max(LineHeight, FontSize * 1.2);
                return Lines.Length * lineHeight;
            }
        }

        private string[] Lines
        {
            get { return (Text ?? string.Empty).Replace("\r\n", "\n").Split('\n'); }
        }
    }
}
