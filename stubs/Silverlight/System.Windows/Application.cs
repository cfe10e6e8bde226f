// Stand-in for Silverlight's System.Windows.Application, IApplicationService, ApplicationServiceContext and
// the Startup event: the plug-in's part (creating the application, starting and stopping it) is done by
// the host, an example or a test, through Start and Stop.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Interop;

namespace System.Windows
{
    public class Application
    {
        private static Application _current;
        private readonly SilverlightHost _host = new SilverlightHost();
        private readonly List<object> _applicationLifetimeObjects = new List<object>();

        /// <summary>
        /// The application created last is the current one, as there is one per plug-in.
        /// </summary>
        public Application()
        {
            _current = this;
        }

        public static Application Current
        {
            get { return _current; }
        }

        public SilverlightHost Host
        {
            get { return _host; }
        }

        /// <summary>
        /// Objects whose IApplicationService is started before Startup and stopped when the application exits.
        /// </summary>
        public IList ApplicationLifetimeObjects
        {
            get { return _applicationLifetimeObjects; }
        }

        public event StartupEventHandler Startup;

        /// <summary>
        /// The stand-in's own member, called by the host where the plug-in starts the application: starts
        /// the application services held so far, then raises Startup.
        /// </summary>
        public void Start()
        {
            foreach (object item in _applicationLifetimeObjects.ToArray())
            {
                IApplicationService service = item as IApplicationService;
                if (service != null)
                {
                    service.StartService(new ApplicationServiceContext());
                }
            }
            if (Startup != null)
            {
                Startup(this, new StartupEventArgs());
            }
        }

        /// <summary>
        /// The stand-in's own member, called by the host where the plug-in exits: stops the application
        /// services, the last added first.
        /// </summary>
        public void Stop()
        {
            for (int i = _applicationLifetimeObjects.Count - 1; i >= 0; i--)
            {
                IApplicationService service = _applicationLifetimeObjects[i] as IApplicationService;
                if (service != null)
                {
                    service.StopService();
                }
            }
        }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext
    {
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }
}
