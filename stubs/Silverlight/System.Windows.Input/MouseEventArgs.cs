// Stand-in for Silverlight's System.Windows.Input.MouseEventArgs, MouseButtonEventArgs and their handlers.
// The stand-in arranges no visual tree, so every element shares the origin of the one the host raised the
// event on, and GetPosition gives that point for any element.
namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point _position;

        public MouseEventArgs(Point position)
        {
            _position = position;
        }

        public Point GetPosition(UIElement relativeTo)
        {
            return _position;
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point position)
            : base(position)
        {
        }

        public bool Handled { get; set; }
    }
}
