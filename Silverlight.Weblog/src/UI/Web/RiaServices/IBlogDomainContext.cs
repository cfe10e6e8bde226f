namespace Silverlight.Weblog.UI.Web.RiaServices
{
    using System;
    using System.Windows.Ria;
    using System.Windows.Ria.Data;

    /// <summary>
    /// The blog domain context as the services use it.
    /// </summary>
    public interface IBlogDomainContext
    {
        /// <summary>
        /// Sends every pending change.
        /// </summary>
        SubmitOperation SubmitChanges();

        /// <summary>
        /// Loads the query's results into the context's sets, then calls back.
        /// </summary>
        LoadOperation<TEntity> Load<TEntity>(EntityQuery<TEntity> query, Action<LoadOperation<TEntity>> callback, object userState) where TEntity : Entity;

        /// <summary>
        /// The start-up payload query for the page address.
        /// </summary>
        EntityQuery<global::Silverlight.Weblog.Server.DAL.User> InitialDataQuery(Uri UriForDataPack);
    }
}
