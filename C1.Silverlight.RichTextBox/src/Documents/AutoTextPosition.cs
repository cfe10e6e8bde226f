/*
 * Wraps a text pointer, registers the wrapper with the document root on construction, and converts
 * implicitly back to the wrapped pointer.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    internal class AutoTextPosition
    {
        public AutoTextPosition(C1TextPointer position)
        {
            Value = position;
            position.Element.Root.AutoFix(this);
        }

        public static implicit operator C1TextPointer(AutoTextPosition auto)
        {
            // Converting a null wrapper throws a NullReferenceException here.
            return auto.Value;
        }
        public C1TextPointer Value { get; internal set; }
        public bool InsertBefore { get; set; }
    }
}
