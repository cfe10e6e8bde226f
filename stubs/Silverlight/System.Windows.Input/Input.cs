// Stand-in for Silverlight's System.Windows.Input keyboard, focus and cursor types: Key and ModifierKeys
// with Silverlight's members, KeyEventArgs, Keyboard.Modifiers (the host sets which modifiers are down),
// FocusManager (the control that last took focus) and Cursor/Cursors (named cursors as values).
namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8,
        Space = 9, PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16,
        Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 56, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0 = 68, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82,
        Unknown = 255
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
        Apple = 8
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }

    public static partial class Keyboard
    {
        /// <summary>The modifier keys held down; the host sets them (the stand-in's own setter).</summary>
        public static ModifierKeys Modifiers { get; set; }
    }

    public static class FocusManager
    {
        internal static object FocusedElement { get; set; }

        /// <summary>
        /// Gives back whatever this program's code last stored in FocusedElement (null until then),
        /// not the element the plug-in reports as holding keyboard focus, as Silverlight's does.
        /// </summary>
        public static object GetFocusedElement()
        {
            return FocusedElement;
        }
    }

    public sealed class Cursor
    {
        private readonly string _name;

        internal Cursor(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    public static class Cursors
    {
        private static readonly Cursor _arrow = new Cursor("Arrow");
        private static readonly Cursor _hand = new Cursor("Hand");
        private static readonly Cursor _ibeam = new Cursor("IBeam");
        private static readonly Cursor _wait = new Cursor("Wait");
        private static readonly Cursor _none = new Cursor("None");

        public static Cursor Arrow { get { return _arrow; } }
        public static Cursor Hand { get { return _hand; } }
        public static Cursor IBeam { get { return _ibeam; } }
        public static Cursor Wait { get { return _wait; } }
        public static Cursor None { get { return _none; } }
    }
}
