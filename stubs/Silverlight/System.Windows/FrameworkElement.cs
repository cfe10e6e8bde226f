// Stand-in for Silverlight's System.Windows.UIElement and FrameworkElement: plain objects with the size
// properties; Width and Height are NaN until set, ActualWidth and ActualHeight are what a derived
// element reports (0 where it measures nothing).
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public virtual double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public virtual double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public event EventHandler LayoutUpdated;

        protected void OnLayoutUpdated()
        {
            if (LayoutUpdated != null)
            {
                LayoutUpdated(this, EventArgs.Empty);
            }
        }
    }
}
