namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Base class for tags in the element hierarchy.
    /// </summary>
    public abstract class Tag
    {
        ///<summary>
        ///Gets the document element of this tag.
        ///</summary>
        public C1TextElement Element { get; private set; }

        ///<summary>
        ///Initializes a new instance of the <see cref="C1.Silverlight.RichTextBox.Documents.Tag">Tag</see> class.
        ///</summary>
        ///<param name="element">Document element.</param>
        protected Tag(C1TextElement element)
        {
            // The element is fixed at construction; equality and hashing in the derived tags
            // depend on it never changing.
            this.Element = element;
        }
    }
}
