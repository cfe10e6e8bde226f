using System;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a row of a table, holding its cells.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    [System.Windows.Markup.ContentProperty("Cells")]
    public class C1TableRow : C1Block
    {
        /// <summary>
        /// Gets the cells of the row.
        /// </summary>
        public ProxyCollection<C1TableCell> Cells
        {
            get { return new ProxyCollection<C1TableCell>(Children); }
        }

        /// <summary>
        /// Checks whether the type is a valid child of a row (inherits from C1TableCell).
        /// </summary>
        /// <param name="type">The child element type.</param>
        public override bool IsValidChild(Type type)
        {
            return typeof(C1TableCell).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds a cell to the row.
        /// </summary>
        /// <param name="cell">Cell to add.</param>
        public void Add(C1TableCell cell)
        {
            Children.Add(cell);
        }
    }
}
