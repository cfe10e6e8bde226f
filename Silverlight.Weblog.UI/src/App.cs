namespace Silverlight.Weblog.UI
{
    using System.ComponentModel.Composition.Hosting;
    using System.Windows;
    using Microsoft.Practices.Composite.Events;
    using Silverlight.Weblog.Client.DAL.Events;
    using Silverlight.Weblog.Client.DAL.Interfaces;
    using Silverlight.Weblog.Client.DAL.RiaServices;
    using Silverlight.Weblog.Client.DAL.Services;
    using Silverlight.Weblog.Common.IoC;
    using Silverlight.Weblog.Server.DAL;
    using Silverlight.Weblog.UI.Web.RiaServices;
    using Unity;
    using Unity.Lifetime;

    /// <summary>
    /// The weblog application: the plug-in creates it and raises Startup, which wires the services and
    /// loads the payload for the page address.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            this.Startup += this.Application_Startup;
            // The RIA context is an application service, started before Startup.
            this.ApplicationLifetimeObjects.Add(new RiaContext());
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // One aggregator and one domain context (one entity cache) for the whole application.
            IUnityContainer container = new UnityContainer();
            BlogDomainContext context = new BlogDomainContext();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IBlogDomainContext>(context);
            container.RegisterInstance<IDBContextContainer>(new DBContextContainer(context));
            container.RegisterType<ICreate<Comment>, CommentService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IGoToBlogPostService, GoToBlogPostService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IInitialPaylodService, InitialPaylodService>(new ContainerControlledLifetimeManager());
            IoC.Container = container;

            // The exported initialization services subscribe to the aggregator, so they come after it; they
            // are kept as application services, which also stops them when the application exits.
            AggregateCatalog catalog = new AggregateCatalog(new AssemblyCatalog(typeof(App).Assembly), new AssemblyCatalog(typeof(IInitializationService).Assembly));
            foreach (IInitializationService service in new CompositionContainer(catalog).GetExportedValues<IInitializationService>())
            {
                service.Initialize();
                this.ApplicationLifetimeObjects.Add(service);
            }

            // A deep link to a post shows that post.
            container.Resolve<IEventAggregator>().GetEvent<GoToBlogPostPermlinkEvent>().Subscribe(container.Resolve<IGoToBlogPostService>().NavigateToBlogPostPermlinkEvent);
            container.Resolve<IInitialPaylodService>().Load();
        }
    }
}
