using System;
using System.Windows;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a paragraph: a block holding inlines.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("Inlines")]
    public class C1Paragraph : C1Block
    {
        /// <summary>
        /// Initializes a new instance of C1Paragraph.
        /// </summary>
        public C1Paragraph()
        {
            // Paragraphs are 10 apart by default; callers can override it.
            Margin = new Thickness(0, 0, 0, 10);
        }

        /// <summary>
        /// Gets the inlines of the paragraph.
        /// </summary>
        public ProxyCollection<C1Inline> Inlines
        {
            get { return new ProxyCollection<C1Inline>(Children); }
        }

        /// <summary>
        /// Checks whether the type is a valid child of a paragraph (inherits from C1Inline).
        /// </summary>
        /// <param name="type">The child element type.</param>
        public override bool IsValidChild(Type type)
        {
            return typeof(C1Inline).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds an inline to the paragraph.
        /// </summary>
        /// <param name="inline">Inline to add.</param>
        public void Add(C1Inline inline)
        {
            Children.Add(inline);
        }
    }
}
