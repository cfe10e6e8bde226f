/*
 * Return mode choices; Default is zero, so an unset field holds Default.
 */
namespace C1.Silverlight.RichTextBox {

    public enum ReturnMode {

        Default,

        HardLineBreak,

        SoftLineBreak,
    }
}
