/*
 * Horizontal text alignment choices; Center is zero, so default(C1TextAlignment) is Center.
 */
namespace C1.Silverlight.RichTextBox.Documents {

	public enum C1TextAlignment {

		Center,
		Left,
		Right,
		Justify
	}
}
