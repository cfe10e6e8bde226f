namespace Silverlight.Weblog.Client.DAL.RiaServices
{
    using Interfaces;
    using Silverlight.Weblog.UI.Web.RiaServices;

    /// <summary>
    /// Holds the one blog domain context that the services share, so there is one entity cache.
    /// </summary>
    public class DBContextContainer : IDBContextContainer
    {
        private readonly BlogDomainContext _current;

        /// <summary>
        /// Initializes a new instance of the <see cref="DBContextContainer"/> class.
        /// </summary>
        /// <param name="current">The shared context.</param>
        public DBContextContainer(BlogDomainContext current)
        {
            _current = current;
        }

        #region IDBContextContainer Members

        /// <summary>
        /// Gets the shared context.
        /// </summary>
        public BlogDomainContext Current
        {
            get { return _current; }
        }

        #endregion
    }
}
