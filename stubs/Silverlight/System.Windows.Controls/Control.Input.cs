// Stand-in for the input part of Silverlight's System.Windows.Controls.Control (and its UIElement and
// FrameworkElement bases): the KeyDown event, the focus and mouse On... methods, and arranging. There is
// no plug-in to raise mouse input or to run a layout pass, so the host does: the Raise... and Arrange
// calls below are its entries.
using System.Windows.Input;

namespace System.Windows.Controls
{
    public partial class Control
    {
        public event KeyEventHandler KeyDown;

        protected virtual void OnGotFocus(RoutedEventArgs e)
        {
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        protected virtual void OnMouseLeave(MouseEventArgs e)
        {
        }

        /// <summary>Gives the element its final size; the stand-in has no parent to do it.</summary>
        public void Arrange(Rect finalRect)
        {
            ArrangeOverride(new Size(finalRect.Width, finalRect.Height));
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        public void RaiseMouseLeftButtonDown(Point position)
        {
            OnMouseLeftButtonDown(new MouseButtonEventArgs(position));
        }

        public void RaiseMouseMove(Point position)
        {
            OnMouseMove(new MouseEventArgs(position));
        }

        public void RaiseMouseLeave()
        {
            OnMouseLeave(new MouseEventArgs(new Point()));
        }
    }
}
