// Stand-in for the editing part of Silverlight's System.Windows.Controls.TextBox and its TextChanged event:
// typed text (Keyboard.Type) goes in at the caret; Back, Delete, Left and Right edit and move as a one-line
// text box does and are taken, so KeyDown handlers do not see them.
using System.Windows.Input;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public partial class TextBox
    {
        private int _selectionStart;

        public event TextChangedEventHandler TextChanged;

        /// <summary>The caret's place in Text.</summary>
        public int SelectionStart
        {
            get { return Math.Min(_selectionStart, Text.Length); }
            set { _selectionStart = Math.Max(0, Math.Min(value, Text.Length)); }
        }

        /// <summary>Text set here goes in at the caret, which then follows it.</summary>
        public string SelectedText
        {
            get { return string.Empty; }
            set { Replace(SelectionStart, 0, value ?? string.Empty); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int start = SelectionStart;
            if (e.Key == Key.Back && start > 0)
                Replace(start - 1, 1, string.Empty);
            else if (e.Key == Key.Delete && start < Text.Length)
                Replace(start, 1, string.Empty);
            else if (e.Key == Key.Left || e.Key == Key.Right)
                SelectionStart = start + (e.Key == Key.Left ? -1 : 1);
            else if (e.Key != Key.Back && e.Key != Key.Delete)
                return;
            e.Handled = true;
        }

        private void Replace(int start, int length, string text)
        {
            Text = Text.Substring(0, start) + text + Text.Substring(start + length);
            _selectionStart = start + text.Length;
            if (TextChanged != null)
            {
                TextChanged(this, new TextChangedEventArgs());
            }
        }
    }
}
