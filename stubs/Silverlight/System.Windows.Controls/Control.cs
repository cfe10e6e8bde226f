// Stand-in for Silverlight's System.Windows.Controls.Control: a FrameworkElement that can take focus.
namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool Focus()
        {
            return true;
        }
    }
}
