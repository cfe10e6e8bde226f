// Stand-in for Silverlight's System.Windows.RoutedEventArgs and ExceptionRoutedEventArgs: event arguments
// carrying the element that raised the event (and, for failures, the exception).
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }
}
