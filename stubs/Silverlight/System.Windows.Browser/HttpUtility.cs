// Stand-in for Silverlight's System.Windows.Browser.HttpUtility: hands on to System.Net.WebUtility, so
// encoding follows it (&lt; &gt; &amp; &quot; &#39;, and characters 160 to 255 as numeric entities).
using System.Net;

namespace System.Windows.Browser
{
    public static class HttpUtility
    {
        public static string HtmlEncode(string html)
        {
            return WebUtility.HtmlEncode(html);
        }

        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }

        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}
