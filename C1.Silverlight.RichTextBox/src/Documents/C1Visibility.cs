/*
 * Visibility states; Visible is zero, so default(C1Visibility) is Visible.
 */
namespace C1.Silverlight.RichTextBox.Documents {

	public enum C1Visibility {

		Visible,
		Hidden,
		Collapsed
	}
}
