using System;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Identifies a style property of document elements and holds its metadata: the default value,
    /// whether elements inherit it from their parent, whether changing it changes the layout, an
    /// optional coercion and an optional small integer code for the value.
    /// </summary>
    public class StyleProperty
    {
        private Func<object, object> _coerce;
        private Func<object, uint> _encode;
        private Func<uint, object> _decode;
        private object _codedDefaultValue;

        /// <summary>
        /// Initializes a new inherited style property that changes the layout.
        /// </summary>
        /// <param name="defaultValue">The value of elements that set none.</param>
        public StyleProperty(object defaultValue)
            : this(defaultValue, null, null, true, true)
        {
        }

        /// <summary>
        /// Initializes a new style property.
        /// </summary>
        /// <param name="defaultValue">The value of elements that set none.</param>
        /// <param name="inherited">Whether elements that set no value take their parent's.</param>
        /// <param name="flowOnChange">Whether a change of the value changes the layout.</param>
        public StyleProperty(object defaultValue, bool inherited, bool flowOnChange)
            : this(defaultValue, null, null, inherited, flowOnChange)
        {
        }

        /// <summary>
        /// Initializes a new inherited style property that changes the layout and coerces its values.
        /// </summary>
        /// <param name="defaultValue">The value of elements that set none.</param>
        /// <param name="coerce">Turns a value into an allowed one (may be null).</param>
        /// <param name="encode">Gives the code of a value (may be null).</param>
        public StyleProperty(object defaultValue, Func<object, object> coerce, Func<object, uint> encode)
            : this(defaultValue, coerce, encode, true, true)
        {
        }

        /// <summary>
        /// Initializes a new style property.
        /// </summary>
        /// <param name="defaultValue">The value of elements that set none.</param>
        /// <param name="coerce">Turns a value into an allowed one (may be null).</param>
        /// <param name="encode">Gives the code of a value (may be null).</param>
        /// <param name="inherited">Whether elements that set no value take their parent's.</param>
        /// <param name="flowOnChange">Whether a change of the value changes the layout.</param>
        public StyleProperty(object defaultValue, Func<object, object> coerce, Func<object, uint> encode, bool inherited, bool flowOnChange)
        {
            DefaultValue = defaultValue;
            Inherited = inherited;
            FlowOnChange = flowOnChange;
            _coerce = coerce;
            _encode = encode;
            if (encode != null)
                _codedDefaultValue = encode(defaultValue);
        }

        /// <summary>
        /// Creates an inherited style property that changes the layout and whose values are also kept
        /// as a code, so that a font can be packed into one number.
        /// </summary>
        /// <typeparam name="T">The type of the values.</typeparam>
        /// <param name="defaultValue">The value of elements that set none.</param>
        /// <param name="encode">Gives the code of a value.</param>
        /// <param name="decode">Gives the value of a code.</param>
        public static StyleProperty Create<T>(T defaultValue, Func<T, uint> encode, Func<uint, T> decode)
        {
            var property = new StyleProperty(defaultValue, null, v => encode((T)v), true, true);
            property._decode = c => decode(c);
            return property;
        }

        /// <summary>
        /// Gets the value of elements that set none.
        /// </summary>
        public object DefaultValue { get; private set; }

        /// <summary>
        /// Gets whether elements that set no value take their parent's.
        /// </summary>
        public bool Inherited { get; private set; }

        /// <summary>
        /// Gets whether a change of the value changes the layout.
        /// </summary>
        public bool FlowOnChange { get; private set; }

        /// <summary>
        /// Gets the code of the default value (a boxed uint), or null when the property keeps no codes.
        /// </summary>
        public object CodedDefaultValue
        {
            get { return _codedDefaultValue; }
        }

        internal bool IsCoded
        {
            get { return _encode != null; }
        }

        internal object Coerce(object value)
        {
            return _coerce == null ? value : _coerce(value);
        }

        internal uint Encode(object value)
        {
            return _encode(value);
        }

        internal object Decode(uint code)
        {
            return _decode == null ? null : _decode(code);
        }
    }
}
