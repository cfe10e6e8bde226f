namespace C1.Silverlight.RichTextBox.Documents {

    /// <summary>
    /// Specifies the unit of C1TextDecoration.Width.
    /// </summary>
    public enum C1TextDecorationUnit {

        /// <summary>
        /// Pixel is an absolute width; Font and Line make the decoration width relative.
        /// </summary>
        Pixel,
        Font,
        Line
    }
}
