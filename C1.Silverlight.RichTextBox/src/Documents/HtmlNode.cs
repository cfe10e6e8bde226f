using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents one token of an HTML string: an element, an end element, text or whitespace.
    /// </summary>
    public class HtmlNode
    {
        // Block-level tags that have no document element of their own; they become sections.
        internal static readonly HashSet<string> _divTags = new HashSet<string>
        {
            "div", "h1", "h2", "h3", "h4", "h5", "h6", "blockquote", "pre", "center", "address",
            "dl", "dt", "dd", "form", "fieldset", "dir", "menu", "noscript", "section", "article",
            "header", "footer", "nav", "aside", "main", "figure", "figcaption"
        };

        internal HtmlNode()
        {
            Value = string.Empty;
            Attributes = new HtmlAttributeCollection();
        }

        /// <summary>
        /// Gets the type of the node: Element, EndElement, Text or Whitespace.
        /// </summary>
        public XmlNodeType NodeType { get; internal set; }

        /// <summary>
        /// Gets the local name of an element in lower case, without its prefix.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the namespace URI that the element's prefix was declared with, or null.
        /// </summary>
        public string Namespace { get; internal set; }

        /// <summary>
        /// Gets the text of a text or whitespace node; entities are left encoded.
        /// </summary>
        public string Value { get; internal set; }

        /// <summary>
        /// Gets the attributes of an element.
        /// </summary>
        public HtmlAttributeCollection Attributes { get; internal set; }

        /// <summary>
        /// Gets whether the node is a block-level tag that has no document element of its own.
        /// </summary>
        public bool IsDiv
        {
            get { return Name != null && _divTags.Contains(Name); }
        }

        internal HtmlNode CloneNode()
        {
            // The attribute collection is made anew for every token, so it can be shared.
            return new HtmlNode
            {
                NodeType = NodeType,
                Name = Name,
                Namespace = Namespace,
                Value = Value,
                Attributes = Attributes
            };
        }
    }

    /// <summary>
    /// The attributes of an <see cref="HtmlNode"/>; names are matched without case and an absent
    /// name gives null.
    /// </summary>
    public class HtmlAttributeCollection : IEnumerable<KeyValuePair<string, string>>
    {
        Dictionary<string, string> _items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal HtmlAttributeCollection()
        {
        }

        /// <summary>
        /// Gets the value of the named attribute, or null when the element has no such attribute.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return _items.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Gets the number of attributes.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Tests whether the element has the named attribute.
        /// </summary>
        public bool ContainsKey(string name)
        {
            return _items.ContainsKey(name);
        }

        /// <summary>
        /// Gets the value of the named attribute.
        /// </summary>
        public bool TryGetValue(string name, out string value)
        {
            return _items.TryGetValue(name, out value);
        }

        internal void Add(string name, string value)
        {
            // As in browsers, the first of repeated attributes wins.
            if (!_items.ContainsKey(name))
            {
                _items.Add(name, value);
            }
        }

        /// <summary>
        /// Returns an enumerator over the attributes.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
