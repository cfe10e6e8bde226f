/*
 * Turns an HTML string into a flat list of HtmlFragment objects, one per text, start-tag or
 * end-tag node, keeping only the part of the document that holds the body. Parse walks an
 * HtmlReader once and collects CSS from style elements into a StyleSheet as it goes. For each kept
 * start tag it calls BuildStyle, which merges stylesheet rules, legacy presentational attributes
 * and the inline style attribute into one HtmlStyle. Rules are looked up when a tag is met, so
 * only style blocks read before a tag can affect it.
 */
using System;
using System.Xml;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Globalization;

namespace C1.Silverlight.RichTextBox.Documents
{
    internal class HtmlParser
    {

        /// <summary>
        /// With a body tag, the result runs from the body start tag through the body end tag,
        /// because the list is cleared at the body start tag. Without one, it runs from the head
        /// end tag onward, because the list is cleared there.
        /// </summary>
        public HtmlFragmentList Parse(string html)
        {
            StyleSheet styleSheet = new StyleSheet();
            HtmlFragmentList list = new HtmlFragmentList();
            HtmlReader hr = new HtmlReader(html);
            bool bodyReached = false;
            // Set by a style start tag, so the next text or whitespace node is read as CSS instead
            // of content.
            bool ignoreNext = false;
            // True from a script or ?xml:namespace start tag until its end tag; nodes met in
            // between are dropped, and so is that start tag.
            bool ignoreData = false;

            // The loop ends right after the body end tag has been handled, so nothing that follows
            // it is added.
            while (hr.Read() && !bodyReached)
            {
                switch (hr.NodeType)
                {
                    case XmlNodeType.Text:
                    case XmlNodeType.Whitespace:
                        // The style sheet text is consumed here and never becomes a fragment.
                        if (ignoreNext)
                        {
                            styleSheet.ParseSheet(hr.Value);
                            ignoreNext = false;
                        }
                        else
                        {
                            if (!ignoreData)
                            {
                                list.Add(new HtmlFragment(hr, null));
                            }
                        }
                        break;

                    case XmlNodeType.Element:
                        switch (hr.CompleteName)
                        {
                            // Discards everything gathered before the body, such as head text; the
                            // body start tag is added below, so it becomes the first fragment.
                            case "body":
                                list.Clear();
                                break;

                            // The style element itself is still added as a fragment; only its text
                            // is diverted to the style sheet.
                            case "style":
                                ignoreNext = true;
                                break;

                            // The flag is set before the add below, so the script start tag is
                            // also kept out of the list.
                            case "script":
                            case "?xml:namespace":
                                ignoreData = true;
                                break;
                        }

                        // Start tags always get a computed, non-null style, while text and end-tag
                        // fragments carry a null style.
                        if (!ignoreData)
                        {
                            HtmlStyle style = BuildStyle(hr, styleSheet);
                            list.Add(new HtmlFragment(hr, style));
                        }
                        break;

                    case XmlNodeType.EndElement:
                        switch (hr.CompleteName)
                        {
                            case "?xml:namespace":
                            case "script":
                                // Dropped like its start tag, so it closes nothing.
                                ignoreData = false;
                                continue;

                            // Drops head content when the document has no body tag; the head end
                            // tag itself is then added as the first fragment.
                            case "head":
                                list.Clear();
                                break;

                            case "body":
                                bodyReached = true;
                                break;
                        }

                        if (!ignoreData)
                        {
                            list.Add(new HtmlFragment(hr, null));
                        }
                        break;

                    case XmlNodeType.Attribute:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the style for the current start tag by merging these sources in order: the
        /// stylesheet rule for the tag name, then for the class, then for the id, then styles
        /// derived from legacy attributes, and last the inline style attribute. Class, id, legacy
        /// and inline sources missing on the tag are skipped.
        /// </summary>
        private static HtmlStyle BuildStyle(HtmlReader hr, StyleSheet styleSheet)
        {
            HtmlStyle style = new HtmlStyle();

            //// Tag style

            string name = hr.Name;

            if (!string.IsNullOrEmpty(name))
            {
                HtmlStyle s = styleSheet.GetStyle(name);

                style.MergeWith(s);
            }

            //// Class style

            string className = hr.Attributes["class"];

            // The whole class value becomes one selector, so class="note big" looks up ".note big"
            // rather than ".note" and ".big" separately.
            if (!string.IsNullOrEmpty(className))
            {
                HtmlStyle s = styleSheet.GetStyle("." + className);

                style.MergeWith(s);
            }

            //// Id style

            string id = hr.Attributes["id"];

            // An id of "main" looks up the "#main" rule.
            if (!string.IsNullOrEmpty(id))
            {
                HtmlStyle s = styleSheet.GetStyle("#" + id);

                style.MergeWith(s);
            }

            // Legacy styles

            if (hr.Attributes.Count > 0)
            {
                // Font

                if (name == "font")
                {
                    // font-family

                    string fontFamily = hr.Attributes["face"];

                    // color

                    string color = hr.Attributes["color"];

                    // font-size

                    string fontSize = HtmlStyle.ConvertOldFontSize(hr.Attributes["size"]);

                    // Builds a CSS declaration string from whichever of face, size and color are
                    // set, in that order; face="Arial" color="red" gives
                    // "font-family:Arial;color:red;". A converted size of null adds nothing, and
                    // an empty result merges nothing.
                    string styleAttributes = string.Empty;

                    if (fontFamily != null)
                    {
                        styleAttributes += string.Format(CultureInfo.InvariantCulture, "font-family:{0};", fontFamily);
                    }

                    if (fontSize != null)
                    {
                        styleAttributes += string.Format(CultureInfo.InvariantCulture, "font-size:{0};", fontSize);
                    }

                    if (color != null)
                    {
                        styleAttributes += string.Format(CultureInfo.InvariantCulture, "color:{0};", color);
                    }

                    if (styleAttributes.Length > 0)
                    {
                        HtmlStyle s = new HtmlStyle(styleAttributes);

                        style.MergeWith(s);
                    }
                }
                else if (name == "img")
                {
                    // width

                    string width = hr.Attributes["width"];

                    // height

                    string height = hr.Attributes["height"];

                    // hspace

                    string horizontalSpace = hr.Attributes["hspace"];

                    // vspace

                    string verticalSpace = hr.Attributes["vspace"];

                    // border

                    string border = hr.Attributes["border"];

                    // Attribute values are copied as they are, so width="100" gives "width:100;"
                    // with no unit added. The hspace value sets only the left margin, vspace only
                    // the top margin, and border="2" becomes "border:solid 2;".
                    string styleAttributes = string.Empty;

                    if (width != null)
                    {
                        styleAttributes += string.Format(CultureInfo.InvariantCulture, "width:{0};", width);
                    }

                    if (height != null)
                    {
                        styleAttributes += string.Format(CultureInfo.InvariantCulture, "height:{0};", height);
                    }

                    if (horizontalSpace != null)
                    {
                        styleAttributes += string.Format(CultureInfo.InvariantCulture, "margin-left:{0};", horizontalSpace);
                    }

                    if (verticalSpace != null)
                    {
                        styleAttributes += string.Format(CultureInfo.InvariantCulture, "margin-top:{0};", verticalSpace);
                    }

                    if (border != null)
                    {
                        styleAttributes += string.Format(CultureInfo.InvariantCulture, "border:solid {0};", border);
                    }

                    if (styleAttributes.Length > 0)
                    {
                        HtmlStyle s = new HtmlStyle(styleAttributes);

                        style.MergeWith(s);
                    }
                } // list
                else if (name == "ol" || name == "ul")
                {
                    // type

                    string type = hr.Attributes["type"];

                    // A type value is passed on unconverted, so type="a" becomes
                    // "list-style-type:a".
                    if (type != null)
                    {
                        string styleAttributes = string.Format(CultureInfo.InvariantCulture, "list-style-type:{0}", type);

                        HtmlStyle s = new HtmlStyle(styleAttributes);

                        style.MergeWith(s);
                    }
                }
                else if (name == "body")
                {
                    // bgColor

                    string bgColor = hr.Attributes["bgColor"];

                    if (bgColor != null)
                    {
                        string styleAttributes = string.Format(CultureInfo.InvariantCulture, "background-color:{0}", bgColor);

                        HtmlStyle s = new HtmlStyle(styleAttributes);

                        style.MergeWith(s);
                    }
                }// par align
                else
                {
                    // align

                    string align = hr.Attributes["align"];

                    // Every other tag, including any not named above, has its align attribute
                    // mapped to text-align; align="center" gives "text-align:center".
                    if (align != null)
                    {
                        string styleAttributes = string.Format(CultureInfo.InvariantCulture, "text-align:{0}", align);

                        HtmlStyle s = new HtmlStyle(styleAttributes);

                        style.MergeWith(s);
                    }
                }
            }

            //// Style

            string elementStyle = hr.Attributes["style"];

            // The inline style attribute is merged after all stylesheet and legacy styles.
            if (elementStyle != null && elementStyle.Length > 0)
            {
                HtmlStyle s = new HtmlStyle(elementStyle);

                style.MergeWith(s);
            }

            return style;
        }
    }
}
