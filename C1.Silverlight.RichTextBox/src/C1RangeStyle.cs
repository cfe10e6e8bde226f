using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A style laid over a range of a document.
    /// </summary>
    public class C1RangeStyle
    {
        /// <summary>
        /// Initializes a new range style that sets nothing (an empty style).
        /// </summary>
        /// <param name="range">The range.</param>
        public C1RangeStyle(C1TextRange range)
            : this(range, new C1TextElementStyle())
        {
        }

        /// <summary>
        /// Initializes a new range style.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="style">The style laid over the range.</param>
        public C1RangeStyle(C1TextRange range, C1TextElementStyle style)
        {
            Range = range;
            Style = style ?? new C1TextElementStyle();
        }

        /// <summary>
        /// Gets the range.
        /// </summary>
        public C1TextRange Range { get; private set; }

        /// <summary>
        /// Gets the style laid over the range; never null.
        /// </summary>
        public C1TextElementStyle Style { get; private set; }
    }
}
