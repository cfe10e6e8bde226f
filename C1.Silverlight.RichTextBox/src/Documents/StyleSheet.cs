using System;
using System.Collections.Generic;
using System.Text;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The rules of a page's style elements, found by simple selectors: a tag name, ".class" or
    /// "#id". Selectors of other forms are kept but never asked for.
    /// </summary>
    internal class StyleSheet
    {
        // What a browser shows for these tags when no sheet says otherwise; a page's tag rules are
        // merged over them.
        const string DefaultSheet =
            "b, strong, th { font-weight:bold } i, em, cite, dfn, var, address { font-style:italic } " +
            "u, ins { text-decoration:underline } s, strike, del { text-decoration:line-through } " +
            "a { color:Blue; text-decoration:underline } sub { vertical-align:sub } sup { vertical-align:super } " +
            "code, kbd, pre, samp, tt { font-family:Courier New } center, th { text-align:center } " +
            "h1, h2, h3, h4, h5, h6 { font-weight:bold; margin-bottom:7.5pt } h1 { font-size:24pt } " +
            "h2 { font-size:18pt } h3 { font-size:14pt } h4 { font-size:12pt } h5 { font-size:10pt } h6 { font-size:8pt } " +
            "blockquote { margin-left:30pt; margin-right:30pt }";

        static StyleSheet _default;

        Dictionary<string, HtmlStyle> _rules = new Dictionary<string, HtmlStyle>();

        /// <summary>
        /// Adds the rules of a style sheet's text; a later rule for the same selector overrides the
        /// values it repeats.
        /// </summary>
        public void ParseSheet(string css)
        {
            if (string.IsNullOrEmpty(css))
            {
                return;
            }
            // comments, and the comment marks that hide a sheet from old browsers
            var sb = new StringBuilder(css.Length);
            for (int i = 0; i < css.Length; i++)
            {
                if (string.CompareOrdinal(css, i, "/*", 0, 2) == 0)
                {
                    int end = css.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? css.Length : end + 1;
                }
                else if (string.CompareOrdinal(css, i, "<!--", 0, 4) == 0)
                {
                    i += 3;
                }
                else if (string.CompareOrdinal(css, i, "-->", 0, 3) == 0)
                {
                    i += 2;
                }
                else
                {
                    sb.Append(css[i]);
                }
            }
            css = sb.ToString();

            int pos = 0;
            while (pos < css.Length)
            {
                int open = css.IndexOf('{', pos);
                int semicolon = css.IndexOf(';', pos);
                string selectors = (open < 0 ? css.Substring(pos) : css.Substring(pos, open - pos)).Trim();
                if (selectors.StartsWith("@", StringComparison.Ordinal) && semicolon >= 0 && (open < 0 || semicolon < open))
                {
                    // @import and the like
                    pos = semicolon + 1;
                    continue;
                }
                if (open < 0)
                {
                    break;
                }
                // the block ends at its matching brace, so that @media blocks are skipped whole
                int depth = 0;
                int close = open;
                for (; close < css.Length; close++)
                {
                    if (css[close] == '{')
                    {
                        depth++;
                    }
                    else if (css[close] == '}' && --depth == 0)
                    {
                        break;
                    }
                }
                string body = css.Substring(open + 1, Math.Min(close, css.Length) - open - 1);
                pos = close + 1;
                if (selectors.StartsWith("@", StringComparison.Ordinal))
                {
                    continue;
                }
                var style = new HtmlStyle(body);
                foreach (string selector in selectors.Split(','))
                {
                    string key = selector.Trim();
                    if (key.Length == 0)
                    {
                        continue;
                    }
                    if (key[0] != '.' && key[0] != '#')
                    {
                        // tag names are matched without case, classes and ids with it
                        key = key.ToLowerInvariant();
                    }
                    HtmlStyle rule;
                    if (!_rules.TryGetValue(key, out rule))
                    {
                        _rules[key] = rule = new HtmlStyle();
                    }
                    rule.MergeWith(style);
                }
            }
        }

        /// <summary>
        /// Gets a copy of the style for a tag name, ".class" or "#id"; it is empty when no rule
        /// matches. A tag's style starts from what browsers show for the tag.
        /// </summary>
        public HtmlStyle GetStyle(string selector)
        {
            var style = new HtmlStyle();
            if (selector[0] != '.' && selector[0] != '#')
            {
                if (_default == null)
                {
                    var sheet = new StyleSheet();
                    sheet.ParseSheet(DefaultSheet);
                    _default = sheet;
                }
                if (this != _default)
                {
                    style.MergeWith(_default.GetStyle(selector));
                }
            }
            HtmlStyle rule;
            if (_rules.TryGetValue(selector, out rule))
            {
                style.MergeWith(rule);
            }
            return style;
        }
    }
}
