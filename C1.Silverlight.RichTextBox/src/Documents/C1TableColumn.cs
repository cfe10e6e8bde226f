using System.Windows.Media;


namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Contains column properties for the <see cref="C1Table"/>.
    /// </summary>
    public class C1TableColumn
    {
        /// <summary>
        /// Gets or sets the width of the column in the <see cref="C1Table"/> in this instance of the <see cref="C1TableColumn"/>.
        /// </summary>
        public C1TableLength Width { get; set; }

        /// <summary>
        /// Gets or sets the background color of the column in the <see cref="C1Table"/>.
        /// </summary>
        public Brush Background { get; set; }
    }

}
