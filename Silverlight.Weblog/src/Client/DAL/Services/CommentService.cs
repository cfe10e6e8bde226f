namespace Silverlight.Weblog.Client.DAL.Services
{
    using System.Linq;
    using System.Windows.Ria;
    using Weblog.Common.IoC;
    using Microsoft.Practices.Composite.Events;
    using Unity;
    using Server.DAL;
    using Interfaces;
    using Events;

    /// <summary>
    /// The comment service for creating blog comments.
    /// </summary>
    public class CommentService : ICreate<Comment>
    {

        #region IComment Members

        /// <summary>
        /// Gets or sets the context of the DB.
        /// </summary>
        /// <value>
        /// The DB context container.
        /// </value>
        [Dependency]
        public IDBContextContainer DBContextContainer { get; set; }

        /// <summary>
        /// Creates the specified comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        public void Create(Comment comment)
        {
            //this call will prevent an exception from throware with this detail: "Cannot add an entity that already exists."
            DBContextContainer.Current.SubmitChanges(submitOperation => 
            {
                // The submit error is marked handled only when every entity in error is a Comment
                // and at least two entities were added. Any other error stays unhandled.
                if (submitOperation.EntitiesInError.All(entity => entity is Comment) && submitOperation.ChangeSet.AddedEntities.Count() >= 2)
                {
                    submitOperation.MarkErrorAsHandled();
                
                }

                // Published once the server has accepted this comment.
                if (!submitOperation.EntitiesInError.Contains(comment))
                {
                    IoC.Get<IEventAggregator>().GetEvent<CommentCreatedEvent>().Publish(comment);
                }

            },comment);
        }

        #endregion
    }
}
