using System;
using System.Text;
using System.Xml;
using System.Globalization;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a <see cref="HtmlNode"/> with its associated style attributes.
    /// </summary>
    public class HtmlFragment
    {
        HtmlNode _node;
        HtmlStyle _style;

        internal HtmlFragment(HtmlReader hr, HtmlStyle style)
        {
            // The reader moves on, so the node is cloned to keep the state it had when this
            // fragment was made.
            _node = hr.Clone();
            // Null for text and end-element fragments; only start elements get a style.
            _style = style;
        }

        /// <summary>
        /// Gets the <see cref="HtmlNode"/>.
        /// </summary>
        public HtmlNode Node
        {
            get
            {
                return _node;
            }
        }

        /// <summary>
        /// Gets the <see cref="XmlNodeType"/> of the <see cref="Node"/>.
        /// </summary>
        public XmlNodeType NodeType
        {
            get
            {
                return _node.NodeType;
            }
        }

        internal HtmlStyle Style
        {
            get
            {
                return _style;
            }
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the <see cref="HtmlFragment"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents the <see cref="HtmlFragment"/>.
        /// </returns>
        public override string ToString()
        {
            // if node is text, return data

            if (Node.NodeType == XmlNodeType.Text || Node.NodeType == XmlNodeType.Whitespace)
            {
                // Text nodes show only their value in quotes, with no style or type.
                return string.Format(CultureInfo.InvariantCulture, "'{0}'", Node.Value);
            }

            StringBuilder sb = new StringBuilder();

            if (Style != null)
            {
                foreach (HtmlStyleAttribute attr in Style.Keys)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1};", attr, Style[attr]); 

                }
            }

            return string.Format(CultureInfo.InvariantCulture,
                "[{0}] <{1}> {2} {{ {3} }}",
                Node.NodeType, Node.Name, Node.IsDiv, sb.ToString());
        }
    }
}
