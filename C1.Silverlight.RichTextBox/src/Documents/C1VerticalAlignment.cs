/*
 * Vertical alignment choices; Baseline is zero, so an unset value reads as Baseline.
 */
namespace C1.Silverlight.RichTextBox.Documents {

	public enum C1VerticalAlignment {

		Baseline,
		Top,
		Bottom,
		Middle,
		Super,
		Sub
	}
}
