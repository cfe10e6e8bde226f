/*
 * Turns navigation events from the event aggregator into browser fragments. Initialize subscribes
 * one handler to each of five events, and StopService unsubscribes those same handlers. Each
 * handler builds one "key=value" pair, or two pairs joined by "&", and assigns it to
 * Application.Current.Host.NavigationState. StartService does nothing, so all subscription work
 * happens through Initialize.
 */
namespace Silverlight.Weblog.Client.DAL.Services
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using Weblog.Common.IoC;
    using Microsoft.Practices.Composite.Events;
    using Interfaces;
    using Events;
    using Server.DAL;

    [Export(typeof(IInitializationService))]
    public class NavigationFragmentChangingService : IInitializationService, IApplicationService
    {

        #region IApplicationService Members

        public void StartService(ApplicationServiceContext context)
        {
  
        }

        #endregion

        #region IInitializationService Members

        public void Initialize()
        {
            // The handlers run only after this call, so no fragment changes before Initialize.
            var eventAggragator = IoC.Get<IEventAggregator>();
            eventAggragator.GetEvent<NavigateToBlogPostEvent>().Subscribe(NavigateToBlogPost);
            eventAggragator.GetEvent<GoToBlogPostPermlinkEvent>().Subscribe(NavigateToBlogPostPermlinkEvent);
            eventAggragator.GetEvent<NavigateToHomePageEvent>().Subscribe(NavigateToHomePage);
            eventAggragator.GetEvent<DisplayCategoryEvent>().Subscribe(NavigateToCategory);
            eventAggragator.GetEvent<SearchTermEvent>().Subscribe(NavigateToSearch);
        }

        public void NavigateToSearch(SearchEventData searchData)
        {
            MoveToFragment("Search", searchData.SearchTerm, "Username", searchData.Username);  
        }

        public void NavigateToCategory(Category category)
        {
            // category.User must be loaded; a Category without its User throws here.
            MoveToFragment("Category", category.Name, "Username", category.User.Username);
        }

        /// <summary>
        /// A permlink string and a loaded BlogPost both produce the same "BlogPost=" fragment.
        /// </summary>
        public void NavigateToBlogPostPermlinkEvent(string permlink)
        {
            MoveToFragment("BlogPost", permlink);
        }

        public void NavigateToHomePage(User user)
        {
            // A null user gives "Home=" with an empty value; Username "a b" gives "Home=a%20b".
            MoveToFragment("Home", user!=null? user.Username : string.Empty);
        }

        public void NavigateToBlogPost(BlogPost post)
        {
            MoveToFragment("BlogPost", post.Permlink);
        }

        private void MoveToFragment(string key, string value)
        {
            // Escaping stops "&" or "=" inside a value from splitting pairs; key "BlogPost" and
            // value "my post" give "BlogPost=my%20post".
            Application.Current.Host.NavigationState = string.Format("{0}={1}", key, Uri.EscapeDataString(value));
        }

        private void MoveToFragment(string key, string value, string key2, string value2)
        {
            // Any exception from escaping or from setting the state is swallowed, so search and
            // category handlers never throw from here.
            try
            {
                // Search term "c#" and user "u" give "Search=c%23&Username=u".
                Application.Current.Host.NavigationState = string.Format("{0}={1}&{2}={3}", key, Uri.EscapeDataString(value), key2, Uri.EscapeDataString(value2));
            }
            catch
            {
                
            }

            
        }

        #endregion

        #region IUninitializeService Members

        public void StopService()
        {
            // Unsubscribe matches by handler, so each handler passed here must be the one passed
            // to Subscribe in Initialize.
            var eventAggragator = IoC.Get<IEventAggregator>();
            eventAggragator.GetEvent<NavigateToBlogPostEvent>().Unsubscribe(NavigateToBlogPost);
            eventAggragator.GetEvent<GoToBlogPostPermlinkEvent>().Unsubscribe(NavigateToBlogPostPermlinkEvent);
            eventAggragator.GetEvent<NavigateToHomePageEvent>().Unsubscribe(NavigateToHomePage);
            eventAggragator.GetEvent<DisplayCategoryEvent>().Unsubscribe(NavigateToCategory);
            eventAggragator.GetEvent<SearchTermEvent>().Unsubscribe(NavigateToSearch);
        }

        #endregion
    }
}
