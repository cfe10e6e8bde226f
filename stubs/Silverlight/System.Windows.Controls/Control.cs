// Stand-in for Silverlight's System.Windows.Controls.Control: a FrameworkElement that can take focus.
namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool Focus()
        {
            System.Windows.Input.FocusManager.FocusedElement = this;
            return true;
        }

        protected virtual void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>The stand-in's own member: the host calls it where the browser would deliver a key.</summary>
        public void RaiseKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            OnKeyDown(e);
        }
    }
}
