// Stand-in for Silverlight's System.Windows.UIElement and FrameworkElement: plain objects with the size
// properties; Width and Height are NaN until set, ActualWidth and ActualHeight are what a derived
// element reports (0 where it measures nothing); an element's Effect is a value it only keeps.
using System.Windows.Media.Effects;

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
        public Effect Effect { get; set; }

        /// <summary>The panel or content control that holds this element, set by that container.</summary>
        internal DependencyObject ParentObject { get; set; }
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
        public Thickness Margin { get; set; }

        public DependencyObject Parent
        {
            get { return ParentObject; }
        }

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
