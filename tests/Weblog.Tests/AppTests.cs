/*
 * Drives the whole weblog client against an in-process server. Each test resets the server, sets
 * the page address, starts App, records what four events publish, and pumps the dispatcher so that
 * asynchronous loads and submits can finish. Events and Context are resolved through the IoC
 * container on every access, so they only make sense after Start has run App.Start. Load turns the
 * callback-style context load into a plain list by pumping the dispatcher before it returns. The
 * tests then check container wiring, deep links, permalink navigation, comment submission,
 * fragment updates and server queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Ria;
using System.Windows.Ria.Data;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Silverlight.Weblog.Client.DAL.Events;
using Silverlight.Weblog.Client.DAL.Interfaces;
using Silverlight.Weblog.Client.DAL.Services;
using Silverlight.Weblog.Common.IoC;
using Silverlight.Weblog.Server.DAL;
using Silverlight.Weblog.UI;
using Silverlight.Weblog.UI.Web.RiaServices;
using Xunit;

namespace Weblog.Tests
{
    /// <summary>Each test plays the host: a fresh server, the page address, App started, the dispatcher pumped.</summary>
    public class AppTests
    {
        /// <summary>
        /// Collects every payload of the four subscribed events, in the order they arrive; tests
        /// assert on both contents and position.
        /// </summary>
        private readonly List<object> _published = new List<object>();
        private App _app;

        /// <summary>
        /// Not cached, so each test sees whatever the container holds after its own Start.
        /// </summary>
        private IEventAggregator Events
        {
            get { return IoC.Get<IEventAggregator>(); }
        }

        private BlogDomainContext Context
        {
            get { return IoC.Get<IDBContextContainer>().Current; }
        }

        /// <summary>
        /// Order matters here. The server and address are set before App starts so that startup
        /// reads this test's address. Subscriptions come after App.Start because the aggregator
        /// comes from the container it fills.
        /// </summary>
        private void Start(string address)
        {
            BlogDomainService.Start();
            HtmlPage.Document.DocumentUri = new Uri(address);
            _app = new App();
            _app.Start();
            // Anything App publishes synchronously inside Start is not recorded; the deep-link
            // test checks that nothing arrives before the first pump.
            Events.GetEvent<InitiaPayloadLoadedEvent>().Subscribe(_published.Add);
            Events.GetEvent<GoToBlogPostEvent>().Subscribe(_published.Add);
            Events.GetEvent<ChangingTitleEvent>().Subscribe(_published.Add);
            Events.GetEvent<CommentCreatedEvent>().Subscribe(_published.Add);
        }

        /// <summary>
        /// The completion callback only runs during the pump, so without it loaded would still be
        /// null on return.
        /// </summary>
        private List<T> Load<T>(EntityQuery<T> query) where T : Entity
        {
            List<T> loaded = null;
            Context.Load(query, op => loaded = op.Entities.ToList(), null);
            Dispatcher.Current.Pump();
            return loaded;
        }

        [Fact]
        public void StartWiresTheContainerTheServicesAndTheExportedInitializationService()
        {
            Start("http://blog.example/Default.aspx");
            Assert.Same(IoC.Get<IEventAggregator>(), Events);
            Assert.Same(Context, IoC.Get<IBlogDomainContext>());
            // The services are cast to their concrete types to confirm they share the container's
            // single context rather than holding their own.
            Assert.Same(Context, ((CommentService)IoC.Get<ICreate<Comment>>()).DBContextContainer.Current);
            Assert.Same(Context, ((GoToBlogPostService)IoC.Get<IGoToBlogPostService>()).DBContextContainer.Current);
            // The initialization service must appear exactly once among the lifetime objects.
            Assert.Single(_app.ApplicationLifetimeObjects.OfType<NavigationFragmentChangingService>());
            // A home-page event with a null user should write "Home=" with an empty name.
            Events.GetEvent<NavigateToHomePageEvent>().Publish(null);
            Assert.Equal("Home=", _app.Host.NavigationState);
        }

        [Fact]
        public void RiaContextCurrentIsTheStartedOneUntilExit()
        {
            Start("http://blog.example/Default.aspx");
            // Start sets RiaContext.Current to the registered lifetime object, and Stop clears it
            // again.
            Assert.Same(_app.ApplicationLifetimeObjects.OfType<RiaContext>().Single(), RiaContext.Current);
            _app.Stop();
            Assert.Null(RiaContext.Current);
        }

        [Fact]
        public void TheDeepLinkLoadsAndPublishesItsUserWithThePosts()
        {
            // The BlogPost token in the query string starts a load. The author is published only
            // after the pump, with the post and its category attached.
            Start("http://blog.example/Default.aspx?BlogPost=wpf-notes");
            Assert.Empty(_published);
            Dispatcher.Current.Pump();
            User user = (User)_published.Single();
            Assert.Equal("ann", user.Username);
            Assert.Equal("wpf-notes", user.Posts.Single().Permlink);
            Assert.Equal("WPF", user.Categories.Single().Name);
        }

        [Fact]
        public void AnAddressWithoutATokenPublishesNothing()
        {
            // "Home=" carries no user name, so even after a pump nothing is loaded or published.
            Start("http://blog.example/Default.aspx#Home=");
            Dispatcher.Current.Pump();
            Assert.Empty(_published);
            Assert.Empty(Context.Users);
        }

        [Fact]
        public void APermalinkGoesToThePostOnTheClientAtOnce()
        {
            Start("http://blog.example/Default.aspx#Home=bob");
            Dispatcher.Current.Pump();
            // Bob's posts are already loaded, so clearing the list leaves only what the permalink
            // event triggers.
            _published.Clear();
            // The post is already in the context, so everything happens without a pump: first the
            // post, then an empty string, then the fragment switches to the permalink.
            Events.GetEvent<GoToBlogPostPermlinkEvent>().Publish("ria-services-preview");
            BlogPost post = (BlogPost)_published[0];
            Assert.Equal("RIA Services preview", post.Title);
            Assert.Equal("", _published[1]);
            Assert.Equal("BlogPost=ria-services-preview", _app.Host.NavigationState);
        }

        [Fact]
        public void APermalinkOnlyOnTheServerIsLoadedThenPublished()
        {
            Start("http://blog.example/Default.aspx");
            // The post is not loaded yet, so only the empty string is published at once. The post
            // follows after the pump with its author and two comments, and it is the context's
            // only post.
            Events.GetEvent<GoToBlogPostPermlinkEvent>().Publish("hello-silverlight");
            Assert.Equal(new object[] { "" }, _published);
            Dispatcher.Current.Pump();
            BlogPost post = (BlogPost)_published[1];
            Assert.Equal("bob", post.User.Username);
            Assert.Equal(2, post.Comments.Count());
            Assert.Same(post, Context.BlogPosts.Single());
        }

        [Fact]
        public void AnUnknownPermalinkPublishesNoPost()
        {
            Start("http://blog.example/Default.aspx");
            // An unknown permalink still yields the empty string, but no post follows after the
            // pump.
            Events.GetEvent<GoToBlogPostPermlinkEvent>().Publish("no-such-post");
            Dispatcher.Current.Pump();
            Assert.Equal(new object[] { "" }, _published);
        }

        [Fact]
        public void ACommentIsStoredByTheServerThenPublished()
        {
            Start("http://blog.example/Default.aspx#BlogPost=hello-silverlight");
            Dispatcher.Current.Pump();
            BlogPost post = Context.BlogPosts.Single(p => p.Permlink == "hello-silverlight");
            Comment comment = new Comment { Name = "Carl", ClearEmailForNewComment = " Carl@Blog.Example", HTML = "Good read." };
            post.Comments.Add(comment);
            // Create submits asynchronously, so the comment stays New until the pump completes the
            // round trip.
            IoC.Get<ICreate<Comment>>().Create(comment);
            Assert.Equal(EntityState.New, comment.EntityState);
            Dispatcher.Current.Pump();
            Assert.Same(comment, _published.Last());
            // The server assigns ID 3 after the two seeded comments, and fills CreatedDate and
            // EmailMD5Hash; the accepted change returns the state to Unmodified.
            Assert.Equal(3, comment.ID);
            Assert.NotNull(comment.CreatedDate);
            Assert.Equal("ccb40a1a9e8e03acd97f11c5cf3eb836", comment.EmailMD5Hash);
            Assert.Equal(EntityState.Unmodified, comment.EntityState);
            Assert.Equal(3, post.Comments.Count());
            // Reloading from the server shows that the comment was stored, not just kept on the
            // client.
            Assert.Contains(Load(Context.GetCommentsQuery()), c => c.ID == 3 && c.Name == "Carl");
        }

        [Fact]
        public void ARefusedCommentThrowsUnlessCommentServiceMarksTheErrorHandled()
        {
            Start("http://blog.example/Default.aspx");
            // PostID 99 names no post, so the server refuses the submit and the failure surfaces
            // from the pump as an exception.
            Comment orphan = new Comment { Name = "Carl", ClearEmailForNewComment = "c@blog.example", HTML = "Hi", PostID = 99 };
            Context.Comments.Add(orphan);
            IoC.Get<ICreate<Comment>>().Create(orphan);
            Assert.Contains("does not exist", Assert.Throws<InvalidOperationException>(() => Dispatcher.Current.Pump()).Message);

            // With a second pending comment in the set, the same Create fails without throwing,
            // and neither comment leaves New.
            Context.Comments.Add(new Comment { Name = "Dora", ClearEmailForNewComment = "d@blog.example", HTML = "Hi", PostID = 98 });
            IoC.Get<ICreate<Comment>>().Create(orphan);
            Dispatcher.Current.Pump();
            Assert.All(Context.Comments, c => Assert.Equal(EntityState.New, c.EntityState));
        }

        [Fact]
        public void NavigationEventsWriteTheFragmentUntilTheServiceStops()
        {
            Start("http://blog.example/Default.aspx#Home=bob");
            Dispatcher.Current.Pump();
            User bob = Context.Users.Single();
            // Each navigation event rewrites the whole fragment; category and search events add
            // the user name as a second pair.
            Events.GetEvent<NavigateToBlogPostEvent>().Publish(bob.Posts.First());
            Assert.Equal("BlogPost=hello-silverlight", _app.Host.NavigationState);
            Events.GetEvent<DisplayCategoryEvent>().Publish(bob.Categories.Single(c => c.Name == "RIA"));
            Assert.Equal("Category=RIA&Username=bob", _app.Host.NavigationState);
            Events.GetEvent<SearchTermEvent>().Publish(new SearchEventData("wpf", "bob"));
            Assert.Equal("Search=wpf&Username=bob", _app.Host.NavigationState);
            // Once stopped, the navigation service no longer reacts, so the fragment keeps the
            // last search.
            _app.Stop();
            Events.GetEvent<NavigateToHomePageEvent>().Publish(bob);
            Events.GetEvent<SearchTermEvent>().Publish(new SearchEventData("ria", "bob"));
            Assert.Equal("Search=wpf&Username=bob", _app.Host.NavigationState);
        }

        [Fact]
        public void TheContextQueriesTheServer()
        {
            Start("http://blog.example/Default.aspx");
            // Home-page order comes from the server (2, 3, 1); search and category queries are
            // scoped to one user's posts.
            Assert.Equal(new[] { 2, 3, 1 }, Load(Context.GetHomePageBlogPostsQuery()).Select(p => p.ID));
            Assert.Equal(new[] { 2 }, Load(Context.GetBlogPostSearchQuery("DOMAIN", "bob")).Select(p => p.ID));
            Assert.Empty(Load(Context.GetBlogPostSearchQuery("styles", "bob")));
            Assert.Equal(new[] { 1, 2 }, Load(Context.GetBlogPostsInCategoryQuery("Silverlight", "bob")).Select(p => p.ID));
            Comment comment = Load(Context.GetCommentsQuery()).First();
            // Loaded comments are attached to the context, so the local set now holds both seeded
            // ones.
            Assert.Equal(new[] { 1, 2 }, Context.Comments.Select(c => c.ID));
            comment.HTML = "Edited.";
            Assert.Equal(EntityState.Modified, comment.EntityState);
            BlogPost post = Load(Context.GetBlogPostSetQuery(3)).Single();
            // Loading an entity that is already tracked returns the same instance, not a copy.
            Assert.Same(Context.BlogPosts.Single(p => p.ID == 3), post);
            Assert.Equal("WPF", post.PostCategories.Single().Category.Name);
            // Setting Title on a BlogPost throws and keeps the loaded value, so client-side posts
            // cannot be edited.
            Assert.Throws<InvalidOperationException>(() => post.Title = "Changed");
            Assert.Equal("WPF notes", post.Title);
        }
    }
}
