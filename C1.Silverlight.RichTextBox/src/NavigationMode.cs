/*
 * Navigation mode choices; Never is zero, so default(NavigationMode) is Never.
 */
namespace C1.Silverlight.RichTextBox {

    public enum NavigationMode {

        Never,

        Always,

        OnControlKey,
    }
}
