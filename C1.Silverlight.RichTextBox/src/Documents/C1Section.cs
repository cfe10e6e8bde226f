using System;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a section: a block grouping other blocks (an HTML div), which may also hold loose
    /// inlines.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("Blocks")]
    public class C1Section : C1Block
    {
        /// <summary>
        /// Gets the blocks of the section.
        /// </summary>
        public ProxyCollection<C1Block> Blocks
        {
            get { return new ProxyCollection<C1Block>(Children); }
        }

        /// <summary>
        /// Checks whether the type is a valid child of a section (inherits from C1Block or C1Inline).
        /// </summary>
        /// <param name="type">The child element type.</param>
        public override bool IsValidChild(Type type)
        {
            return typeof(C1Block).IsAssignableFrom(type) || typeof(C1Inline).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds a block to the section.
        /// </summary>
        /// <param name="block">Block to add.</param>
        public void Add(C1Block block)
        {
            Children.Add(block);
        }
    }
}
