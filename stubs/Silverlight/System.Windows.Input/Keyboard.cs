// Stand-in for the browser's keyboard behind Silverlight's System.Windows.Input.Keyboard: Press and Type
// (the stand-in's own members) send a key, or typed text, to the control that has the focus, as the
// plug-in would. KeyEventHandler is the type of Control.KeyDown.
namespace System.Windows.Input
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public static partial class Keyboard
    {
        /// <summary>Presses a key with no modifier held; returns whether a handler took it.</summary>
        public static bool Press(Key key)
        {
            return Press(key, ModifierKeys.None);
        }

        /// <summary>Presses a key while the given modifiers are held; returns whether a handler took it.</summary>
        public static bool Press(Key key, ModifierKeys modifiers)
        {
            ModifierKeys held = Modifiers;
            Modifiers = modifiers;
            try
            {
                KeyEventArgs e = new KeyEventArgs(key);
                Controls.Control focused = FocusManager.GetFocusedElement() as Controls.Control;
                if (focused != null)
                {
                    focused.RaiseKeyDown(e);
                }
                return e.Handled;
            }
            finally
            {
                Modifiers = held;
            }
        }

        /// <summary>Types text into the focused text box.</summary>
        public static void Type(string text)
        {
            Controls.TextBox textBox = FocusManager.GetFocusedElement() as Controls.TextBox;
            if (textBox != null)
            {
                textBox.SelectedText = text;
            }
        }
    }
}
