using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Abstract base class for block content elements.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public abstract class C1Block : C1TextElement
    {
        /// <summary>
        /// Initializes a new instance of the C1Block class.
        /// </summary>
        protected C1Block()
        {
        }

        /// <summary>
        /// Identifies the <see cref="TextAlignment"/> dependency property.
        /// </summary>
        public static readonly StyleProperty TextAlignmentProperty =
            new StyleProperty(C1TextAlignment.Left, true, true);

        /// <summary>
        /// Identifies the <see cref="TextIndent"/> dependency property.
        /// </summary>
        public static readonly StyleProperty TextIndentProperty =
            new StyleProperty(0.0, true, true);

        /// <summary>
        /// Gets or sets the horizontal alignment of block elements.
        /// </summary>
        public C1TextAlignment TextAlignment
        {
            get
            {
                // The value is read through the style system, so it may come from a default or
                // inherited setting rather than a local one.
                return GetValue<C1TextAlignment>(TextAlignmentProperty);
            }
            set
            {
                SetValue(TextAlignmentProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the indentation of the first line of block content element.
        /// </summary>
        public double TextIndent
        {
            get
            {
                // Indent is an unbounded double. Negative values are not rejected here.
                return GetValue<double>(TextIndentProperty);
            }
            set
            {
                SetValue(TextIndentProperty, value);
            }
        }
    }
}
