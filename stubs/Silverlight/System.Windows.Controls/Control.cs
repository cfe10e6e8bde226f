// Stand-in for Silverlight's System.Windows.Controls.Control: a FrameworkElement that can take focus.
namespace System.Windows.Controls
{
    public partial class Control : FrameworkElement
    {
        public bool Focus()
        {
            bool changed = System.Windows.Input.FocusManager.FocusedElement != this;
            System.Windows.Input.FocusManager.FocusedElement = this;
            if (changed)
            {
                OnGotFocus(new RoutedEventArgs());
            }
            return true;
        }

        protected virtual void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>The stand-in's own member: the host calls it where the browser would deliver a key.</summary>
        public void RaiseKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            OnKeyDown(e);
            // Then the KeyDown handlers, unless OnKeyDown took the key.
            if (!e.Handled && KeyDown != null)
            {
                KeyDown(this, e);
            }
        }
    }
}
