/*
 * Holds CSS declarations as typed values keyed by HtmlStyleAttribute and converts them between CSS
 * text, the values set on a C1TextElement, and that element's properties. The css constructor
 * splits declarations and routes each through ParseDeclaration, which relies on Tokens,
 * TryParseLength and ColorTranslator. The element constructor and Apply both go through the
 * _properties and _brushes tables, and ToString writes the values back as CSS. Lengths are kept in
 * pixels and turned into points only when written. A box keeps NaN for a side not given, and
 * SetBox, MergeBox, MergeWith and Apply lay only the given sides over what is there, so
 * "margin:4px; margin-left:0" ends with left 0 and the other sides 4.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// CSS declarations keyed by <see cref="HtmlStyleAttribute"/>, with typed values: colours as
    /// <see cref="Color"/>, lengths as pixels (double), boxes as <see cref="Thickness"/> with NaN
    /// for a side not given, and the document's own enums and values for the rest.
    /// </summary>
    internal class HtmlStyle : Dictionary<HtmlStyleAttribute, object>
    {
        // CSS has 96 pixels to the inch and 72 points; lengths are written in points.
        const double PointsPerPixel = 0.75;

        // One em, and the medium font size, in pixels.
        const double EmPixels = 16;

        // Pixel sizes of the legacy font sizes 1 to 7.
        static readonly int[] _oldFontSizes = { 10, 13, 16, 18, 24, 32, 48 };

        /// <summary>
        /// Paired by index: "medium" is 16 px and "xx-large" 32 px.
        /// </summary>
        static readonly string[] _fontSizeNames = { "xx-small", "x-small", "small", "medium", "large", "x-large", "xx-large" };
        static readonly int[] _fontSizePixels = { 9, 10, 13, 16, 18, 24, 32 };

        // CSS names in the order of the enums they stand for
        static readonly string[] _alignments = { "center", "left", "right", "justify" };
        /// <summary>
        /// As with _alignments, each name's position is the value of its enum: SetName stores the
        /// index as that enum and ToString casts the enum back to an index, so the array order must
        /// follow the enum.
        /// </summary>
        static readonly string[] _verticalAlignments = { "baseline", "top", "bottom", "middle", "super", "sub" };
        static readonly string[] _visibilities = { "visible", "hidden", "collapse" };
        /// <summary>
        /// Indexed by TextMarkerStyle in the same way, through MarkerStyleIndex and ToString.
        /// </summary>
        static readonly string[] _markerStyles = { "none", "disc", "circle", "square", "box", "lower-roman", "upper-roman", "lower-latin", "upper-latin", "decimal" };
        /// <summary>
        /// CSS order of box sides; Side maps index 0 to 3 onto top, right, bottom and left.
        /// </summary>
        static readonly string[] _sides = { "top", "right", "bottom", "left" };

        /// <summary>
        /// The weights 100 to 900: "font-weight:650" gives (650 + 50) / 100 - 1 = 6, Bold, and
        /// numbers beyond either end are clamped to Thin or Black.
        /// </summary>
        static readonly FontWeight[] _weights =
        {
            FontWeights.Thin, FontWeights.ExtraLight, FontWeights.Light, FontWeights.Normal, FontWeights.Medium,
            FontWeights.SemiBold, FontWeights.Bold, FontWeights.ExtraBold, FontWeights.Black
        };

        // Attributes whose value is the element's style value as it is.
        static readonly Dictionary<HtmlStyleAttribute, StyleProperty> _properties = new Dictionary<HtmlStyleAttribute, StyleProperty>
        {
            { HtmlStyleAttribute.Cursor, C1TextElement.CursorProperty },
            { HtmlStyleAttribute.FontFamily, C1TextElement.FontFamilyProperty },
            { HtmlStyleAttribute.FontSize, C1TextElement.FontSizeProperty },
            { HtmlStyleAttribute.FontStyle, C1TextElement.FontStyleProperty },
            { HtmlStyleAttribute.FontWeight, C1TextElement.FontWeightProperty },
            { HtmlStyleAttribute.TextAlignment, C1Block.TextAlignmentProperty },
            { HtmlStyleAttribute.TextDecoration, C1TextElement.TextDecorationsProperty },
            { HtmlStyleAttribute.VerticalAlign, C1TextElement.VerticalAlignmentProperty },
            { HtmlStyleAttribute.Visibility, C1TextElement.VisibilityProperty },
            { HtmlStyleAttribute.Padding, C1TextElement.PaddingProperty },
            { HtmlStyleAttribute.Margin, C1TextElement.MarginProperty },
            { HtmlStyleAttribute.Border, C1TextElement.BorderThicknessProperty },
            { HtmlStyleAttribute.MarkerStyle, C1List.MarkerStyleProperty },
            { HtmlStyleAttribute.LineHeight, C1TextElement.LineHeightProperty },
            { HtmlStyleAttribute.BorderCollapse, C1Table.BorderCollapseProperty },
            { HtmlStyleAttribute.BorderSpacing, C1Table.BorderSpacingProperty },
            { HtmlStyleAttribute.TextIndent, C1Block.TextIndentProperty }
        };

        // Attributes whose value is the colour of a solid brush.
        static readonly Dictionary<HtmlStyleAttribute, StyleProperty> _brushes = new Dictionary<HtmlStyleAttribute, StyleProperty>
        {
            { HtmlStyleAttribute.BackgroundColor, C1TextElement.BackgroundProperty },
            { HtmlStyleAttribute.Color, C1TextElement.ForegroundProperty },
            { HtmlStyleAttribute.BorderColor, C1TextElement.BorderBrushProperty }
        };

        /// <summary>
        /// Creates an empty style.
        /// </summary>
        public HtmlStyle()
        {
        }

        /// <summary>
        /// Creates a style from CSS declarations ("name:value;..."); unknown or bad ones are
        /// skipped.
        /// </summary>
        public HtmlStyle(string css)
        {
            // style attributes come with their entities still encoded
            foreach (string declaration in HttpUtility.HtmlDecode(css).Split(';'))
            {
                // A declaration with no colon, or nothing before it, is skipped; later colons stay
                // in the value, as in a url.
                int colon = declaration.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                // Only the name is lowered here; colour names, font families and urls keep their
                // case in value.
                string name = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string value = declaration.Substring(colon + 1).Trim();
                // "red !important" becomes "red".
                int important = value.IndexOf("!important", StringComparison.OrdinalIgnoreCase);
                if (important >= 0)
                {
                    value = value.Substring(0, important).Trim();
                }
                if (value.Length > 0)
                {
                    ParseDeclaration(name, value);
                }
            }
        }

        /// <summary>
        /// Creates the style of an element from the values set on the element itself.
        /// </summary>
        public HtmlStyle(C1TextElement element)
        {
            object value;
            foreach (var pair in _properties)
            {
                if (element.Style.TryGetValue(pair.Value, out value) && value != null)
                {
                    this[pair.Key] = value;
                }
            }
            foreach (var pair in _brushes)
            {
                // A brush other than a SolidColorBrush is left out.
                if (element.Style.TryGetValue(pair.Value, out value) && value is SolidColorBrush)
                {
                    this[pair.Key] = ((SolidColorBrush)value).Color;
                }
            }
            // A marker image is kept as the text of its UriSource; Apply turns it back into a
            // BitmapImage.
            var image = element.Style.TryGetValue(C1List.MarkerImageProperty, out value) ? value as BitmapImage : null;
            if (image != null && image.UriSource != null)
            {
                this[HtmlStyleAttribute.ListStyleImage] = image.UriSource.ToString();
            }
        }

        /// <summary>
        /// Copies the values of another style over these; for boxes only the sides it gives.
        /// </summary>
        public void MergeWith(HtmlStyle other)
        {
            if (other == null)
            {
                return;
            }
            foreach (var pair in other)
            {
                object value;
                // A box is laid side by side over the one already here: (1, 2, 3, 4) with (NaN, 5,
                // NaN, NaN) gives (1, 5, 3, 4). Any other value, or a box with none to merge with,
                // replaces.
                if (pair.Value is Thickness && TryGetValue(pair.Key, out value))
                {
                    this[pair.Key] = MergeBox((Thickness)value, (Thickness)pair.Value);
                }
                else
                {
                    this[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Sets the values of this style on an element; width and height are left to the caller.
        /// </summary>
        public void Apply(C1TextElement element)
        {
            // Keys in none of the tables, such as Width and Height, are passed over here.
            foreach (var pair in this)
            {
                StyleProperty property;
                if (_properties.TryGetValue(pair.Key, out property))
                {
                    object value = pair.Value;
                    if (value is Thickness)
                    {
                        // A NaN side keeps the element's current value for that side.
                        value = MergeBox(element.GetValue<Thickness>(property), (Thickness)value);
                    }
                    element.SetValue(property, value);
                }
                else if (_brushes.TryGetValue(pair.Key, out property))
                {
                    // Each element gets a new brush made from the stored colour.
                    element.SetValue<Brush>(property, new SolidColorBrush((Color)pair.Value));
                }
                else if (pair.Key == HtmlStyleAttribute.ListStyleImage)
                {
                    Uri uri;
                    // Text that is no URI sets no marker image.
                    if (Uri.TryCreate((string)pair.Value, UriKind.RelativeOrAbsolute, out uri))
                    {
                        element.SetValue<BitmapSource>(C1List.MarkerImageProperty, new BitmapImage(uri));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the style as CSS text, in the order of <see cref="HtmlStyleAttribute"/> and with
        /// lengths in points, e.g. "color:Blue;text-decoration:underline;".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Output follows the order of Enum.GetValues, not the order values were added, so
            // equal styles write equal text.
            foreach (HtmlStyleAttribute key in Enum.GetValues(typeof(HtmlStyleAttribute)))
            {
                object v;
                if (!TryGetValue(key, out v))
                {
                    continue;
                }
                switch (key)
                {
                    case HtmlStyleAttribute.BackgroundColor:
                        Append(sb, "background-color", ColorTranslator.ToHtml((Color)v));
                        break;
                    case HtmlStyleAttribute.Color:
                        Append(sb, "color", ColorTranslator.ToHtml((Color)v));
                        break;
                    case HtmlStyleAttribute.Cursor:
                        Append(sb, "cursor", CursorToCss((Cursor)v));
                        break;
                    case HtmlStyleAttribute.FontFamily:
                        Append(sb, "font-family", ((FontFamily)v).Source);
                        break;
                    case HtmlStyleAttribute.FontSize:
                        Append(sb, "font-size", Points((double)v));
                        break;
                    case HtmlStyleAttribute.FontStyle:
                        Append(sb, "font-style", (FontStyle)v == FontStyles.Italic ? "italic" : "normal");
                        break;
                    case HtmlStyleAttribute.FontWeight:
                        var weight = (FontWeight)v;
                        // Bold and Normal are written by name, any other weight as its number,
                        // e.g. 600 for SemiBold.
                        Append(sb, "font-weight", weight == FontWeights.Bold ? "bold" : weight == FontWeights.Normal ? "normal"
                            : weight.ToOpenTypeWeight().ToString(CultureInfo.InvariantCulture));
                        break;
                    case HtmlStyleAttribute.TextAlignment:
                        Append(sb, "text-align", _alignments[(int)(C1TextAlignment)v]);
                        break;
                    case HtmlStyleAttribute.TextDecoration:
                        var decorations = new List<string>();
                        foreach (C1TextDecoration d in (C1TextDecorationCollection)v)
                        {
                            switch (d.Location)
                            {
                                case C1TextDecorationLocation.Underline: decorations.Add("underline"); break;
                                case C1TextDecorationLocation.OverLine: decorations.Add("overline"); break;
                                case C1TextDecorationLocation.Strikethrough: decorations.Add("line-through"); break;
                            }
                        }
                        // An empty collection, as stored for "text-decoration:none", is written as
                        // "none".
                        Append(sb, "text-decoration", decorations.Count == 0 ? "none" : string.Join(" ", decorations.ToArray()));
                        break;
                    case HtmlStyleAttribute.VerticalAlign:
                        Append(sb, "vertical-align", _verticalAlignments[(int)(C1VerticalAlignment)v]);
                        break;
                    case HtmlStyleAttribute.Visibility:
                        Append(sb, "visibility", _visibilities[(int)(C1Visibility)v]);
                        break;
                    case HtmlStyleAttribute.Padding:
                    case HtmlStyleAttribute.Margin:
                        AppendBox(sb, key == HtmlStyleAttribute.Padding ? "padding" : "margin", (Thickness)v);
                        break;
                    case HtmlStyleAttribute.Border:
                        var t = (Thickness)v;
                        // Four equal sides give one shorthand, so 2 px all round is "border:solid
                        // 1.5pt;"; otherwise the style and the four widths are written in CSS
                        // order.
                        if (t.Left == t.Top && t.Left == t.Right && t.Left == t.Bottom)
                        {
                            Append(sb, "border", "solid " + Points(t.Left));
                        }
                        else
                        {
                            Append(sb, "border-style", "solid");
                            Append(sb, "border-width", string.Join(" ", Points(t.Top), Points(t.Right), Points(t.Bottom), Points(t.Left)));
                        }
                        break;
                    case HtmlStyleAttribute.BorderColor:
                        Append(sb, "border-color", ColorTranslator.ToHtml((Color)v));
                        break;
                    case HtmlStyleAttribute.MarkerStyle:
                        Append(sb, "list-style-type", _markerStyles[(int)(TextMarkerStyle)v]);
                        break;
                    case HtmlStyleAttribute.Width:
                    case HtmlStyleAttribute.Height:
                    case HtmlStyleAttribute.TextIndent:
                        // Stored in pixels, written in points by Points.
                        Append(sb, key == HtmlStyleAttribute.Width ? "width" : key == HtmlStyleAttribute.Height ? "height" : "text-indent", Points((double)v));
                        break;
                    case HtmlStyleAttribute.LineHeight:
                        // A factor of the font size, so it is written without a unit.
                        Append(sb, "line-height", ((double)v).ToString(CultureInfo.InvariantCulture));
                        break;
                    case HtmlStyleAttribute.BorderCollapse:
                        Append(sb, "border-collapse", (bool)v ? "collapse" : "separate");
                        break;
                    case HtmlStyleAttribute.BorderSpacing:
                        var spacing = (Size)v;
                        // Horizontal spacing first, then vertical.
                        Append(sb, "border-spacing", Points(spacing.Width) + " " + Points(spacing.Height));
                        break;
                    case HtmlStyleAttribute.ListStyleImage:
                        // The stored text goes out as it was read, without quotes.
                        Append(sb, "list-style-image", "url(" + v + ")");
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts a legacy font size (1 to 7, or +n / -n from 3) to CSS font-size text; null
        /// when there is none or it is no number.
        /// </summary>
        public static string ConvertOldFontSize(string size)
        {
            int n;
            // A leading sign is allowed, so "+2" and "-1" parse; other text that is no integer
            // gives null.
            if (size == null || !int.TryParse(size.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n))
            {
                return null;
            }
            string s = size.Trim();
            // A signed size is relative to 3: "+2" gives 5 and 24px, "-1" gives 2 and 13px; the
            // clamp that follows turns "9" into 7 and 48px and "0" into 1 and 10px.
            if (s.StartsWith("+", StringComparison.Ordinal) || s.StartsWith("-", StringComparison.Ordinal))
            {
                n += 3;
            }
            n = Math.Max(1, Math.Min(7, n));
            return _oldFontSizes[n - 1].ToString(CultureInfo.InvariantCulture) + "px";
        }

        /// <summary>
        /// Reads a CSS length (px or none, pt, pc, in, cm, mm, em, ex) as pixels. On failure it
        /// returns false and a value of 0; a percentage is no length here.
        /// </summary>
        public static bool TryParseLength(string s, out double value)
        {
            value = 0;
            s = s.Trim().ToLowerInvariant();
            int i = 0;
            // Reads the number as digits and dots with a sign only first, so "1.5em" splits into
            // "1.5" and "em".
            while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || (i == 0 && (s[i] == '-' || s[i] == '+'))))
            {
                i++;
            }
            double n;
            // No number, as in "auto", fails here.
            if (!double.TryParse(s.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out n))
            {
                return false;
            }
            // The rest is the unit; "%" or any other unit not listed fails.
            switch (s.Substring(i).Trim())
            {
                case "":
                // A bare number counts as pixels.
                case "px": value = n; break;
                // E.g. 12pt / 0.75 = 16 px.
                case "pt": value = n / PointsPerPixel; break;
                // A pica is 12 points, so 16 px.
                case "pc": value = n * 16; break;
                case "in": value = n * 96; break;
                // 2.54 cm to the inch, so 1cm is about 37.8 px.
                case "cm": value = n * 96 / 2.54; break;
                case "mm": value = n * 96 / 25.4; break;
                // em and ex use a fixed 16 px, not the font size of any parent: "1.5em" is 24 px.
                case "em": value = n * EmPixels; break;
                case "ex": value = n * EmPixels / 2; break;
                default: return false;
            }
            return true;
        }

        // ** Parsing

        void ParseDeclaration(string name, string value)
        {
            // Keywords are matched in lower case, while value keeps the case that colour names,
            // font families and urls may need.
            string lower = value.ToLowerInvariant();
            double length;
            Color color;
            int index;
            switch (name)
            {
                case "background":
                case "background-color":
                    // Each token of the value is tried as a colour and the last one that reads
                    // wins; tokens that are no colour are passed over.
                    foreach (string token in Tokens(value))
                    {
                        if (ColorTranslator.TryParse(token, out color))
                        {
                            this[HtmlStyleAttribute.BackgroundColor] = color;
                        }
                    }
                    break;
                case "color":
                    SetColor(HtmlStyleAttribute.Color, value);
                    break;
                case "cursor":
                    // A cursor name not known to CssToCursor sets nothing.
                    var cursor = CssToCursor(lower);
                    if (cursor != null)
                    {
                        this[HtmlStyleAttribute.Cursor] = cursor;
                    }
                    break;
                case "font-family":
                    // Only the first family is used, without quotes: "\"My Font\", serif" gives My
                    // Font.
                    string family = value.Split(',')[0].Trim().Trim('"', '\'').Trim();
                    if (family.Length > 0)
                    {
                        this[HtmlStyleAttribute.FontFamily] = new FontFamily(family);
                    }
                    break;
                case "font-size":
                    // A keyword such as "medium" gives its pixel size, 16.
                    index = Array.IndexOf(_fontSizeNames, lower);
                    if (index >= 0)
                    {
                        this[HtmlStyleAttribute.FontSize] = (double)_fontSizePixels[index];
                    }
                    else if (lower.EndsWith("%", StringComparison.Ordinal) && TryParseLength(lower.TrimEnd('%'), out length))
                    {
                        this[HtmlStyleAttribute.FontSize] = length * EmPixels / 100;
                    }
                    else if (TryParseLength(lower, out length))
                    {
                        this[HtmlStyleAttribute.FontSize] = length;
                    }
                    break;
                case "font-style":
                    if (lower == "italic" || lower == "oblique" || lower == "normal")
                    {
                        // "oblique" counts as italic.
                        this[HtmlStyleAttribute.FontStyle] = lower == "normal" ? FontStyles.Normal : FontStyles.Italic;
                    }
                    break;
                case "font-weight":
                    int weight;
                    // The relative "bolder" and "lighter" become the absolute Bold and Normal.
                    if (lower == "bold" || lower == "bolder")
                    {
                        this[HtmlStyleAttribute.FontWeight] = FontWeights.Bold;
                    }
                    else if (lower == "normal" || lower == "lighter")
                    {
                        this[HtmlStyleAttribute.FontWeight] = FontWeights.Normal;
                    }
                    else if (int.TryParse(lower, NumberStyles.None, CultureInfo.InvariantCulture, out weight))
                    {
                        this[HtmlStyleAttribute.FontWeight] = _weights[Math.Max(0, Math.Min(8, (weight + 50) / 100 - 1))];
                    }
                    break;
                case "text-align":
                    // "middle" is taken as center.
                    SetName(HtmlStyleAttribute.TextAlignment, _alignments, lower == "middle" ? "center" : lower, typeof(C1TextAlignment));
                    break;
                case "text-decoration":
                    var decorations = new C1TextDecorationCollection();
                    foreach (string token in Tokens(lower))
                    {
                        switch (token)
                        {
                            case "underline": decorations.Add(new C1TextDecoration(C1TextDecorationLocation.Underline)); break;
                            case "overline": decorations.Add(new C1TextDecoration(C1TextDecorationLocation.OverLine)); break;
                            case "line-through": decorations.Add(new C1TextDecoration(C1TextDecorationLocation.Strikethrough)); break;
                        }
                    }
                    // "none" stores an empty collection, so no decoration is set instead of
                    // nothing being stored; text with no known decoration stores nothing.
                    if (decorations.Count > 0 || lower == "none")
                    {
                        this[HtmlStyleAttribute.TextDecoration] = decorations;
                    }
                    break;
                case "vertical-align":
                    // "text-top" and "text-bottom" become "top" and "bottom".
                    SetName(HtmlStyleAttribute.VerticalAlign, _verticalAlignments, lower.Replace("text-", ""), typeof(C1VerticalAlignment));
                    break;
                case "visibility":
                    SetName(HtmlStyleAttribute.Visibility, _visibilities, lower, typeof(C1Visibility));
                    break;
                case "padding":
                case "margin":
                    var values = new List<double>();
                    foreach (string token in Tokens(lower))
                    {
                        // "auto" and percentages have no fixed length: that side is left alone
                        values.Add(TryParseLength(token, out length) ? length : double.NaN);
                    }
                    // More than four values set nothing.
                    if (values.Count > 0 && values.Count <= 4)
                    {
                        // one to four values: top, right, bottom, left, the missing ones repeating
                        double top = values[0];
                        double right = values.Count > 1 ? values[1] : top;
                        double bottom = values.Count > 2 ? values[2] : top;
                        double left = values.Count > 3 ? values[3] : right;
                        // SetBox merges with a box set by an earlier declaration.
                        SetBox(name == "padding" ? HtmlStyleAttribute.Padding : HtmlStyleAttribute.Margin, new Thickness(left, top, right, bottom));
                    }
                    break;
                case "list-style":
                case "list-style-type":
                case "list-style-image":
                    // Tokens keeps url(...) whole, and value keeps its case because the single
                    // letters in MarkerStyleIndex differ by case; for list-style-image only a url
                    // counts.
                    foreach (string token in Tokens(value))
                    {
                        if (token.StartsWith("url(", StringComparison.OrdinalIgnoreCase))
                        {
                            // "url('a.png')" gives a.png.
                            this[HtmlStyleAttribute.ListStyleImage] = token.Substring(4).TrimEnd(')').Trim().Trim('"', '\'');
                        }
                        else if ((index = MarkerStyleIndex(token)) >= 0 && name != "list-style-image")
                        {
                            this[HtmlStyleAttribute.MarkerStyle] = (TextMarkerStyle)index;
                        }
                    }
                    break;
                case "width":
                case "height":
                    if (TryParseLength(lower, out length))
                    {
                        this[name == "width" ? HtmlStyleAttribute.Width : HtmlStyleAttribute.Height] = length;
                    }
                    break;
                case "line-height":
                    // a factor of the font size; a percentage is one too
                    if (double.TryParse(lower.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out length))
                    {
                        this[HtmlStyleAttribute.LineHeight] = lower.EndsWith("%", StringComparison.Ordinal) ? length / 100 : length;
                    }
                    break;
                case "border-collapse":
                    if (lower == "collapse" || lower == "separate")
                    {
                        this[HtmlStyleAttribute.BorderCollapse] = lower == "collapse";
                    }
                    break;
                case "border-spacing":
                    var lengths = new List<double>();
                    foreach (string token in Tokens(lower))
                    {
                        // Negative lengths are dropped.
                        if (TryParseLength(token, out length) && length >= 0)
                        {
                            lengths.Add(length);
                        }
                    }
                    if (lengths.Count > 0)
                    {
                        // One value sets both directions; with more, the first is horizontal and
                        // the last vertical.
                        this[HtmlStyleAttribute.BorderSpacing] = new Size(lengths[0], lengths[lengths.Count - 1]);
                    }
                    break;
                case "text-indent":
                    if (TryParseLength(lower, out length))
                    {
                        this[HtmlStyleAttribute.TextIndent] = length;
                    }
                    break;
                default:
                    // Any other name starting with "border", such as border-top-width, goes to
                    // ParseBorder.
                    if (name.StartsWith("border", StringComparison.Ordinal))
                    {
                        ParseBorder(name, value);
                    }
                    else if (name.StartsWith("margin-", StringComparison.Ordinal) || name.StartsWith("padding-", StringComparison.Ordinal))
                    {
                        // margin-top, padding-left, ...
                        int dash = name.IndexOf('-');
                        // The part after the dash must be a side name; dash is 6 for "margin-" and
                        // 7 for "padding-", which picks the box below.
                        index = Array.IndexOf(_sides, name.Substring(dash + 1));
                        if (index >= 0 && TryParseLength(lower, out length))
                        {
                            // Side sets only that side, and SetBox keeps the others from earlier
                            // declarations.
                            SetBox(dash == 6 ? HtmlStyleAttribute.Margin : HtmlStyleAttribute.Padding, Side(index, length));
                        }
                    }
                    break;
            }
        }

        // border, border-width, border-color, border-style and their -top/-right/-bottom/-left forms
        void ParseBorder(string name, string value)
        {
            // "border-top-width" splits into border, top and width, so side 0 and part "width";
            // "border-width" has side -1, and "border" alone has part "border".
            string[] parts = name.Split('-');
            int side = parts.Length > 1 ? Array.IndexOf(_sides, parts[1]) : -1;
            string part = parts[parts.Length - 1];
            // Names of more than three parts, or with a second part that is neither a side nor
            // width, color or style, such as "border-radius", set nothing.
            if (parts.Length > 3 || (parts.Length > 1 && side < 0 && part != "width" && part != "color" && part != "style"))
            {
                return;
            }
            var widths = new List<double>();
            double length;
            Color color;
            foreach (string token in Tokens(value.ToLowerInvariant()))
            {
                // Except in a -color form each token that reads as a width counts; except in a
                // -width form it may be a colour; "none" and "hidden" count as width 0.
                if (part != "color" && TryParseBorderWidth(token, out length))
                {
                    widths.Add(length);
                }
                else if (part != "width" && ColorTranslator.TryParse(token, out color))
                {
                    // There is one colour for the whole border, so a one-side form such as
                    // border-left also sets it.
                    this[HtmlStyleAttribute.BorderColor] = color;
                }
                else if (token == "none" || token == "hidden")
                {
                    widths.Add(0);
                }
            }
            // With no width, as in "border-color:red" or "border-style:solid", at most a colour
            // has been set.
            if (widths.Count == 0)
            {
                return;
            }
            if (side >= 0)
            {
                // A one-side form uses only its first width.
                SetBox(HtmlStyleAttribute.Border, Side(side, widths[0]));
            }
            else if (part == "width" && widths.Count <= 4)
            {
                double top = widths[0];
                double right = widths.Count > 1 ? widths[1] : top;
                double bottom = widths.Count > 2 ? widths[2] : top;
                double left = widths.Count > 3 ? widths[3] : right;
                SetBox(HtmlStyleAttribute.Border, new Thickness(left, top, right, bottom));
            }
            else
            {
                // Otherwise, as in "border:2px solid", the first width goes on all four sides.
                SetBox(HtmlStyleAttribute.Border, new Thickness(widths[0]));
            }
        }

        static bool TryParseBorderWidth(string token, out double width)
        {
            switch (token)
            {
                // The keywords thin, medium and thick are 1, 3 and 5 px.
                case "thin": width = 1; return true;
                case "medium": width = 3; return true;
                case "thick": width = 5; return true;
            }
            return TryParseLength(token, out width);
        }

        void SetColor(HtmlStyleAttribute key, string value)
        {
            Color color;
            if (ColorTranslator.TryParse(value, out color))
            {
                this[key] = color;
            }
        }

        void SetName(HtmlStyleAttribute key, string[] names, string value, Type enumType)
        {
            // A name not in the list sets nothing; the index found is the enum value.
            int index = Array.IndexOf(names, value);
            if (index >= 0)
            {
                this[key] = Enum.ToObject(enumType, index);
            }
        }

        void SetBox(HtmlStyleAttribute key, Thickness box)
        {
            object old;
            // E.g. "padding:2px 4px; padding-top:1px" ends with top 1, right 4, bottom 2 and left
            // 4.
            this[key] = TryGetValue(key, out old) ? MergeBox((Thickness)old, box) : box;
        }

        static int MarkerStyleIndex(string token)
        {
            // the legacy type attribute of ol: 1, a, A, i, I
            switch (token)
            {
                // The single letters of the legacy type attribute are matched before lower-casing,
                // so "a" and "A" differ; "lower-alpha" and "upper-alpha" become their latin names,
                // and an unknown token gives -1.
                case "1": return (int)TextMarkerStyle.Decimal;
                case "a": return (int)TextMarkerStyle.LowerLatin;
                case "A": return (int)TextMarkerStyle.UpperLatin;
                case "i": return (int)TextMarkerStyle.LowerRoman;
                case "I": return (int)TextMarkerStyle.UpperRoman;
            }
            token = token.ToLowerInvariant();
            if (token == "lower-alpha" || token == "upper-alpha")
            {
                token = token.Replace("alpha", "latin");
            }
            return Array.IndexOf(_markerStyles, token);
        }

        static Thickness Side(int side, double length)
        {
            // Thickness takes left, top, right, bottom while side counts top, right, bottom, left:
            // Side(3, 4) gives left 4 and NaN elsewhere.
            return new Thickness(side == 3 ? length : double.NaN, side == 0 ? length : double.NaN,
                side == 1 ? length : double.NaN, side == 2 ? length : double.NaN);
        }

        // the sides of the second box that are given, over the first
        static Thickness MergeBox(Thickness box, Thickness over)
        {
            // Apply also uses this to lay a parsed box over the element's current one.
            return new Thickness(double.IsNaN(over.Left) ? box.Left : over.Left, double.IsNaN(over.Top) ? box.Top : over.Top,
                double.IsNaN(over.Right) ? box.Right : over.Right, double.IsNaN(over.Bottom) ? box.Bottom : over.Bottom);
        }

        // space-separated values, keeping rgb(...) and url(...) whole
        static List<string> Tokens(string value)
        {
            // Commas and whitespace outside parentheses split: "rgb(1, 2, 3) url(a b)" gives two
            // tokens, and so does "1px,2px".
            var tokens = new List<string>();
            int depth = 0;
            var sb = new StringBuilder();
            // The appended space flushes the last token.
            foreach (char c in value + " ")
            {
                if ((c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == ',') && depth == 0)
                {
                    if (sb.Length > 0)
                    {
                        tokens.Add(sb.ToString());
                        sb.Length = 0;
                    }
                    continue;
                }
                depth += c == '(' ? 1 : c == ')' ? -1 : 0;
                sb.Append(c);
            }
            return tokens;
        }

        static Cursor CssToCursor(string css)
        {
            // Names not listed give null, and the caller then stores nothing.
            switch (css)
            {
                case "pointer":
                case "hand": return Cursors.Hand;
                case "default":
                case "auto": return Cursors.Arrow;
                case "text": return Cursors.IBeam;
                case "wait":
                case "progress": return Cursors.Wait;
                case "none": return Cursors.None;
            }
            return null;
        }

        static string CursorToCss(Cursor cursor)
        {
            // Arrow, and any cursor not listed, is written as "default", so "auto" reads back as
            // default and "progress" as wait.
            if (cursor == Cursors.Hand) return "pointer";
            if (cursor == Cursors.IBeam) return "text";
            if (cursor == Cursors.Wait) return "wait";
            if (cursor == Cursors.None) return "none";
            return "default";
        }

        // ** Writing

        static void Append(StringBuilder sb, string name, string value)
        {
            sb.Append(name).Append(':').Append(value).Append(';');
        }

        static void AppendBox(StringBuilder sb, string name, Thickness box)
        {
            // each side that is not 0, in CSS order; a box of nothing but 0 as one 0
            double[] values = { box.Top, box.Right, box.Bottom, box.Left };
            // The length before writing tells whether any side was written.
            int length = sb.Length;
            for (int i = 0; i < 4; i++)
            {
                // Sides of 0 or NaN are left out: left 0, top 8, right 0, bottom 8 is written as
                // "margin-top:6pt;margin-bottom:6pt;".
                if (values[i] != 0 && !double.IsNaN(values[i]))
                {
                    Append(sb, name + "-" + _sides[i], Points(values[i]));
                }
            }
            if (sb.Length == length)
            {
                Append(sb, name, "0");
            }
        }

        static string Points(double pixels)
        {
            // Pixels to points, rounded to two places: 16 px is 12pt and 13 px is 9.75pt.
            return Math.Round(pixels * PointsPerPixel, 2).ToString(CultureInfo.InvariantCulture) + "pt";
        }
    }
}
