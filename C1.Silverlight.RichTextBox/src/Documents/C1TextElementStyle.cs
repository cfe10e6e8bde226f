using System.Collections;
using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The style values set on one element, by property. Values of coded properties are also kept as
    /// their codes, in step with the values.
    /// </summary>
    public class C1TextElementStyle : IEnumerable<KeyValuePair<StyleProperty, object>>
    {
        private Dictionary<StyleProperty, object> _values = new Dictionary<StyleProperty, object>();
        private Dictionary<StyleProperty, object> _coded = new Dictionary<StyleProperty, object>();

        /// <summary>
        /// Initializes a new, empty style.
        /// </summary>
        public C1TextElementStyle()
        {
        }

        /// <summary>
        /// Initializes a new style holding the values of another.
        /// </summary>
        /// <param name="style">The style to copy.</param>
        public C1TextElementStyle(C1TextElementStyle style)
        {
            _values = new Dictionary<StyleProperty, object>(style._values);
            _coded = new Dictionary<StyleProperty, object>(style._coded);
        }

        /// <summary>
        /// The codes (boxed uint) of the values of coded properties.
        /// </summary>
        internal IDictionary<StyleProperty, object> CodedDictionary
        {
            get { return _coded; }
        }

        /// <summary>
        /// Gets the number of values set.
        /// </summary>
        public int Count
        {
            get { return _values.Count; }
        }

        /// <summary>
        /// Gets or sets the value of a property; a value set is first coerced by the property.
        /// </summary>
        /// <param name="property">The property.</param>
        public object this[StyleProperty property]
        {
            get { return _values[property]; }
            set
            {
                value = property.Coerce(value);
                _values[property] = value;
                if (property.IsCoded)
                    _coded[property] = property.Encode(value);
            }
        }

        /// <summary>
        /// Tests whether a value is set for the property.
        /// </summary>
        public bool ContainsKey(StyleProperty property)
        {
            return _values.ContainsKey(property);
        }

        /// <summary>
        /// Gets the value set for the property, if any.
        /// </summary>
        public bool TryGetValue(StyleProperty property, out object value)
        {
            return _values.TryGetValue(property, out value);
        }

        /// <summary>
        /// Removes the value of the property.
        /// </summary>
        /// <returns>Whether a value was set.</returns>
        public bool Remove(StyleProperty property)
        {
            _coded.Remove(property);
            return _values.Remove(property);
        }

        /// <summary>
        /// Sets all values of another style over the values of this one.
        /// </summary>
        /// <param name="style">The style whose values win.</param>
        public void Add(C1TextElementStyle style)
        {
            foreach (var pair in style._values)
                _values[pair.Key] = pair.Value;
            foreach (var pair in style._coded)
                _coded[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Enumerates the values set, with their properties.
        /// </summary>
        public IEnumerator<KeyValuePair<StyleProperty, object>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
