/*
 * Drives the weblog client from a console. It starts the in-process server, points the page
 * address at the first argument and starts App, then acts for one command as the pages would. It
 * subscribes to the payload, post-navigation and comment events to print what the client raises.
 * After each step it pumps the dispatcher, so that queued work and callbacks run before their
 * results are read. The post and comment commands share the post captured from GoToBlogPostEvent.
 * Exit code 2 means bad usage, 1 a missing post or a refused or invalid operation, and 0 success.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Ria;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Silverlight.Weblog.Client.DAL.Events;
using Silverlight.Weblog.Client.DAL.Interfaces;
using Silverlight.Weblog.Common.IoC;
using Silverlight.Weblog.Server.DAL;
using Silverlight.Weblog.UI;
using Silverlight.Weblog.UI.Web.RiaServices;

namespace WeblogExample
{
    /// <summary>
    /// Does the Silverlight host's part for the weblog: starts the server stand-in, sets the page address,
    /// starts App, pumps the dispatcher, and calls the application's services as its pages would.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Without a page address there is nothing to start App against, so only the usage text
            // is printed.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: WeblogExample <page address> [post <permlink> | comment <permlink> <name> <email> <text> | search <username> <term> | category <username> <name> | home]");
                return 2;
            }
            // Registered before App starts, so that any call the client makes to the service's
            // address finds a service to answer it.
            BlogDomainService.Start();
            // Set before App starts so that start-up sees it; the server takes the initial
            // payload's user from this address's query or fragment.
            HtmlPage.Document.DocumentUri = new Uri(args[0]);
            App app = new App();
            app.Start();
            IEventAggregator events = IoC.Get<IEventAggregator>();
            BlogDomainContext context = IoC.Get<IDBContextContainer>().Current;
            BlogPost shown = null;
            // Subscribed ahead of the first pump, so that anything the pump runs that publishes
            // these events is printed.
            events.GetEvent<InitiaPayloadLoadedEvent>().Subscribe(user => Console.WriteLine("Payload: user {0}, posts: {1}; categories: {2}",
                user.Username, string.Join(", ", user.Posts.Select(p => p.Permlink)), string.Join(", ", user.Categories.Select(c => c.Name))));
            // The post and comment commands read this capture after pumping to learn which post
            // navigation reached.
            events.GetEvent<GoToBlogPostEvent>().Subscribe(post => shown = post);
            events.GetEvent<CommentCreatedEvent>().Subscribe(c => Console.WriteLine("Comment created by {0}", c.Name));
            Dispatcher.Current.Pump();

            // A missing command becomes empty and matches no branch, so the run only loads the
            // start-up payload and stops.
            string command = args.Length > 1 ? args[1] : string.Empty;
            try
            {
                if (command == "post" || command == "comment")
                {
                    // A link to a post, as the post list pages would raise it.
                    events.GetEvent<GoToBlogPostPermlinkEvent>().Publish(args[2]);
                    Dispatcher.Current.Pump();
                    // Null here means that no GoToBlogPostEvent followed the permlink request.
                    if (shown == null)
                    {
                        Console.WriteLine("No post at {0}", args[2]);
                        return 1;
                    }
                    Console.WriteLine("Post: {0} \"{1}\" by {2}, {3} comment(s)", shown.Permlink, shown.Title, shown.User.Username, shown.Comments.Count());
                    Console.WriteLine("NavigationState: {0}", app.Host.NavigationState);
                }
                // The comment command reaches this point only after the post branch above has set
                // shown.
                if (command == "comment")
                {
                    // The clear e-mail travels with the new comment; the server hashes it into
                    // EmailMD5Hash and does not keep it.
                    Comment comment = new Comment();
                    comment.Name = args[3];
                    comment.ClearEmailForNewComment = args[4];
                    comment.HTML = args[5];
                    // Adding the comment to the post's collection ties it to that post before
                    // Create submits it.
                    shown.Comments.Add(comment);
                    IoC.Get<ICreate<Comment>>().Create(comment);
                    Dispatcher.Current.Pump();
                    // The ID, date and hash printed here are the values the server assigned, read
                    // after the pump has finished the submit.
                    Console.WriteLine("Stored comment #{0} on post {1} by {2} at {3:yyyy-MM-dd HH:mm}, e-mail hash {4}: {5}",
                        comment.ID, comment.PostID, comment.Name, comment.CreatedDate, comment.EmailMD5Hash, comment.HTML);
                }
                else if (command == "search")
                {
                    // SearchEventData takes the term first and the username second, the reverse of
                    // the command line's order.
                    events.GetEvent<SearchTermEvent>().Publish(new SearchEventData(args[3], args[2]));
                    Console.WriteLine("NavigationState: {0}", app.Host.NavigationState);
                    Print(context, context.GetBlogPostSearchQuery(args[3], args[2]));
                }
                else if (command == "category")
                {
                    Print(context, context.GetBlogPostsInCategoryQuery(args[3], args[2]));
                }
                else if (command == "home")
                {
                    Print(context, context.GetHomePageBlogPostsQuery());
                }
            }
            catch (ValidationException e)
            {
                // Refusals from validation attributes, such as those on a new comment, end the run
                // with exit code 1.
                Console.WriteLine("Invalid: {0}", e.Message);
                return 1;
            }
            catch (InvalidOperationException e)
            {
                // Covers refusals such as no service answering at the client's address.
                Console.WriteLine("Refused: {0}", e.Message);
                return 1;
            }
            app.Stop();
            return 0;
        }

        /// <summary>
        /// Prints one line per post: date, permlink and quoted title. The load's callback writes
        /// nothing until the pump below has completed the load.
        /// </summary>
        private static void Print(BlogDomainContext context, EntityQuery<BlogPost> query)
        {
            context.Load(query, op =>
            {
                foreach (BlogPost post in op.Entities)
                {
                    Console.WriteLine("{0:yyyy-MM-dd} {1} \"{2}\"", post.DateCreated, post.Permlink, post.Title);
                }
            }, null);
            Dispatcher.Current.Pump();
        }
    }
}
