using System.Diagnostics.CodeAnalysis;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Abstract base class for inline content elements.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public abstract class C1Inline : C1TextElement
    {
        /// <summary>
        /// Initializes a new instance of the C1Inline class.
        /// </summary>
        protected C1Inline()
        {
        }
    }
}
