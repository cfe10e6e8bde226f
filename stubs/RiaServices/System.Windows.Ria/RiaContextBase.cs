// Stand-in for the early RIA Services client's System.Windows.Ria.RiaContextBase: an application service
// whose Current is the one that the application started.
namespace System.Windows.Ria
{
    public abstract class RiaContextBase : IApplicationService
    {
        private static RiaContextBase _current;

        public static RiaContextBase Current
        {
            get { return _current; }
        }

        public void StartService(ApplicationServiceContext context)
        {
            _current = this;
        }

        public void StopService()
        {
            if (_current == this)
            {
                _current = null;
            }
        }
    }
}
