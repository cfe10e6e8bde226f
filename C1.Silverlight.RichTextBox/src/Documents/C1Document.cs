using System;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a document: the root element, holding blocks.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("Blocks")]
    public class C1Document : C1TextElement
    {
        /// <summary>
        /// Gets the blocks of the document.
        /// </summary>
        public ProxyCollection<C1Block> Blocks
        {
            get { return new ProxyCollection<C1Block>(Children); }
        }

        /// <summary>
        /// Checks whether the type is a valid child of a document (inherits from C1Block).
        /// </summary>
        /// <param name="type">The child element type.</param>
        public override bool IsValidChild(Type type)
        {
            return typeof(C1Block).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds a block to the document.
        /// </summary>
        /// <param name="block">Block to add.</param>
        public void Add(C1Block block)
        {
            Children.Add(block);
        }
    }
}
