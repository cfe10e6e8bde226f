namespace C1.Silverlight.RichTextBox.Documents {

	/// <summary>
	/// This enumeration is used to measure C1TableLength.
	/// </summary>
	public enum C1TableUnitType {

		/// <summary>
		/// Auto leaves the size to layout; Pixel and Percent give fixed or relative table lengths.
		/// </summary>
		Auto,

		Pixel,

		Percent
	}
}
