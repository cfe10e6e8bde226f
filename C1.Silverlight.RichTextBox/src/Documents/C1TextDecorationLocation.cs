namespace C1.Silverlight.RichTextBox.Documents {

	/// <summary>
	/// Specifies the position where the text decoration line should be drawn in case of 
	/// either underline, strikethrough, baseline or overline.
	/// </summary>
	public enum C1TextDecorationLocation {

		/// <summary>
		/// Specifies that the text decoration line should be drawn under each character in case of underline.
		/// </summary>
		Underline,
		/// <summary>
		/// Specifies that the text decoration line should be drawn above each character in case of overline.
		/// </summary>
		OverLine,
		/// <summary>
		/// Specifies that the text decoration line should be drawn through each character in case of strike through.
		/// </summary>
		Strikethrough,
		/// <summary>
		/// Specifies that the text decoration line should be drawn at the baseline of each character.
		/// </summary>
		Baseline,
		/// <summary>
		/// A horizontal line after the last line.
		/// </summary>
		Line
	}
}
