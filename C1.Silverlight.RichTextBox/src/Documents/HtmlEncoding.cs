/*
 * Choice between StyleSheet and Inline HTML encoding; StyleSheet is the zero default.
 */
namespace C1.Silverlight.RichTextBox.Documents {

    public enum HtmlEncoding {

        StyleSheet,

        Inline,
    }
}
