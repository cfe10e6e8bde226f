// Stand-in for Silverlight's System.Windows.Controls.Border: an element that draws a background and a
// border of its own thickness round one child (the child gets the border as its parent).
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Border : FrameworkElement
    {
        private UIElement _child;

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }

        public UIElement Child
        {
            get { return _child; }
            set
            {
                if (value != null && value != _child && value.ParentObject != null)
                {
                    throw new InvalidOperationException("Element is already the child of another element.");
                }
                if (_child != null)
                {
                    _child.ParentObject = null;
                }
                if (value != null)
                {
                    value.ParentObject = this;
                }
                _child = value;
            }
        }
    }
}
