using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Translates colours to and from their HTML form. Colour names are those of CSS, as
    /// System.Drawing knows them.
    /// </summary>
    internal static class ColorTranslator
    {
        static Dictionary<int, string> _names;

        /// <summary>
        /// Gets the HTML form of a colour: its name where it has one (e.g. "Blue"), else #rrggbb.
        /// </summary>
        public static string ToHtml(Color color)
        {
            if (_names == null)
            {
                // the first name of a value wins: Aqua before Cyan, Fuchsia before Magenta
                var names = new Dictionary<int, string>();
                foreach (System.Drawing.KnownColor k in Enum.GetValues(typeof(System.Drawing.KnownColor)))
                {
                    var known = System.Drawing.Color.FromKnownColor(k);
                    if (!known.IsSystemColor && !names.ContainsKey(known.ToArgb()))
                    {
                        names.Add(known.ToArgb(), known.Name);
                    }
                }
                _names = names;
            }
            string name;
            if (_names.TryGetValue((color.A << 24) | (color.R << 16) | (color.G << 8) | color.B, out name))
            {
                return name;
            }
            return string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// Reads a colour written as a name, #rgb, #rrggbb, rrggbb, rgb(r,g,b) or rgba(r,g,b,a).
        /// </summary>
        public static bool TryParse(string text, out Color color)
        {
            color = default(Color);
            string s = text.Trim();
            if (s.StartsWith("#", StringComparison.Ordinal) && s.Length == 4)
            {
                // #rgb stands for #rrggbb
                s = new string(new char[] { '#', s[1], s[1], s[2], s[2], s[3], s[3] });
            }
            int rgb;
            if (s.StartsWith("#", StringComparison.Ordinal) || s.Length == 6)
            {
                string hex = s.TrimStart('#');
                if (hex.Length == 6 && int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out rgb))
                {
                    color = Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
                    return true;
                }
            }
            if (s.StartsWith("rgb", StringComparison.OrdinalIgnoreCase) && s.EndsWith(")", StringComparison.Ordinal) && s.IndexOf('(') > 0)
            {
                string[] parts = s.Substring(s.IndexOf('(') + 1).TrimEnd(')').Split(',');
                double[] v = new double[4] { 0, 0, 0, 1 };
                if (parts.Length < 3 || parts.Length > 4)
                {
                    return false;
                }
                for (int i = 0; i < parts.Length; i++)
                {
                    string p = parts[i].Trim();
                    bool percent = p.EndsWith("%", StringComparison.Ordinal);
                    if (!double.TryParse(p.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    {
                        return false;
                    }
                    if (percent)
                    {
                        v[i] = i < 3 ? v[i] * 2.55 : v[i] / 100;
                    }
                }
                color = Color.FromArgb(ToByte(v[3] * 255), ToByte(v[0]), ToByte(v[1]), ToByte(v[2]));
                return true;
            }
            // CSS spells every gray also grey
            var named = System.Drawing.Color.FromName(s.Replace("grey", "gray").Replace("Grey", "Gray"));
            if (named.IsKnownColor && !named.IsSystemColor)
            {
                color = Color.FromArgb(named.A, named.R, named.G, named.B);
                return true;
            }
            return false;
        }

        static byte ToByte(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
