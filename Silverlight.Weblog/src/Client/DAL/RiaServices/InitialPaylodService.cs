namespace Silverlight.Weblog.Client.DAL.RiaServices
{
    using System.Linq;
    using Events;
    using Microsoft.Practices.Composite.Events;
    using Unity;
    using Silverlight.Weblog.UI.Web.RiaServices;
    using Weblog.Common.IoC;
    using Weblog.Server.DAL;

    /// <summary>
    /// The initial paylod service.
    /// </summary>
    /// <see cref="IInitialPaylodService"/>
    public class InitialPaylodService : IInitialPaylodService
    {
        /// <summary>
        /// Gets or sets the blog domain context.
        /// </summary>
        /// <value>
        /// The blog domain context.
        /// </value>
        [Dependency]
        public IBlogDomainContext BlogDomainContext { get; set; }

        #region IInitialPaylodService Members

        /// <summary>
        /// Loads from the server if the token is passed via the query string (for deep linking)
        /// </summary>
        public void Load()
        {

            // The full document address is used, so a token in the query string or fragment
            // reaches the server.
            var uri = System.Windows.Browser.HtmlPage.Document.DocumentUri;
            BlogDomainContext.Load(BlogDomainContext.InitialDataQuery(uri), initial =>
                                                                                {
                                                                                    // An empty result publishes nothing, so a start
                                                                                    // without a deep link raises no event. Only the
                                                                                    // first returned user is published.
                                                                                    if (initial.Entities.Any())
                                                                                    {
                                                                                        IoC.Get<IEventAggregator>().GetEvent<InitiaPayloadLoadedEvent>().Publish(initial.Entities.First());
                                                                                    }}, null);
        }

        #endregion
    }
}
