// Stand-in for Silverlight's System.Windows.Media.Brush and SolidColorBrush: a brush object holding its
// colour; like Silverlight's, two brushes are equal only when they are the same object.
namespace System.Windows.Media
{
    public abstract class Brush : DependencyObject
    {
        private double _opacity = 1.0;

        public double Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}
