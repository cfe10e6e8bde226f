namespace Silverlight.Weblog.Client.DAL.Services
{
    using System.Linq;
    using System.Windows.Ria;
    using Weblog.Common.IoC;
    using Events;
    using Interfaces;
    using Microsoft.Practices.Composite.Events;
    using Unity;
    using Server.DAL;

    /// <summary>
    /// Navigates the fragment state for navigating to blog posts.
    /// </summary>
    public class GoToBlogPostService : IGoToBlogPostService
    {
        #region IInitializationService Members
        /// <summary>
        /// Gets or sets the context of the DB.
        /// </summary>
        /// <value>
        /// The DB context container.
        /// </value>
        [Dependency]
        public IDBContextContainer DBContextContainer { get; set; }

        #endregion

        #region IDeepLinkService Members

        /// <summary>
        /// Navigates the fragments to blog post permlink event.
        /// </summary>
        /// <param name="permlink">The permlink.</param>
        public void NavigateToBlogPostPermlinkEvent(string permlink)
        {
            // First looks for the post among data already on the client. Only when this yields
            // null does it go to the server.
            var post = DBContextContainer.Current.Users.Select(u => u.Posts.FirstOrDefault(p => p.Permlink == permlink)).FirstOrDefault();
            if (post != null)
            {
                IoC.Get<IEventAggregator>().GetEvent<GoToBlogPostEvent>().Publish(post);
            }else
            {
                // The server query is asynchronous. An empty result publishes no
                // GoToBlogPostEvent, so nothing navigates for an unknown permlink.
                DBContextContainer.Current.Load(DBContextContainer.Current.GetBlogPostByPermlinkQuery(permlink),
                                    loadOperation =>
                                    {
                                        // Only the first matching post is published.
                                        if (loadOperation.Entities.Any())
                                        {
                                            IoC.Get<IEventAggregator>().GetEvent<GoToBlogPostEvent>().Publish(loadOperation.Entities.First());
                                        }
                                    },null);
            }

            //set the title to a default in case the deep link was to a blog post
            IoC.Get<IEventAggregator>().GetEvent<ChangingTitleEvent>().Publish(string.Empty);

        }

        #endregion
    }
}
