/*
 * Measures single characters and runs of text for layout, caching character sizes in a static
 * table shared by all callers. Family and weight are stored as indexes into two static lists, and
 * style is stored as one bit. PackFont places these above the low 16 bits so a char can be added
 * in to form a cache key. Measure(run) packs the run's font once and sums per-character widths
 * from Measure(char), which builds a TextBlock only on a cache miss.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    internal static class TextHelper
    {
        /// <summary>
        /// Keyed by font pack XOR character. The values are sizes at font size 1, so one entry
        /// serves every font size.
        /// </summary>
        private static Dictionary<uint, Sizef> _charSizes = new Dictionary<uint, Sizef>();

        /// <summary>
        /// A family's code is its index in this list. Entries are only appended, so codes already
        /// handed out stay valid. Entry 0 also supplies the Baseline and XHeight for families that
        /// EncodeFamily adds.
        /// </summary>
        private static List<FontFamilyInfo> _families = new List<FontFamilyInfo>
        {
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Portable User Interface"), 
                Baseline = 0.714f,
                XHeight = 0.530f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Arial"),
                Baseline = 0.788f,
                XHeight = 0.520f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Arial Black"),
                Baseline = 0.781f,
                XHeight = 0.519f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Comic Sans MS"),
                Baseline = 0.79f,
                XHeight = 0.532f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Courier New"),  
                Baseline = 0.736f,
                XHeight = 0.424f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Lucida Grande"), 
                Baseline = 0.714f,
                XHeight = 0.530f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Lucida Sans Unicode"), 
                Baseline = 0.714f,
                XHeight = 0.530f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Times New Roman"), 
                Baseline = 0.775f,
                XHeight = 0.448f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Trebuchet MS"), 
                Baseline = 0.809f,
                XHeight = 0.522f
            },
            new FontFamilyInfo
            {
                FontFamily = new FontFamily("Verdana"),
                Baseline = 0.827f,
                XHeight = 0.545f
            },
        };

        /// <summary>
        /// A weight's code is its index in this list; the ten entries fit in the four bits of
        /// weightBits.
        /// </summary>
        private static List<FontWeight> _fontWeights = new List<FontWeight>
        {
            FontWeights.Black, FontWeights.Bold, FontWeights.ExtraBlack, FontWeights.ExtraBold,
            FontWeights.ExtraLight, FontWeights.Light, FontWeights.Medium, FontWeights.Normal,
            FontWeights.SemiBold, FontWeights.Thin
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below _families and
        /// _fontWeights, which the encoders read.
        /// </summary>
        public static readonly uint DefaultFontPack = PackFont(EncodeFamily(DefaultFontFamily), EncodeWeight(FontWeights.Normal), EncodeStyle(FontStyles.Normal));
       
        internal const int weightBits = 4; // 10 FontWeights
        internal const int styleBits = 1; // FontStyle
        internal const int charBits  = 16; // Char

        public static List<FontFamilyInfo> Families
        {
            get { return _families; }
        }

        public static uint PackFont(uint family, uint weight, uint style)
        {
            // Weight takes bits 0-3, style takes bit 4, and family takes bits 5 and up; the result
            // is then shifted left 16 to leave room for a char. The fields don't overlap, so XOR
            // acts as OR. Example: family 2, weight 1, style 1 gives 1 ^ 16 ^ 64 = 81, which
            // shifts to 5308416.
            return (weight ^ (style << weightBits) ^ (family << (weightBits + styleBits))) << charBits;
        }

        public static void UnpackFont(uint fontpack, out uint family, out uint weight, out uint style)
        {
            // Reverses PackFont. From 5308416, >> 21 gives family 2, (>> 20) & 1 gives style 1,
            // and (>> 16) & 15 gives weight 1.
            family = fontpack >> (charBits + weightBits + styleBits);
            style = (fontpack >> (charBits + weightBits)) & (uint)((1 << styleBits) - 1);
            weight = (fontpack >> charBits) & (uint)((1 << weightBits) - 1);
        }

        /// <summary>
        /// Measures the width and height of the input character.
        /// </summary>
        /// <param name="c">The character you want to measure.</param>
        /// <param name="fontpack">The fontpack containing the family, weight and style information.</param>
        /// <param name="fontsize">The fontsize of target font family.</param>
        /// <returns>Returns a Sizef that contains the width and height information of the target character.</returns>
        public static Sizef Measure(char c, uint fontpack, float fontsize)
        {
            Sizef size;
            
            uint charpack = fontpack ^ c;
            // On a hit, the unit size is scaled back up. For example, a stored width of 0.75 at
            // font size 24 returns 18.
            if (_charSizes.TryGetValue(charpack, out size))
                return new Sizef(size.Width * fontsize, size.Height * fontsize);
            // -- just measure using TextBlock

            // decode style pack
            uint family, weight, style;
            UnpackFont(fontpack, out family, out weight, out style);
            // The line height is fixed to the font size with BlockLineHeight, so the measured
            // height does not follow the font's own line spacing.
            var textBlock = new TextBlock
            {
                FontFamily = DecodeFamily(family),
                FontWeight = DecodeWeight(weight),
                FontStyle = style == 1 ? FontStyles.Italic : FontStyles.Normal,
                FontSize = fontsize,
                Text = c.ToString(),
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                LineHeight = fontsize
            };       
            
            size.Width = (float) textBlock.ActualWidth;
            size.Height = (float) textBlock.ActualHeight;
            // Divides by the font size before storing, so a width of 12 measured at size 16 is
            // cached as 0.75. This caller still gets the unscaled size.
            _charSizes.Add(charpack, new Sizef(size.Width / fontsize, size.Height / fontsize));
            return size;
        }

        /// <summary>
        /// Measures the width (in pixels) of the specified text range.
        /// </summary>
        /// <param name="run">Containing text will be measured.</param>
        /// <param name="start">Start offset within the source text run.</param>
        /// <param name="end">End offset within the text run.</param>
        /// <returns>Width in pixels.</returns>
        public static float Measure(C1Run run, int start, int end)
        {
            var fontpack = PackFont(run.FontFamilyCode, run.FontWeightCode, run.FontStyleCode);
            var fontsize = (float) run.FontSize;
            var width = 0.0f;
            // end is exclusive, so start >= end returns 0.
            for (var pos = start; pos < end; pos++)
            {
                var c = run.Text[pos];
                // A newline is measured as a space, so a line break gets a space's width.
                width += Measure(c == '\n' ? ' ' : c, fontpack, fontsize).Width;
            }
            return width;
        }

        public static uint EncodeFamily(FontFamily family)
        {
            // Null maps to the default family. An unknown family is appended with entry 0's
            // metrics and gets the next index as its code, so the list grows with each new family
            // and is never trimmed.
            family = family ?? DefaultFontFamily;
            for (uint code = 0; code < _families.Count; code++)
            {
                var info = _families[(int)code];
                if (info.FontFamily.Equals(family))
                    return code;
            }
            _families.Add(new FontFamilyInfo
            {
                FontFamily = family,
                Baseline = _families[0].Baseline,
                XHeight = _families[0].XHeight
            });
            return (uint) (_families.Count - 1);
        }

        public static FontFamily DecodeFamily(uint familyCode)
        {
            // Codes come from EncodeFamily; a code past the end of the list throws
            // ArgumentOutOfRangeException.
            return _families[(int) familyCode].FontFamily;
        }

        public static FontFamilyInfo GetFontFamilyInfo(uint familyCode)
        {
            return _families[(int) familyCode];
        }

        public static uint EncodeWeight(FontWeight weight)
        {
            return (uint) _fontWeights.IndexOf(weight);
        }

        public static FontWeight DecodeWeight(uint code)
        {
            return _fontWeights[(int) code];
        }

        public static uint EncodeStyle(FontStyle value)
        {
            return (value == FontStyles.Italic) ? 1u : 0u;
        }

        public static FontStyle DecodeStyle(uint code)
        {
            // Any code other than 1 decodes as Normal.
            return code == 1u ? FontStyles.Italic : FontStyles.Normal;
        }

        public static FontFamily DefaultFontFamily
        {
            // A new TextBlock is created on each read, so this returns the family a fresh
            // TextBlock starts with.
            get { return new TextBlock().FontFamily; }
        }

        public static string NormalizeNewlines(string input)
        {
            // CR LF pairs are replaced before lone CRs so that a pair becomes one newline, not
            // two. For example, a CR LF b CR c becomes a LF b LF c. Null yields an empty string.
            return input == null ? "" : input.Replace("\r\n", "\n").Replace('\r', '\n');
        }
    }
}
