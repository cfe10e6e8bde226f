// Stand-in for Silverlight's System.Windows.Browser.HtmlPage: there is no browser page here, so
// IsEnabled is false; the host sets the page address that Document.DocumentUri gives.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static readonly HtmlDocument _document = new HtmlDocument();

        public static bool IsEnabled
        {
            get { return false; }
        }

        public static HtmlDocument Document
        {
            get { return _document; }
        }
    }

    public class HtmlDocument
    {
        /// <summary>The page address, query and fragment included; the host sets it.</summary>
        public Uri DocumentUri { get; set; }
    }
}
