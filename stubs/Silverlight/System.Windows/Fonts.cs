// Stand-in for Silverlight's System.Windows.FontWeight, FontWeights, FontStyle, FontStyles and
// LineStackingStrategy: font weights are their OpenType weight (100 to 950), styles a small code; both
// are equal by value.
namespace System.Windows
{
    public struct FontWeight
    {
        private readonly int _weight;

        internal FontWeight(int weight)
        {
            _weight = weight;
        }

        /// <summary>The OpenType weight (400 normal, 700 bold).</summary>
        public int ToOpenTypeWeight()
        {
            return _weight;
        }

        public static bool operator ==(FontWeight left, FontWeight right)
        {
            return left._weight == right._weight;
        }

        public static bool operator !=(FontWeight left, FontWeight right)
        {
            return left._weight != right._weight;
        }

        public override bool Equals(object obj)
        {
            return obj is FontWeight && ((FontWeight)obj)._weight == _weight;
        }

        public override int GetHashCode()
        {
            return _weight;
        }

        public override string ToString()
        {
            switch (_weight)
            {
                case 100: return "Thin";
                case 200: return "ExtraLight";
                case 300: return "Light";
                case 400: return "Normal";
                case 500: return "Medium";
                case 600: return "SemiBold";
                case 700: return "Bold";
                case 800: return "ExtraBold";
                case 900: return "Black";
                case 950: return "ExtraBlack";
            }
            return _weight.ToString(Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class FontWeights
    {
        public static FontWeight Thin { get { return new FontWeight(100); } }
        public static FontWeight ExtraLight { get { return new FontWeight(200); } }
        public static FontWeight Light { get { return new FontWeight(300); } }
        public static FontWeight Normal { get { return new FontWeight(400); } }
        public static FontWeight Medium { get { return new FontWeight(500); } }
        public static FontWeight SemiBold { get { return new FontWeight(600); } }
        public static FontWeight Bold { get { return new FontWeight(700); } }
        public static FontWeight ExtraBold { get { return new FontWeight(800); } }
        public static FontWeight Black { get { return new FontWeight(900); } }
        public static FontWeight ExtraBlack { get { return new FontWeight(950); } }
    }

    public struct FontStyle
    {
        private readonly int _style;

        internal FontStyle(int style)
        {
            _style = style;
        }

        public static bool operator ==(FontStyle left, FontStyle right)
        {
            return left._style == right._style;
        }

        public static bool operator !=(FontStyle left, FontStyle right)
        {
            return left._style != right._style;
        }

        public override bool Equals(object obj)
        {
            return obj is FontStyle && ((FontStyle)obj)._style == _style;
        }

        public override int GetHashCode()
        {
            return _style;
        }

        public override string ToString()
        {
            return _style == 1 ? "Italic" : "Normal";
        }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle(0); } }
        public static FontStyle Italic { get { return new FontStyle(1); } }
    }

    public enum LineStackingStrategy
    {
        MaxHeight,
        BlockLineHeight
    }
}
