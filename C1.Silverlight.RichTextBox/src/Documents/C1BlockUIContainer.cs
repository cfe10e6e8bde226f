using System;
using System.Windows;
using System.Windows.Markup;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a container that hosts embedded framework-level content within flow document content.
    /// </summary>
    /// <example>
    /// For example, a common scenario is to hold a Button within a C1BlockUIContainer. You can 
    /// place multiple UI elements within the BlockUIContainer by using a Panel element within 
    /// the BlockUIContainer (for example, StackPanel). Within this Panel you can place multiple 
    /// elements or controls using the Children property.
    /// </example>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [ContentProperty("Child")]
    public class C1BlockUIContainer : C1Block
    {
        /// <summary>
        /// Gets or sets the element hosted in the container.
        /// </summary>
        public FrameworkElement Child { get; set; }

        /// <summary>
        /// Gets a C1TextElement's content start position (in C1BlockUIContainer, C1BlockUIContainer element is set up as content start position).
        /// </summary>
        public override C1TextPointer ContentStart
        {
            // The single child counts as one symbol at offset 0.
            get { return new C1TextPointer(this, 0); }
        }

        /// <summary>
        /// Gets a C1TextElement's content end position (in C1BlockUIContainer, the position is between the child element and the C1BlockUIContainer's end element).
        /// </summary>
        public override C1TextPointer ContentEnd
        {
            // With no Child the container is empty: start and end both sit at 0.
            get { return new C1TextPointer(this, Child == null ? 0 : 1); }
        }

        /// <summary>
        /// Creates a new obect that is a copy of the current C1TextElement instance (new object does not share any parts with original object).
        /// </summary>
        /// <returns>
        /// New obect that is a copy of the current C1TextElement instance (new object does not share any parts with original object).
        /// </returns>
        public override C1TextElement Clone()
        {
            var result = base.ShallowClone();
            ((C1BlockUIContainer)result).Child = Child;
            return result;
        }

        /// <summary>
        /// Joins is siblings are of same type. This method is disabled in C1BlockUIContainer.
        /// </summary>
        public override void JoinSibling()
        {
            // Always throws.
            throw new InvalidOperationException("Invalid join: BlockUIContainer cannot be joined");
        }

        /// <summary>
        /// Splits an element and returns the split offset.
        /// </summary>
        /// <param name="offset">
        /// The offset specifing the place where the text element is to be split.
        /// </param>
        /// <param name="splitEdges">
        /// Denotes if split edges are split.
        /// </param>
        /// <returns>
        /// Returns C1TextPointer of the position where split occured. Returns null if no split occured.
        /// </returns>
        public override C1TextPointer Split(int offset, bool splitEdges)
        {
            // splitEdges is always passed on as false, whatever the caller asks for.
            return base.Split(offset, false);
        }

        /// <summary>
        /// Gets content on specified offset.
        /// </summary>
        /// <param name="index">The offset of content.</param>
        /// <returns>Returns requested content. Null will be returned if index is incorrect.</returns>
        internal override object GetContent(int index)
        {
            // Only index 0 holds content.
            if (index != 0)
            {
                return null;
            }
            return Child;
        }

        internal override object GetContent(int start, int count)
        {
            // count is ignored; at most the single child is returned.
            return GetContent(start);
        }

        internal override void SetContent(int index, object content)
        {
            FrameworkElement element = content as FrameworkElement;
            // Content that is not a FrameworkElement, or any index other than 0, is ignored
            // without an error.
            if (index == 0 && element != null)
            {
                Child = element;
            }
        }
    }
}
