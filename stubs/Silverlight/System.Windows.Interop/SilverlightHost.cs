// Stand-in for Silverlight's System.Windows.Interop.SilverlightHost: NavigationState is the browser
// address fragment that the application writes; there is no browser here, so it is held for the host to read.
namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public string NavigationState { get; set; }
    }
}
