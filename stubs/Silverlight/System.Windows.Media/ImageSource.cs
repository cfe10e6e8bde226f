// Stand-in for Silverlight's System.Windows.Media.ImageSource and Stretch: the base of image sources and
// the ways an image fills its box.
namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject
    {
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }
}
