namespace Silverlight.Weblog.Client.DAL.Interfaces
{
    using Silverlight.Weblog.UI.Web.RiaServices;

    /// <summary>
    /// Gives the shared blog domain context.
    /// </summary>
    public interface IDBContextContainer
    {
        /// <summary>
        /// Gets the shared context.
        /// </summary>
        BlogDomainContext Current { get; }
    }
}
