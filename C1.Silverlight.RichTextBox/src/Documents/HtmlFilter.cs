#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

#endregion

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Recognizes and converts HTML tags to and from <see cref="C1Document"/>.
    /// </summary>
    public class HtmlFilter
    {
        // built-in HTML style rules count in string stylesheet dictionary
        private const int CSS_BUILTINCOUNT = 4;

        // built-in style rules
        private const string CSS_P = "margin-bottom:7.5pt;";
        private const string CSS_BOLD = "font-weight:bold;";
        private const string CSS_ITALIC = "font-style:italic;";
        private const string CSS_HYPERLINK = "color:Blue;text-decoration:underline;";

        /// <summary>
        /// Converts the specified <return>html</return> string to a <see cref="C1Document"/> object.
        /// </summary>
        /// <param name="html">
        /// An HTML fragment string to convert.
        /// </param>
        /// <returns>
        /// A document that represents the specified <paramref name="html"/> string.
        /// </returns>
        public C1Document ConvertToDocument(string html)
        {
            return ParseDocument(html, null);
        }

        /// <summary>
        /// Converts an <paramref name="html"/> string to a document that represents that string.
        /// </summary>
        /// <param name="html">
        /// An HTML fragment string to convert.
        /// </param>
        /// <param name="baseUri">
        /// A base URI associated with the <paramref name="html"/> string being converted.
        /// The base URI is used to resolve relative hyperlinks.
        /// </param>
        /// <returns>
        /// A document that represents the specified <paramref name="html"/> string.
        /// </returns>
        public C1Document ConvertToDocument(string html, Uri baseUri)
        {
            return ParseDocument(html, baseUri);
        }

        /// <summary>
        /// Converts the specified <paramref name="doc"/> to an HTML fragment string.
        /// </summary>
        /// <param name="doc">
        /// The document to convert.
        /// </param>
        /// <returns>
        /// An HTML fragment string that represents the specified document.
        /// </returns>
        public string ConvertFromDocument(C1Document doc)
        {
            return GetHtml(doc, true);
        }

        /// <summary>
        /// Converts the specified <paramref name="doc"/> to an HTML fragment string.
        /// </summary>
        /// <param name="doc">
        /// The document to convert.
        /// </param>
        /// <param name="encoding">
        /// A value that specifies how document styles will be encoded in an HTML string.
        /// </param>
        /// <returns>
        /// An HTML fragment string that represents the specified document.
        /// </returns>
        public string ConvertFromDocument(C1Document doc, HtmlEncoding encoding)
        {
            return GetHtml(doc, encoding == HtmlEncoding.StyleSheet);
        }

        // ** Parser methods

        C1Document ParseDocument(string html, Uri baseUri)
        {
            // parse XML
            var parser = new HtmlParser();
            var list = parser.Parse(html);

            // convert to C1Document
            var doc = new C1Document();
            // A leading body fragment carries page-level styles; it is applied to the document and
            // removed so it does not become a child element.
            if (list.Count > 0 && list[0].Node.Name == "body")
            {
                // move body style to document
                list[0].Style.Apply(doc);
                list.RemoveAt(0);
            }
            C1TextElement parent = doc;
            // Each call consumes one fragment and returns the element that should receive the next
            // one.
            while (list.Count > 0)
            {
                parent = ParseHtmlFragment(list, baseUri, parent);
            }
            return doc;
        }

        internal static readonly StyleProperty HtmlNodeProperty = new StyleProperty(null, false, false);

        C1TextElement ParseHtmlFragment(HtmlFragmentList list, Uri baseUri, C1TextElement parent)
        {
            var hf = list[0];
            list.RemoveAt(0);
            switch (hf.NodeType)
            {
                case XmlNodeType.Element:
                    parent = ParseElement(hf, baseUri, parent);
                    break;
                case XmlNodeType.EndElement:
                    parent = ParseEndElement(hf, baseUri, parent);
                    break;
                case XmlNodeType.Whitespace:
                    parent = ParseWhitespace(hf, baseUri, parent);
                    break;
                case XmlNodeType.Text:
                    parent = ParseText(hf, baseUri, parent);
                    break;
                case XmlNodeType.Attribute:
                    // Attribute nodes are ignored.
                    break;
                case XmlNodeType.SignificantWhitespace:
                    // SignificantWhitespace nodes are ignored.
                    break;
            }
            return parent;
        }

        C1TextElement ParseElement(HtmlFragment hf, Uri baseUri, C1TextElement parent)
        {
            var te = ParseTag(hf, baseUri, parent);
            if (te == null)
            {
                // element recognized as tag-ignored (html, head, body, etc.)
                return parent;
            }

            // apply style to element
            hf.Style.Apply(te);

            // apply some html specific params to element
            SetElementId(te, hf.Node);
            SetElementToolTip(te, hf.Node);
            // The source node is kept on the element so the writer can restore the original tag
            // name, such as thead or tfoot.
            te.SetValue<HtmlNode>(HtmlNodeProperty, hf.Node);

            // remove the bottom margin of lists inside lists
            var list = te as C1List;
            if (list != null)
            {
                // Only lists nested somewhere inside another list lose their bottom margin;
                // top-level lists keep theirs.
                for (C1TextElement v = parent; v != null; v = v.Parent)
                {
                    if (v is C1List)
                    {
                        var margin = list.Margin;
                        list.Margin = new Thickness(margin.Left, margin.Top, margin.Right, 0.0);
                        break;
                    }
                }
            }

            parent = AddChild(parent, te);

            return parent;
        }

        C1TextElement ParseEndElement(HtmlFragment hf, Uri baseUri, C1TextElement parent)
        {
            return CloseTag(hf, baseUri, parent);
        }

        C1TextElement ParseWhitespace(HtmlFragment hf, Uri baseUri, C1TextElement parent)
        {
            if (hf.Node.Value.Length > 0)
            {
                // Check if there's any text before this whitespace.
                // Edge:  <p><span>text</span><b> </b></p>
                // Part of edge:  <p><span>text</span> <b>more text</b></p>
                foreach (C1TextPointer tp in parent.ContentEnd.Enumerate(LogicalDirection.Backward))
                {
                    var tag = tp.Symbol as Tag;
                    if (tag == null)
                    {
                        // found a text run tag
                        ParseText(hf, baseUri, parent);
                        break;
                    }
                    if (tag.Element is C1Block || tag.Element is C1Document)
                    {
                        break;
                    }
                }
            }
            return parent;
        }

        C1TextElement ParseText(HtmlFragment hf, Uri baseUri, C1TextElement parent)
        {
            var r = ParseTag(hf, baseUri, parent) as C1Run;
            if (r == null)
            {
                return parent;
            }

            // HTML inheritance hack - keep backcolor from the nearest span
            for (var span = parent as C1Span; span != null; span = span.Parent as C1Span)
            {
                if (span.Background != null)
                {
                    r.Background = span.Background;
                    break;
                }
            }

            parent = AddChild(parent, r);
            return parent;
        }

        C1TextElement AddChild(C1TextElement parent, C1TextElement child)
        {
            // special handling for thead/tfoot
            if (parent is C1Table && child is C1TableRowGroup && parent.Children.Count > 0)
            {
                Func<C1TextElement, string> tagName = el =>
                    {
                        var nd = el.GetValue<HtmlNode>(HtmlNodeProperty);
                        if (nd == null)
                        {
                            return "";
                        }
                        return nd.Name;
                    };

                // A thead that arrives after other row groups is moved to the front so it renders
                // above the body rows.
                if (tagName(child) == "thead" && tagName(parent.Children.First()) != "thead")
                {
                    parent.Children.Insert(0, child);
                    return child;
                }
                // When a tfoot is already last, later row groups are placed before it so the
                // footer stays at the end.
                if (tagName(parent.Children.Last()) == "tfoot")
                {
                    parent.Children.Insert(parent.Children.Count - 1, child);
                    return child;
                }
            }

            // find legal parent
            while (child is C1Block && parent is C1Paragraph)
            {
                parent = parent.Parent;
            }
            while (child is C1ListItem && parent is C1ListItem)
            {
                parent = parent.Parent;
            }
            // Loose inline content at document level is wrapped in a new paragraph, because the
            // document only holds blocks.
            if (child is C1Inline && parent is C1Document)
            {
                var paragraph = new C1Paragraph();
                parent.Children.Add(paragraph);
                parent = paragraph;
            }

            // add child to parent
            parent.Children.Add(child);

            // descend into the child unless it is a leaf inline
            if (!(child is C1Inline) || child is C1Span)
            {
                parent = child;
            }
            return parent;
        }

        /// <summary>
        /// Recognizes an html tag and creates an appropriate <see cref="C1TextElement"/> object for it.
        /// </summary>
        /// <param name="hf">
        /// A structure that describes an html tag and <see cref="HtmlStyle"/> of the tag.
        /// </param>
        /// <param name="baseUri">
        /// A base URI that can be used to resolve relative paths from various tags.
        /// </param>
        /// <param name="parent">
        /// Current parent element being constructed from html parsing.
        /// </param>
        /// <returns>
        /// A text element that represents the html tag.
        /// </returns>
        protected virtual C1TextElement ParseTag(HtmlFragment hf, Uri baseUri, C1TextElement parent)
        {
            switch (hf.NodeType)
            {
                case XmlNodeType.Text:
                case XmlNodeType.Whitespace:
                    return new C1Run { Text = DecodeText(hf.Node.Value) };
            }

            // Ignore custom namespace tags, e.g. <w:WordDocument>
            if (hf.Node.Namespace == "urn:schemas-microsoft-com:office:office")
            {
                return null;
            }

            switch (hf.Node.Name)
            {
                case "html":
                case "head":
                case "body":
                    return null;
                case "ul":
                    return new C1List();
                case "ol":
                    return new C1List { MarkerStyle = TextMarkerStyle.Decimal };
                case "li":
                    return new C1ListItem();
                case "br":
                case "hr":
                    return new C1Run { Text = "\n" };
                case "a":
                    var hyperlink = new C1Hyperlink();
                    if (hf.Node.Attributes.ContainsKey("href"))
                    {
                        hyperlink.NavigateUri = ResolveUri(HttpUtility.HtmlDecode(hf.Node.Attributes["href"]), baseUri);
                    }
                    var target = hf.Node.Attributes["target"];
                    hyperlink.TargetName = target == null ? null : HttpUtility.HtmlDecode(target);
                    return hyperlink;
                case "img":

                    var image = new Image();
                    var src = hf.Node.Attributes["src"];
                    if (!string.IsNullOrEmpty(src))
                    {
                        image.ImageFailed += (s, e) =>
                        {
                        };
                        image.Source = new BitmapImage(ResolveUri(HttpUtility.HtmlDecode(src), baseUri));
                    }
                    if (hf.Style.ContainsKey(HtmlStyleAttribute.Width))
                    {
                        image.Width = (double) hf.Style[HtmlStyleAttribute.Width];
                    }
                    if (hf.Style.ContainsKey(HtmlStyleAttribute.Height))
                    {
                        image.Height = (double) hf.Style[HtmlStyleAttribute.Height];
                    }
                    // Fill stretch is set only when both dimensions are given; with one or none
                    // the image keeps its natural aspect.
                    if (!double.IsNaN(image.Width) && !double.IsNaN(image.Height))
                    {
                        image.Stretch = Stretch.Fill;
                    }
                    return new C1InlineUIContainer { Child = image };
                case "p":
                    return new C1Paragraph();
                case "table":
                    return new C1Table();
                case "tbody":
                case "tfoot":
                case "thead":
                    return new C1TableRowGroup();
                case "tr":
                    return new C1TableRow();
                case "td":
                case "th":
                    var cell = new C1TableCell();
                    int span;
                    // A missing attribute becomes an empty string so TryParse fails and the
                    // default span is kept.
                    if (int.TryParse(hf.Node.Attributes["colspan"] ?? "", out span))
                    {
                        cell.ColumnSpan = span;
                    }
                    if (int.TryParse(hf.Node.Attributes["rowspan"] ?? "", out span))
                    {
                        cell.RowSpan = span;
                    }
                    return cell;
                case "col":
                    var table = parent as C1Table;
                    if (table != null)
                    {
                        var w = C1TableLength.Auto;
                        string style;
                        Match m;
                        // A width in the style attribute takes precedence over the width
                        // attribute.
                        if (hf.Node.Attributes.TryGetValue("style", out style) && (m = cssWidthRegex.Match(style)).Success)
                        {
                            w = CssToTableLength(m.Groups[1].Value);
                        }
                        else if (hf.Node.Attributes.ContainsKey("width"))
                        {
                            w = HtmlToTableLength(hf.Node.Attributes["width"] ?? "");
                        }
                        Brush bg = null;
                        object val;
                        if (hf.Style.TryGetValue(HtmlStyleAttribute.BackgroundColor, out val))
                        {
                            bg = new SolidColorBrush((Color)val);
                        }
                        table.Columns.Add(new C1TableColumn() { Width = w, Background = bg });
                    }
                    // Columns are attached to the table directly, so no element is returned and
                    // the current parent does not change.
                    return null;
                case "colgroup":
                    return null;
                default:
                    if (hf.Node.IsDiv)
                    {
                        return new C1Section();
                    }
                    // create an "anonymous" inline
                    return new C1Span();
            }
        }

        /// <summary>
        /// Recognizes an html tag update and perform any actions after it is closed.
        /// </summary>
        /// <param name="hf">
        /// A structure that describes an html tag and <see cref="HtmlStyle"/> of the tag.
        /// </param>
        /// <param name="baseUri">
        /// A base URI that can be used to resolve relative paths from various tags.
        /// </param>
        /// <param name="parent">
        /// Current parent element being constructed from html parsing.
        /// </param>
        /// <returns>
        /// A text element that should be set as parent after this tag.
        /// </returns>
        protected virtual C1TextElement CloseTag(HtmlFragment hf, Uri baseUri, C1TextElement parent)
        {
            // custom namespace tags opened nothing (see ParseTag)
            if (hf.Node.Namespace == "urn:schemas-microsoft-com:office:office")
            {
                return parent;
            }
            switch (hf.Node.Name)
            {
                case "br":
                case "hr":
                case "img":
                case "col":
                case "colgroup":
                    // void elements
                    return parent;
            }

            switch (hf.Node.Name)
            {
                case "body":
                case "html":
                    return parent;
                case "ul":
                case "ol":
                    // find parent list
                    C1TextElement p = parent;
                    // An end list tag closes everything up to and including the nearest enclosing
                    // list, so unclosed li or inline tags inside it are discarded too.
                    while (p != null)
                    {
                        if (p is C1List)
                        {
                            return p.Parent;
                        }
                        p = p.Parent;
                    }
                    break;
            }

            // Any other end tag simply moves one level up; the document root stays the parent when
            // there is nothing above it.
            if (parent.Parent != null)
            {
                parent = parent.Parent;
            }
            return parent;
        }

        /// <summary>
        /// Resolves a URI using a specified <paramref name="baseUri"/>.
        /// </summary>
        /// <param name="sourceUri">
        /// A URI to resolve.
        /// </param>
        /// <param name="baseUri">
        /// A base URI.
        /// </param>
        /// <returns>
        /// A result of URI expression (resolved relative to the <paramref name="baseUri"/>).
        /// </returns>
        protected virtual Uri ResolveUri(string sourceUri, Uri baseUri)
        {
            try
            {
                // A leading "~" (application-root path) is stripped before parsing so the
                // remainder can be resolved against the base URI.
                sourceUri = sourceUri.TrimStart('~');
                Uri uri = new Uri(sourceUri, UriKind.RelativeOrAbsolute);
                if (!uri.IsAbsoluteUri && baseUri != null)
                {
                    uri = new Uri(baseUri, uri);
                }
                return uri;
            }
            catch (UriFormatException)
            {
                // An unparseable URI falls back to the base URI, or to a relative root when no
                // base is given.
                return baseUri ?? new Uri("/", UriKind.Relative);
            }
        }

        // ** Construction methods

        String GetHtml(C1Document doc, bool useStyleSheet)
        {
            var sb = new StringBuilder();
            sb.Append("<html>");
            if (useStyleSheet)
            {
                // create default style rules
                var styleSheet = new Dictionary<string, string>();
                // Built-in rules are registered first with null names so FillStyleSheet does not
                // assign them classes; BuildTag then emits them as plain tags such as b, i or a
                // bare p instead.
                styleSheet[CSS_P] = null;
                styleSheet[CSS_BOLD] = null;
                styleSheet[CSS_ITALIC] = null;
                styleSheet[CSS_HYPERLINK] = null;
                FillStyleSheet(doc, styleSheet);
                // write stylers
                if (styleSheet.Count > CSS_BUILTINCOUNT)
                {
                    sb.Append("\r\n<head>\r\n\t<style type=\"text/css\">");
                    foreach (var key in styleSheet.Keys)
                    {
                        var val = styleSheet[key];
                        if (!string.IsNullOrEmpty(val))
                        {
                            sb.AppendFormat(_ic, "\r\n\t\t.{0} {{ {1} }}", val, key);
                        }
                    }
                    sb.Append("\r\n\t</style>\r\n</head>");
                }
                // construct tags
                AppendHtml(sb, doc, styleSheet);
            }
            else
            {
                // construct tags with inline styles
                AppendHtml(sb, doc, null);
            }
            sb.AppendLine("\r\n</html>");
            return sb.ToString();
        }

        void FillStyleSheet(C1TextElement e, Dictionary<string, string> styleSheet)
        {
            var style = new HtmlStyle(e);
            if (style.Count > 0)
            {
                string text = style.ToString();
                if (text.Length > 0 && !styleSheet.ContainsKey(text))
                {
                    // Class names are numbered from zero after the four built-in rules, so the
                    // first extra style becomes "c0", the second "c1"; the built-ins keep a null
                    // value and never get a class.
                    string className = string.Format(_ic, "c{0}", styleSheet.Count - CSS_BUILTINCOUNT);
                    styleSheet[text] = className;
                }
            }
            foreach (var c in e.Children)
            {
                FillStyleSheet(c, styleSheet);
            }
        }

        void AppendHtml(StringBuilder sb, C1TextElement e, Dictionary<string, string> styleSheet)
        {
            var style = new HtmlStyle(e);
            var styleDef = style.ToString();

            // add html attributes
            // NOTE: HTML is case sensitive and ids are commonly specified in a case sensitive manner.
            var attributes = string.IsNullOrEmpty(e.Id) ? string.Empty : string.Format(" id=\"{0}\"", HttpUtility.HtmlEncode(e.Id ?? ""));
            object toolTip;
            if (e.Style.TryGetValue(C1TextElement.ToolTipProperty, out toolTip) && toolTip is string)
            {
                attributes += " title=\"" + HttpUtility.HtmlEncode((string)toolTip) + "\"";
            }

            var tag = BuildTag(e, attributes, styleDef, styleSheet);
            sb.Append(tag);
            if (e is C1Table)
            {
                AppendTableCols(sb, (C1Table) e);
            }
            foreach (C1TextElement c in e)
            {
                AppendHtml(sb, c, styleSheet);
            }
            CloseTag(sb, tag);
        }

        void AppendTableCols(StringBuilder sb, C1Table table)
        {
            foreach (C1TableColumn col in table.Columns)
            {
                var hasW = col.Width != C1TableLength.Auto;
                var hasBg = col.Background is SolidColorBrush;
                sb.AppendFormat(@"<col {0}/>",
                                (hasW || hasBg) 
                                ? string.Format(@"style=""{0}{1}""", hasW ? "width:" + TableLengthToCss(col.Width) + ";" : "",
                                    hasBg ? " background-color:" + ColorTranslator.ToHtml(((SolidColorBrush)col.Background).Color) + ";" : "") 
                                : "");
            }
        }

        void SetElementId(C1TextElement element, HtmlNode node)
        {
            string id;
            if (node.Attributes.TryGetValue("id", out id))
            {
                element.Id = id == null ? null : HttpUtility.HtmlDecode(id);
            }
        }

        void SetElementToolTip(C1TextElement element, HtmlNode node)
        {
            string toolTip;
            if (node.Attributes.TryGetValue("title", out toolTip))
            {
                element.ToolTip = HttpUtility.HtmlDecode(toolTip);
            }
        }

        string GetListTag(C1List list)
        {
            switch (list.MarkerStyle)
            {
                case TextMarkerStyle.LowerRoman:
                case TextMarkerStyle.UpperRoman:
                case TextMarkerStyle.LowerLatin:
                case TextMarkerStyle.UpperLatin:
                case TextMarkerStyle.Decimal:
                    return "ol";
            }
            return "ul";
        }

        void CloseTag(StringBuilder sb, string tag)
        {
            tag = tag.Trim();
            // Plain run text has no leading "<", so it needs no closing tag at all.
            if (!tag.StartsWith("<")) return;
            var list = new HtmlParser().Parse(tag);
            // A self-contained tag such as "<img .../>" or a run already wrapped as "<b>text"
            // parses to matching counts or no element, so nothing is appended; only an unclosed
            // opening tag gets a closing tag here.
            if (list.Count(f => f.NodeType == XmlNodeType.Element) == list.Count(f => f.NodeType == XmlNodeType.EndElement))
            {
                return;
            }
            // The tag name is read from the first character up to the first non-alphanumeric
            // character, e.g. "<table class=\"c0\">" gives "table"; a line break is written before
            // closing body and list tags so nested markup ends on its own line.
            for (int n = 1; n < tag.Length; n++)
            {
                if (!Char.IsLetterOrDigit(tag, n))
                {
                    string tagName = tag.Substring(1, n - 1);
                    switch (tagName)
                    {
                        case "body":
                        case "ol":
                        case "ul":
                            sb.AppendLine();
                            break;
                    }
                    sb.AppendFormat("</{0}>", tagName);
                    break;
                }
            }
        }

        /// <summary>
        /// Calculates an opening tag value.
        /// </summary>
        /// <param name="e">
        /// A text element the tag to be built for.
        /// </param>
        /// <param name="attributes">
        /// A string that represents attribute-value pairs for the tag being built.
        /// </param>
        /// <param name="styleDef">
        /// A string that represents seralized text element's style.
        /// </param>
        /// <param name="styleSheet">
        /// A dictionary that contains predefined style rules.
        /// Specify <return>null</return> to disable style rules optimization.
        /// </param>
        /// <returns>
        /// A string value of the tag being built.
        /// </returns>
        protected virtual string BuildTag(C1TextElement e, string attributes, string styleDef, Dictionary<string, string> styleSheet)
        {
            string style = GetStyleClass(styleDef, styleSheet);

            // construction
            var doc = e as C1Document;
            if (doc != null)
            {
                return string.Format(_ic, "\r\n<body{0}{1}>", style, attributes);
            }
            var list = e as C1List;
            if (list != null)
            {
                var tag = "ul";
                switch (list.MarkerStyle)
                {
                    case TextMarkerStyle.LowerRoman:
                    case TextMarkerStyle.UpperRoman:
                    case TextMarkerStyle.LowerLatin:
                    case TextMarkerStyle.UpperLatin:
                    case TextMarkerStyle.Decimal:
                        tag = "ol";
                        break;
                }
                return string.Format(_ic, "\r\n<{0}{1}{2}>", tag, attributes, style);
            }
            var li = e as C1ListItem;
            if (li != null)
            {
                return string.Format(_ic, "\r\n<li{0}{1}>", attributes, style);
            }
            var table = e as C1Table;
            if (table != null)
            {
                return string.Format(_ic, "\r\n<table{0}{1}>", attributes, style);
            }
            var tableRowGroup = e as C1TableRowGroup;
            if (tableRowGroup != null)
            {
                var src = tableRowGroup.GetValue<HtmlNode>(HtmlNodeProperty);
                // Row groups parsed from thead or tfoot keep that tag name; groups created in the
                // editor fall back to tbody.
                var tagName = (src != null && !string.IsNullOrEmpty(src.Name)) ? src.Name : "tbody";
                return string.Format(_ic, "\r\n<{0}{1}{2}>", tagName, attributes, style);
            }
            var row = e as C1TableRow;
            if (row != null)
            {
                return string.Format(_ic, "\r\n<tr{0}{1}>", attributes, style);
            }
            var cell = e as C1TableCell;
            if (cell != null)
            {
                var rowSpan = (cell.RowSpan > 1) ? string.Format(_ic, @" rowspan=""{0}""", cell.RowSpan) : string.Empty;
                var columnSpan = (cell.ColumnSpan > 1) ? string.Format(_ic, @" colspan=""{0}""", cell.ColumnSpan) : string.Empty;
                // Header cells are written back as td, since the th origin is not tracked.
                return string.Format(_ic, "\r\n<td{0}{1}{2}{3}>", attributes, style, columnSpan, rowSpan);
            }
            var p = e as C1Paragraph;
            if (p != null)
            {
                // A paragraph whose style equals the built-in margin rule is written as a bare p
                // tag.
                if (styleDef == CSS_P)
                {
                    return string.Format(_ic, "\r\n<p{0}>", attributes);
                }
                return string.Format(_ic, "\r\n<p{0}{1}>", attributes, style);
            }
            var block = e as C1Block;
            if (block != null)
            {
                return string.Format(_ic, "\r\n<div{0}{1}>", attributes, style);
            }
            var hyperlink = e as C1Hyperlink;
            if (hyperlink != null)
            {
                var href = (hyperlink.NavigateUri == null || string.IsNullOrEmpty(hyperlink.NavigateUri.ToString())) ? string.Empty : string.Format(_ic, " href=\"{0}\"", HttpUtility.HtmlEncode(hyperlink.NavigateUri.ToString()));
                var targetName = (string.IsNullOrEmpty(hyperlink.TargetName)) ? string.Empty : string.Format(_ic, " target=\"{0}\"", HttpUtility.HtmlEncode(hyperlink.TargetName));
                if (styleDef == CSS_HYPERLINK)
                {
                    style = string.Empty;
                }
                return string.Format(_ic, "<a{0}{1}{2}{3}>", attributes, style, href, targetName);
            }
            var image = e as C1InlineUIContainer;
            if (image != null)
            {
                var vImage = image.Child as Image;
                if (vImage != null)
                {
                    var sb = new StringBuilder();
                    sb.AppendFormat("<img{0}{1}", attributes, style);
                    const string width = " width=\"{0:0}\"";
                    const string height = " height=\"{0:0}\"";
                    if (!double.IsNaN(vImage.Width))
                    {
                        sb.AppendFormat(_ic, width, vImage.Width);
                    }
                    if (!double.IsNaN(vImage.Height))
                    {
                        sb.AppendFormat(_ic, height, vImage.Height);
                    }
                    var src = vImage.Source as BitmapImage;
                    sb.AppendFormat(_ic, @" src=""{0}""/>", src == null || src.UriSource == null ? string.Empty : HttpUtility.HtmlEncode(src.UriSource.ToString()));
                    return sb.ToString();
                }
            }
            var r = e as C1Run;
            if (r != null)
            {
                // replace plain text with special chars (e.g. ' ' -> '&emsp;'),
                // but not wrap it to tags or style attributes
                var text = EncodeText(r.Text);
                switch (styleDef)
                {
                    case CSS_BOLD:
                        return string.Format(_ic, "<b>{0}", text);
                    case CSS_ITALIC:
                        return string.Format(_ic, "<i>{0}", text);
                }
                // A run with no style and no attributes is written as bare text, which CloseTag
                // leaves unclosed.
                if (style.Length <= 0 && attributes.Length <= 0)
                {
                    return text;
                }
                return string.Format(_ic, "<span{0}{1}>{2}", attributes, style, text);
            }
            var inline = e as C1Span;
            if (inline != null)
            {
                switch (styleDef)
                {
                    case CSS_BOLD:
                        return string.Format(_ic, "<b{0}>", attributes);
                    case CSS_ITALIC:
                        return string.Format(_ic, "<i{0}>", attributes);
                }
            }
            // assume that any explicit inline element (e.g. span) will have a style
            return string.Format(_ic, "<span{0}{1}>", attributes, style);
        }

        /// <summary>
        /// Replaces symbols in the specified <paramref name="text"/> with
        /// HTML encoded character references used in the source text file
        /// or &amp;entity names;.
        /// </summary>
        /// <param name="text">
        /// Plain text.
        /// </param>
        /// <returns>
        /// Text which contains entity names in place of special characters.
        /// </returns>
        protected static string EncodeText(string text)
        {
            text = HttpUtility.HtmlEncode(text);
            // Normalizing CRLF to LF first keeps each line break from turning into two br tags.
            text = text.Replace("\r\n", "\n");
            text = text.Replace("\n", "<br/>\r\n");
            // Replacing repeatedly handles runs of three or more spaces; after one pass an odd
            // space can remain next to an entity, so the loop runs until no double space is left.
            while (text.IndexOf("  ") > -1)
            {
                text = text.Replace("  ", "&nbsp;&nbsp;");
            }
            const int maxLineLength = 80;
            int i = maxLineLength;
            // Inserts a line break roughly every 80 characters at the next space or non-breaking
            // space entity so long runs wrap in the output; the break goes before the space, so
            // rendered text is unchanged.
            while (i < text.Length)
            {
                int k = text.IndexOf(' ', i);
                if (k < 0) k = text.IndexOf("&nbsp;", i);
                if (k < 0) break;
                text = text.Substring(0, k) + "\r\n\t" + text.Substring(k);
                // The next search starts 80 characters past the inserted break, so each text line
                // is at least about that long; a run with no space after the current position
                // stops wrapping.
                i = k + maxLineLength;
            }
            return text;
        }

        /// <summary>
        /// Converts specified text with entity names (like &amp;entity_name;)
        /// to plain text.
        /// </summary>
        /// <param name="text">
        /// Text which contains entity names.
        /// </param>
        /// <returns>
        /// Plain text character sequence.
        /// </returns>
        protected static string DecodeText(string text)
        {
            return HttpUtility.HtmlDecode(text);
        }

        /// <summary>
        /// Fetches appropriate HTML style option from the given
        /// style rules dictionary.
        /// </summary>
        /// <param name="styleDef">
        /// The style definition for a text element.
        /// </param>
        /// <returns>
        /// Appropriate HTML style option string.
        /// </returns>
        protected static string GetStyleClass(string styleDef, Dictionary<string, string> styleSheet)
        {
            // A style found in the sheet is referenced by its class name; the built-in entries
            // have none, so where BuildTag does not bypass them they are written inline.
            if (styleSheet != null && styleSheet.ContainsKey(styleDef) && styleSheet[styleDef] != null)
            {
                return string.Format(_ic, " class=\"{0}\"", styleSheet[styleDef]);
            }
            if (!string.IsNullOrEmpty(styleDef))
            {
                return string.Format(_ic, " style=\"{0}\"", styleDef);
            }
            return string.Empty;
        }

        /// <summary>
        /// Captures the value of the first width declaration up to a semicolon or the end, e.g.
        /// "width: 40% ;" gives "40%"; border-width or max-width is not taken for it.
        /// </summary>
        Regex cssWidthRegex = new Regex(@"(?<![\w-])width\s*:\s*(.*?)\s*(;|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private string TableLengthToCss(C1TableLength l)
        {
            switch (l.UnitType)
            {
                case C1TableUnitType.Percent:
                    return l.Value.ToString(_ic) + "%";
                case C1TableUnitType.Pixel:
                    return l.Value.ToString(_ic) + "px";
                default:
                    return "auto";
            }
        }

        private C1TableLength HtmlToTableLength(string s)
        {
            int res;
            s = s.Trim();
            // NumberStyles.None rejects signs, spaces and decimals, so "50%" gives 50 percent and
            // "120" gives 120 pixels; anything else becomes auto.
            if (s.EndsWith("%") && int.TryParse(s.Substring(0, s.Length - 1), System.Globalization.NumberStyles.None, _ic, out res))
            {
                return new C1TableLength(res, C1TableUnitType.Percent);
            }
            if (int.TryParse(s, (NumberStyles.None), _ic, out res))
            {
                return new C1TableLength(res);
            }
            return C1TableLength.Auto;
        }

        private C1TableLength CssToTableLength(string s)
        {
            double res;
            s = s.Trim();
            // Only a decimal point is allowed here, so "33.3%" parses but "-10%" does not and
            // falls through to length parsing.
            if (s.EndsWith("%") && double.TryParse(s.Substring(0, s.Length - 1), NumberStyles.AllowDecimalPoint, _ic, out res))
            {
                return new C1TableLength(res, C1TableUnitType.Percent);
            }
            if (s.Equals("auto", StringComparison.InvariantCultureIgnoreCase))
            {
                return default(C1TableLength);
            }
            // A length that cannot be parsed leaves the column auto-sized.
            if (!HtmlStyle.TryParseLength(s, out res))
            {
                return C1TableLength.Auto;
            }
            return new C1TableLength(res);
        }

        /// <summary>
        /// Invariant culture keeps numbers and formats in the HTML independent of the user's
        /// locale.
        /// </summary>
        static CultureInfo _ic = CultureInfo.InvariantCulture;
    }
}
