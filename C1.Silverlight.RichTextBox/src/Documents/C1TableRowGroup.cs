using System;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Represents a group of rows within a table element.
    /// </summary>
    public class C1TableRowGroup : C1Block
    {
        /// <summary>
        /// Gets the collection of rows defined in C1TableRowGroup.
        /// </summary>
        public ProxyCollection<C1TableRow> Rows
        {
            // A new wrapper over Children is made on each call.
            get { return new ProxyCollection<C1TableRow>(Children); }
        }

        /// <summary>
        /// Checks whether the element type is valid child.
        /// </summary>
        /// <param name="type">The child element.</param>
        /// <returns>True if valid child. False if otherwise.</returns>
        public override bool IsValidChild(System.Type type)
        {
            // Cells are accepted directly as well as rows.
            return typeof(C1TableRow).IsAssignableFrom(type) || typeof(C1TableCell).IsAssignableFrom(type);
        }

    /// <summary>
        /// Adds a C1TableRow to the collection of children.
    /// </summary>
        /// <param name="row">C1TableRow to add to C1TableRowGroup.</param>
        public void Add(C1TableRow row)
    {
            this.Children.Add(row);
    }
    }
}
