// Stand-in for Silverlight's System.Windows.Media.Imaging.BitmapSource and BitmapImage: an image known by
// its address only. Nothing is fetched, so the pixel size stays 0 (not loaded) and ImageOpened is not
// raised; the address is kept.
using System.Windows.Media;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        // Referenced so the compiler sees the events in use; nothing raises them without a download.
        internal bool HasHandlers
        {
            get { return ImageOpened != null || ImageFailed != null; }
        }
    }
}
