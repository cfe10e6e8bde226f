// Stand-in for Silverlight's System.Windows.Media.FontFamily: a family name; two families are equal when
// their names are (ignoring case, as font names are).
namespace System.Windows.Media
{
    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName ?? string.Empty;
        }

        public string Source { get; private set; }

        public override bool Equals(object o)
        {
            FontFamily other = o as FontFamily;
            return other != null && string.Equals(Source, other.Source, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Source);
        }

        public override string ToString()
        {
            return Source;
        }
    }
}
