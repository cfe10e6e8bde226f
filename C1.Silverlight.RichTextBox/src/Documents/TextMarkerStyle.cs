namespace C1.Silverlight.RichTextBox.Documents {

	/// <summary>
	/// Determines marker style for listboxes and corresponding listitems.
	/// </summary>
	public enum TextMarkerStyle {

		/// <summary>
		/// No marker style.
		/// </summary>
		None,
		/// <summary>
		/// Disc.
		/// </summary>
		Disc,
		/// <summary>
		/// Circle.
		/// </summary>
		Circle,
		/// <summary>
		/// Square.
		/// </summary>
		Square,
		/// <summary>
		/// Box.
		/// </summary>
		Box,
		/// <summary>
		/// Lower roman.
		/// </summary>
		LowerRoman,
		/// <summary>
		/// Upper roman.
		/// </summary>
		UpperRoman,
		/// <summary>
		/// Lower latin.
		/// </summary>
		LowerLatin,
		/// <summary>
		/// Upper latin.
		/// </summary>
		UpperLatin,
		/// <summary>
		/// Decimal.
		/// </summary>
		Decimal
	}
}
