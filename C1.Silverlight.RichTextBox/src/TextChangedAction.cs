/*
 * Kinds of text change action; Insert is zero, so an unset value reads as Insert.
 */
namespace C1.Silverlight.RichTextBox {

    public enum TextChangedAction {

        Insert,

        Remove,

        Replace,

        StyleChange,

        Delete,

        Group,
    }
}
