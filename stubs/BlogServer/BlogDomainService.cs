// Stand-in for the weblog's server, the BlogDomainService behind BlogDomainContext: it answers every operation
// of BlogDomainContext.IBlogDomainServiceContract over the rows of BlogData.xml (shipped beside it), stores
// new comments, and registers itself with the RIA stand-in's WebDomainClient for the context's address.
// Operations complete at once, calling back before Begin returns.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Ria.Data;
using System.Windows.Ria.Services;
using System.Xml.Linq;
using Silverlight.Weblog.Server.DAL;

namespace Silverlight.Weblog.UI.Web.RiaServices
{
    public class BlogDomainService : BlogDomainContext.IBlogDomainServiceContract
    {
        /// <summary>The address that BlogDomainContext's default constructor calls.</summary>
        public const string Address = "Silverlight-Weblog-UI-Web-RiaServices-BlogDomainService.svc";

        private readonly List<Entity> _rows = new List<Entity>();

        /// <summary>A server over the given data file.</summary>
        public BlogDomainService(string dataFile)
        {
            foreach (XElement row in XDocument.Load(dataFile).Root.Elements())
            {
                Type type = typeof(User).Assembly.GetType(typeof(User).Namespace + "." + row.Name.LocalName, true);
                Entity entity = (Entity)Activator.CreateInstance(type);
                foreach (XAttribute column in row.Attributes())
                {
                    PropertyInfo property = type.GetProperty(column.Name.LocalName);
                    Type valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(entity, Convert.ChangeType(column.Value, valueType, CultureInfo.InvariantCulture), null);
                }
                _rows.Add(entity);
            }
        }

        /// <summary>Starts a server over the data file beside this assembly, answering at Address.</summary>
        public static BlogDomainService Start()
        {
            BlogDomainService service = new BlogDomainService(Path.Combine(Path.GetDirectoryName(typeof(BlogDomainService).Assembly.Location), "BlogData.xml"));
            WebDomainClient<BlogDomainContext.IBlogDomainServiceContract>.RegisterService(new Uri(Address, UriKind.Relative), service);
            return service;
        }

        /// <summary>
        /// The user that the page address's deep-link token names (in its query or fragment), with that
        /// user's posts, categories, links and comments; nothing for an address without a token.
        /// </summary>
        public IAsyncResult BeginInitialData(Uri UriForDataPack, AsyncCallback callback, object asyncState)
        {
            Dictionary<string, string> token = new Dictionary<string, string>();
            if (UriForDataPack != null && UriForDataPack.IsAbsoluteUri)
            {
                foreach (string pair in (UriForDataPack.Query.TrimStart('?') + "&" + UriForDataPack.Fragment.TrimStart('#')).Split('&'))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        token[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts[1]);
                    }
                }
            }
            string username = null;
            if (token.ContainsKey("BlogPost"))
            {
                username = Users.Where(u => Posts.Any(p => p.Permlink == token["BlogPost"] && p.UserID == u.ID)).Select(u => u.Username).FirstOrDefault();
            }
            else if (token.ContainsKey("Home"))
            {
                username = token["Home"];
            }
            else if (token.ContainsKey("Username") && (token.ContainsKey("Category") || token.ContainsKey("Search")))
            {
                username = token["Username"];
            }
            List<User> users = Users.Where(u => username != null && u.Username == username).ToList();
            List<Entity> included = new List<Entity>();
            foreach (User user in users)
            {
                included.AddRange(Related(Posts.Where(p => p.UserID == user.ID)));
                included.AddRange(Categories.Where(c => c.UserID == user.ID && !included.Contains(c)));
            }
            return Done(callback, asyncState, new QueryResult<User> { RootResults = users, IncludedResults = included.Except(users).ToList() });
        }

        public QueryResult<User> EndInitialData(IAsyncResult result)
        {
            return (QueryResult<User>)Value(result);
        }

        public IAsyncResult BeginGetBlogPostSet(int PrimaryKey, AsyncCallback callback, object asyncState)
        {
            return Done(callback, asyncState, PostsResult(Posts.Where(p => p.ID == PrimaryKey)));
        }

        public QueryResult<BlogPost> EndGetBlogPostSet(IAsyncResult result)
        {
            return (QueryResult<BlogPost>)Value(result);
        }

        public IAsyncResult BeginGetComments(AsyncCallback callback, object asyncState)
        {
            return Done(callback, asyncState, new QueryResult<Comment> { RootResults = _rows.OfType<Comment>().ToList() });
        }

        public QueryResult<Comment> EndGetComments(IAsyncResult result)
        {
            return (QueryResult<Comment>)Value(result);
        }

        public IAsyncResult BeginGetBlogPostByPermlink(string Permlink, AsyncCallback callback, object asyncState)
        {
            return Done(callback, asyncState, PostsResult(Posts.Where(p => p.Permlink == Permlink)));
        }

        public QueryResult<BlogPost> EndGetBlogPostByPermlink(IAsyncResult result)
        {
            return (QueryResult<BlogPost>)Value(result);
        }

        /// <summary>Every post, the latest first.</summary>
        public IAsyncResult BeginGetHomePageBlogPosts(AsyncCallback callback, object asyncState)
        {
            return Done(callback, asyncState, PostsResult(Posts.OrderByDescending(p => p.DateCreated)));
        }

        public QueryResult<BlogPost> EndGetHomePageBlogPosts(IAsyncResult result)
        {
            return (QueryResult<BlogPost>)Value(result);
        }

        /// <summary>The user's posts whose title or text holds the term, in any case.</summary>
        public IAsyncResult BeginGetBlogPostSearch(string SearchTerm, string username, AsyncCallback callback, object asyncState)
        {
            return Done(callback, asyncState, PostsResult(PostsOf(username).Where(p =>
                (p.Title ?? string.Empty).IndexOf(SearchTerm, StringComparison.OrdinalIgnoreCase) >= 0 ||
                (p.HTML ?? string.Empty).IndexOf(SearchTerm, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        public QueryResult<BlogPost> EndGetBlogPostSearch(IAsyncResult result)
        {
            return (QueryResult<BlogPost>)Value(result);
        }

        /// <summary>The user's posts linked to the user's category of that name.</summary>
        public IAsyncResult BeginGetBlogPostsInCategory(string CategoryName, string username, AsyncCallback callback, object asyncState)
        {
            List<int> categories = Categories.Where(c => c.Name == CategoryName && Users.Any(u => u.Username == username && u.ID == c.UserID)).Select(c => c.ID).ToList();
            return Done(callback, asyncState, PostsResult(PostsOf(username).Where(p => Links.Any(l => l.PostID == p.ID && categories.Contains(l.CategoryID)))));
        }

        public QueryResult<BlogPost> EndGetBlogPostsInCategory(IAsyncResult result)
        {
            return (QueryResult<BlogPost>)Value(result);
        }

        /// <summary>
        /// Stores each new, valid comment on a known post: assigns its key and CreatedDate, fills EmailMD5Hash
        /// from the clear e-mail (which it does not keep) and returns it. Any other change comes back with errors.
        /// </summary>
        public IAsyncResult BeginSubmitChanges(IEnumerable<ChangeSetEntry> changeSet, AsyncCallback callback, object asyncState)
        {
            List<ChangeSetEntry> results = new List<ChangeSetEntry>();
            foreach (ChangeSetEntry entry in changeSet)
            {
                Comment comment = entry.Entity as Comment;
                List<ValidationResult> invalid = new List<ValidationResult>();
                if (comment == null || entry.Operation != EntityOperationType.Insert)
                {
                    entry.Errors = new[] { "Only new comments can be submitted." };
                }
                else if (!Validator.TryValidateObject(comment, new ValidationContext(comment, null, null), invalid, true))
                {
                    entry.Errors = invalid.Select(r => r.ErrorMessage).ToList();
                }
                else if (!Posts.Any(p => p.ID == comment.PostID))
                {
                    entry.Errors = new[] { "The post to comment on does not exist." };
                }
                else
                {
                    Comment stored = new Comment { PostID = comment.PostID, ParentID = comment.ParentID, Name = comment.Name, HTML = comment.HTML, Url = comment.Url };
                    stored.ID = _rows.OfType<Comment>().Select(c => c.ID).DefaultIfEmpty().Max() + 1;
                    stored.CreatedDate = DateTime.Now;
                    stored.EmailMD5Hash = string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(comment.ClearEmailForNewComment.Trim().ToLowerInvariant())).Select(b => b.ToString("x2")));
                    _rows.Add(stored);
                    entry.Entity = stored;
                }
                results.Add(entry);
            }
            return Done(callback, asyncState, results);
        }

        public IEnumerable<ChangeSetEntry> EndSubmitChanges(IAsyncResult result)
        {
            return (IEnumerable<ChangeSetEntry>)Value(result);
        }

        private IEnumerable<User> Users
        {
            get { return _rows.OfType<User>(); }
        }

        private IEnumerable<BlogPost> Posts
        {
            get { return _rows.OfType<BlogPost>(); }
        }

        private IEnumerable<Category> Categories
        {
            get { return _rows.OfType<Category>(); }
        }

        private IEnumerable<PostCategory> Links
        {
            get { return _rows.OfType<PostCategory>(); }
        }

        private IEnumerable<BlogPost> PostsOf(string username)
        {
            return Posts.Where(p => Users.Any(u => u.Username == username && u.ID == p.UserID));
        }

        /// <summary>The posts with their users, comments, category links and categories included.</summary>
        private QueryResult<BlogPost> PostsResult(IEnumerable<BlogPost> posts)
        {
            List<BlogPost> roots = posts.ToList();
            return new QueryResult<BlogPost> { RootResults = roots, IncludedResults = Users.Where(u => roots.Any(p => p.UserID == u.ID)).Cast<Entity>().Concat(Related(roots)).ToList() };
        }

        private IEnumerable<Entity> Related(IEnumerable<BlogPost> posts)
        {
            List<BlogPost> list = posts.ToList();
            List<PostCategory> links = Links.Where(l => list.Any(p => p.ID == l.PostID)).ToList();
            return list.Cast<Entity>()
                .Concat(_rows.OfType<Comment>().Where(c => list.Any(p => p.ID == c.PostID)))
                .Concat(links)
                .Concat(Categories.Where(c => links.Any(l => l.CategoryID == c.ID)));
        }

        private static IAsyncResult Done(AsyncCallback callback, object asyncState, object value)
        {
            CompletedResult result = new CompletedResult(asyncState, value);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        private static object Value(IAsyncResult result)
        {
            return ((CompletedResult)result).Value;
        }

        private sealed class CompletedResult : IAsyncResult
        {
            public CompletedResult(object asyncState, object value)
            {
                AsyncState = asyncState;
                Value = value;
            }

            public object Value { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
