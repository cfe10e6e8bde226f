/*
 * Holds a value pair of modifier keys and a key with field-wise equality, a text box that drops
 * key presses listed in its filter, and two event argument types that carry a hyperlink or a text
 * range to handlers. On each key-down, FilteredTextBox builds a Shortcut from the current
 * modifiers and the pressed key and looks it up in Filter. That lookup depends on Shortcut's
 * Equals and == giving the same answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    internal struct Shortcut
    {
        public ModifierKeys Modifier;
        public Key Key;

        public Shortcut(ModifierKeys modifier, Key key)
        {
            Modifier = modifier;
            Key = key;
        }

        public override int GetHashCode()
        {
            return (int)Modifier & ((int)Key << 2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            try
            {
                // Unboxing any object that is not a Shortcut throws InvalidCastException. The
                // catch below turns that into a false result instead of an exception.
                var s = (Shortcut)obj;
                return this == s;
            }
            catch (InvalidCastException)
            {
            }
            return false;
        }

        public static bool operator ==(Shortcut s1, Shortcut s2)
        {
            return s1.Modifier == s2.Modifier && s1.Key == s2.Key;
        }

        public static bool operator !=(Shortcut s1, Shortcut s2)
        {
            return !(s1 == s2);
        }
    }

    /// <summary>
    /// Provides data for the RequestNavigate event.
    /// </summary>
    public class RequestNavigateEventArgs : EventArgs
    {
        public RequestNavigateEventArgs(C1Hyperlink hyperlink)
        {
            Hyperlink = hyperlink;
        }
        public C1Hyperlink Hyperlink { get; private set; }
    }

    internal class FilteredTextBox : TextBox
    {
        public List<Shortcut> Filter { get; private set; }

        public FilteredTextBox()
        {
            Filter = new List<Shortcut>();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // List.Contains compares through Shortcut.Equals, so only an exact match of both
            // modifiers and key is filtered. For example, a Control+Z entry does not block
            // Control+Shift+Z. A filtered key never reaches the base TextBox handling.
            if (!Filter.Contains(new Shortcut(Keyboard.Modifiers, e.Key)))
                base.OnKeyDown(e);
        }
    }

    /// <summary>
    /// Provides information about the StyleOverrideChange event.
    /// </summary>
    public class StyleOverrideChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the range associated with the event.
        /// </summary>
        public C1TextRange Range { get; private set; }

        /// <summary>
        /// Creates a new instance of StyleOverrideChangeEventArgs.
        /// </summary>
        /// <param name="range"></param>
        public StyleOverrideChangeEventArgs(C1TextRange range)
        {
            Range = range;
        }
    }
}
