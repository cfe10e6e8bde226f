// Stand-in for Silverlight's System.Windows.Controls.Image: shows an ImageSource; with no decoder here its
// size is its Width and Height (0 when unset), and ImageFailed/ImageOpened are never raised on their own.
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class Image : FrameworkElement
    {
        public Image()
        {
            Stretch = Stretch.Uniform;
        }

        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<RoutedEventArgs> ImageOpened;

        // Referenced so the compiler sees the events in use.
        internal bool HasHandlers
        {
            get { return ImageFailed != null || ImageOpened != null; }
        }
    }
}
