// Stand-in for Silverlight's System.Windows.Controls.ContentControl, ToolTip and TextBox: a control with
// one piece of content (an element content gets the control as its parent); a tool tip that is open or
// closed; a text box holding its text.
namespace System.Windows.Controls
{
    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                UIElement old = _content as UIElement;
                UIElement element = value as UIElement;
                if (element != null && element != old && element.ParentObject != null)
                {
                    throw new InvalidOperationException("Element is already the child of another element.");
                }
                if (old != null)
                {
                    old.ParentObject = null;
                }
                if (element != null)
                {
                    element.ParentObject = this;
                }
                _content = value;
            }
        }
    }

    public class ToolTip : ContentControl
    {
        public bool IsOpen { get; set; }
    }

    public partial class TextBox : Control
    {
        public TextBox()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }
    }
}
