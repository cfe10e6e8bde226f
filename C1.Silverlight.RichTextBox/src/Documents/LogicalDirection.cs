namespace C1.Silverlight.RichTextBox.Documents {

	/// <summary>
	/// This enumeration is used in methods wich take into account direction of movement.
	/// </summary>
	public enum LogicalDirection {

		/// <summary>
		/// Represents backward direction of movement.
		/// </summary>
		Backward,

		/// <summary>
		/// Represents forward direction of movement.
		/// </summary>
		Forward
	}
}
