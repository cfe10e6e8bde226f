namespace Silverlight.Weblog.UI.Web.RiaServices
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Windows.Ria;
    using System.Windows.Ria.Services;


    /// <summary>
    /// The 'BlogDomainContext' class.
    /// </summary>
    public sealed class BlogDomainContext : DomainContext, IBlogDomainContext
    {
        
        /// <summary>
        /// Initializes a new instance of the <see cref="BlogDomainContext"/> class.
        /// </summary>
        public BlogDomainContext() : 
                this(new WebDomainClient<IBlogDomainServiceContract>(new System.Uri("Silverlight-Weblog-UI-Web-RiaServices-BlogDomainService.svc", System.UriKind.Relative)))
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="BlogDomainContext"/> class.
        /// </summary>
        public BlogDomainContext(System.Uri serviceUri) : 
                this(new WebDomainClient<IBlogDomainServiceContract>(serviceUri))
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="BlogDomainContext"/> class.
        /// </summary>
        public BlogDomainContext(DomainClient domainClient) : 
                base(domainClient)
        {
        }
        
        #region Entity Set Properties
        /// <summary>
        /// Gets the set of <see cref="BlogPost"/> entities that can be
        /// queried using this <see cref="BlogDomainContext"/> and that
        /// can be changed using this <see cref="BlogDomainContext"/> then
        /// persisted with the <see cref="DomainContext.SubmitChanges()"/> method.
        /// </summary>
        public EntitySet<global::Silverlight.Weblog.Server.DAL.BlogPost> BlogPosts
        {
            // Returns the client-side cache of posts held by the container. It holds only what
            // earlier loads brought in and never queries the server itself.
            get
            {
                return this.EntityContainer.GetEntitySet<global::Silverlight.Weblog.Server.DAL.BlogPost>();
            }
        }
        
        /// <summary>
        /// Gets the set of <see cref="Comment"/> entities that can be
        /// queried using this <see cref="BlogDomainContext"/> and that
        /// can be changed using this <see cref="BlogDomainContext"/> then
        /// persisted with the <see cref="DomainContext.SubmitChanges()"/> method.
        /// </summary>
        public EntitySet<global::Silverlight.Weblog.Server.DAL.Comment> Comments
        {
            // Comment is the only set that accepts adds and edits, so new comments go into this
            // set before SubmitChanges sends them.
            get
            {
                return this.EntityContainer.GetEntitySet<global::Silverlight.Weblog.Server.DAL.Comment>();
            }
        }
        
        /// <summary>
        /// Gets the set of <see cref="User"/> entities that can be
        /// queried using this <see cref="BlogDomainContext"/> and that
        /// can be changed using this <see cref="BlogDomainContext"/> then
        /// persisted with the <see cref="DomainContext.SubmitChanges()"/> method.
        /// </summary>
        public EntitySet<global::Silverlight.Weblog.Server.DAL.User> Users
        {
            // Users are read-only on the client, so adding, editing or removing one through this
            // set throws.
            get
            {
                return this.EntityContainer.GetEntitySet<global::Silverlight.Weblog.Server.DAL.User>();
            }
        }
        #endregion
        
        #region Invoke Methods
        /// <summary>
        /// Creates a new query which executes the 'GetBlogPostByPermlink'
        /// operation on the server.
        /// </summary>
        public EntityQuery<global::Silverlight.Weblog.Server.DAL.BlogPost> GetBlogPostByPermlinkQuery(string Permlink)
        {
            // The keys are the parameter names of the matching Begin method in
            // IBlogDomainServiceContract and must be spelled the same, including the capital in
            // 'Permlink'.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("Permlink", Permlink);
            // The parameter values are checked against the named method's validation rules on the
            // client, before the query object is built.
            this.ValidateMethod("GetBlogPostByPermlinkQuery", parameters);
            // The last two arguments mark the query as having no side effects and as not
            // composable, so client-side operators can't be appended to it.
            return base.CreateQuery<global::Silverlight.Weblog.Server.DAL.BlogPost>("GetBlogPostByPermlink", parameters, false, false);
        }
        
        /// <summary>
        /// Creates a new query which executes the 'GetBlogPostSearch' operation
        /// on the server.
        /// </summary>
        public EntityQuery<global::Silverlight.Weblog.Server.DAL.BlogPost> GetBlogPostSearchQuery(string SearchTerm, string username)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The key 'username' is lower case because the contract parameter is. Renaming either
            // side breaks the call.
            parameters.Add("SearchTerm", SearchTerm);
            parameters.Add("username", username);
            this.ValidateMethod("GetBlogPostSearchQuery", parameters);
            // This query is composable, so Where, OrderBy, Skip or Take added on the client are
            // sent to the server with it.
            return base.CreateQuery<global::Silverlight.Weblog.Server.DAL.BlogPost>("GetBlogPostSearch", parameters, false, true);
        }
        
        /// <summary>
        /// Creates a new query which executes the 'GetBlogPostSet' operation
        /// on the server.
        /// </summary>
        public EntityQuery<global::Silverlight.Weblog.Server.DAL.BlogPost> GetBlogPostSetQuery(int PrimaryKey)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The key is boxed as an int and must stay an int to match BeginGetBlogPostSet.
            parameters.Add("PrimaryKey", PrimaryKey);
            this.ValidateMethod("GetBlogPostSetQuery", parameters);
            return base.CreateQuery<global::Silverlight.Weblog.Server.DAL.BlogPost>("GetBlogPostSet", parameters, false, true);
        }
        
        /// <summary>
        /// Creates a new query which executes the 'GetBlogPostsInCategory'
        /// operation on the server.
        /// </summary>
        public EntityQuery<global::Silverlight.Weblog.Server.DAL.BlogPost> GetBlogPostsInCategoryQuery(string CategoryName, string username)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("CategoryName", CategoryName);
            parameters.Add("username", username);
            this.ValidateMethod("GetBlogPostsInCategoryQuery", parameters);
            return base.CreateQuery<global::Silverlight.Weblog.Server.DAL.BlogPost>("GetBlogPostsInCategory", parameters, false, true);
        }
        
        /// <summary>
        /// Creates a new query which executes the 'GetComments' operation
        /// on the server.
        /// </summary>
        public EntityQuery<global::Silverlight.Weblog.Server.DAL.Comment> GetCommentsQuery()
        {
            // With no parameters, null is passed in place of an empty dictionary, both here and to
            // CreateQuery.
            this.ValidateMethod("GetCommentsQuery", null);
            return base.CreateQuery<global::Silverlight.Weblog.Server.DAL.Comment>("GetComments", null, false, true);
        }
        
        /// <summary>
        /// Creates a new query which executes the 'GetHomePageBlogPosts'
        /// operation on the server.
        /// </summary>
        public EntityQuery<global::Silverlight.Weblog.Server.DAL.BlogPost> GetHomePageBlogPostsQuery()
        {
            this.ValidateMethod("GetHomePageBlogPostsQuery", null);
            return base.CreateQuery<global::Silverlight.Weblog.Server.DAL.BlogPost>("GetHomePageBlogPosts", null, false, true);
        }
        
        /// <summary>
        /// Creates a new query which executes the 'InitialData' operation
        /// on the server.
        /// </summary>
        public EntityQuery<global::Silverlight.Weblog.Server.DAL.User> InitialDataQuery(System.Uri UriForDataPack)
        {
            // The page address is sent whole, including any query string and fragment, so the
            // deep-link token travels with it.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("UriForDataPack", UriForDataPack);
            this.ValidateMethod("InitialDataQuery", parameters);
            // This operation returns User entities, not posts, and is not composable.
            return base.CreateQuery<global::Silverlight.Weblog.Server.DAL.User>("InitialData", parameters, false, false);
        }
        #endregion

        /// <summary>
        /// Every entity type the client can receive needs a set in this container. Each context
        /// builds its own container here.
        /// </summary>
        protected override EntityContainer CreateEntityContainer()
        {
            return new BlogDomainContextEntityContainer();
        }
        
        /// <summary>
        /// Explicit implementation: reachable only through IBlogDomainContext, and it just forwards
        /// to the base class.
        /// </summary>
        SubmitOperation IBlogDomainContext.SubmitChanges()
        {
            // Sends every pending change in all sets at once, not a single entity. It returns
            // immediately and completes asynchronously.
            return base.SubmitChanges();
        }
        
        /// <summary>
        /// The callback runs when the load finishes. userState is handed back on the LoadOperation
        /// unchanged.
        /// </summary>
        LoadOperation<TEntity> IBlogDomainContext.Load<TEntity>(EntityQuery<TEntity> query, System.Action<LoadOperation<TEntity>> callback, object userState)
        {
            return base.Load<TEntity>(query, callback, userState);
        }
        #region Nested type: BlogDomainContextEntityContainer
        
        /// <summary>
        /// The 'BlogDomainContextEntityContainer' class.
        /// </summary>
        internal sealed class BlogDomainContextEntityContainer : EntityContainer
        {
            
            /// <summary>
            /// These operation flags fix what the client may change. Only Comment allows Add and
            /// Edit, and the None sets reject every change.
            /// </summary>
            public BlogDomainContextEntityContainer()
            {
                this.CreateEntitySet<global::Silverlight.Weblog.Server.DAL.BlogPost>(EntitySetOperations.None);
                // Category and PostCategory have no property on the context, but they still need
                // sets to hold entities of those types that arrive alongside loaded posts.
                this.CreateEntitySet<global::Silverlight.Weblog.Server.DAL.Category>(EntitySetOperations.None);
                this.CreateEntitySet<global::Silverlight.Weblog.Server.DAL.Comment>(EntitySetOperations.Add | EntitySetOperations.Edit);
                this.CreateEntitySet<global::Silverlight.Weblog.Server.DAL.PostCategory>(EntitySetOperations.None);
                this.CreateEntitySet<global::Silverlight.Weblog.Server.DAL.User>(EntitySetOperations.None);
            }
        }
        #endregion
        
        #region Service Contract
        /// <summary>
        /// The 'IBlogDomainServiceContract' interface.
        /// </summary>
        [ServiceContractAttribute()]
        public interface IBlogDomainServiceContract
        {
            
            /// <summary>
            /// Begins an asynchronous call to 'InitialData'.
            /// </summary>
            [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/BlogDomainService/InitialData", ReplyAction="http://tempuri.org/BlogDomainService/InitialDataResponse")]
            [FaultContractAttribute(typeof(DomainServiceFault), Action="http://tempuri.org/BlogDomainService/InitialDataDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            IAsyncResult BeginInitialData(System.Uri UriForDataPack, AsyncCallback callback, object asyncState);

            /// <summary>
            /// Completes an asynchronous call to 'InitialData'.
            /// </summary>
            QueryResult<global::Silverlight.Weblog.Server.DAL.User> EndInitialData(IAsyncResult result);

            /// <summary>
            /// Begins an asynchronous call to 'GetBlogPostSet'.
            /// </summary>
            [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/BlogDomainService/GetBlogPostSet", ReplyAction="http://tempuri.org/BlogDomainService/GetBlogPostSetResponse")]
            [FaultContractAttribute(typeof(DomainServiceFault), Action="http://tempuri.org/BlogDomainService/GetBlogPostSetDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            IAsyncResult BeginGetBlogPostSet(int PrimaryKey, AsyncCallback callback, object asyncState);

            /// <summary>
            /// Completes an asynchronous call to 'GetBlogPostSet'.
            /// </summary>
            QueryResult<global::Silverlight.Weblog.Server.DAL.BlogPost> EndGetBlogPostSet(IAsyncResult result);

            /// <summary>
            /// Begins an asynchronous call to 'GetComments'.
            /// </summary>
            [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/BlogDomainService/GetComments", ReplyAction="http://tempuri.org/BlogDomainService/GetCommentsResponse")]
            [FaultContractAttribute(typeof(DomainServiceFault), Action="http://tempuri.org/BlogDomainService/GetCommentsDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            IAsyncResult BeginGetComments(AsyncCallback callback, object asyncState);

            /// <summary>
            /// Completes an asynchronous call to 'GetComments'.
            /// </summary>
            QueryResult<global::Silverlight.Weblog.Server.DAL.Comment> EndGetComments(IAsyncResult result);

            /// <summary>
            /// Begins an asynchronous call to 'GetBlogPostByPermlink'.
            /// </summary>
            [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/BlogDomainService/GetBlogPostByPermlink", ReplyAction="http://tempuri.org/BlogDomainService/GetBlogPostByPermlinkResponse")]
            [FaultContractAttribute(typeof(DomainServiceFault), Action="http://tempuri.org/BlogDomainService/GetBlogPostByPermlinkDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            IAsyncResult BeginGetBlogPostByPermlink(string Permlink, AsyncCallback callback, object asyncState);

            /// <summary>
            /// Completes an asynchronous call to 'GetBlogPostByPermlink'.
            /// </summary>
            QueryResult<global::Silverlight.Weblog.Server.DAL.BlogPost> EndGetBlogPostByPermlink(IAsyncResult result);

            /// <summary>
            /// Begins an asynchronous call to 'GetHomePageBlogPosts'.
            /// </summary>
            [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/BlogDomainService/GetHomePageBlogPosts", ReplyAction="http://tempuri.org/BlogDomainService/GetHomePageBlogPostsResponse")]
            [FaultContractAttribute(typeof(DomainServiceFault), Action="http://tempuri.org/BlogDomainService/GetHomePageBlogPostsDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            IAsyncResult BeginGetHomePageBlogPosts(AsyncCallback callback, object asyncState);

            /// <summary>
            /// Completes an asynchronous call to 'GetHomePageBlogPosts'.
            /// </summary>
            QueryResult<global::Silverlight.Weblog.Server.DAL.BlogPost> EndGetHomePageBlogPosts(IAsyncResult result);

            /// <summary>
            /// Begins an asynchronous call to 'GetBlogPostSearch'.
            /// </summary>
            [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/BlogDomainService/GetBlogPostSearch", ReplyAction="http://tempuri.org/BlogDomainService/GetBlogPostSearchResponse")]
            [FaultContractAttribute(typeof(DomainServiceFault), Action="http://tempuri.org/BlogDomainService/GetBlogPostSearchDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            IAsyncResult BeginGetBlogPostSearch(string SearchTerm, string username, AsyncCallback callback, object asyncState);

            /// <summary>
            /// Completes an asynchronous call to 'GetBlogPostSearch'.
            /// </summary>
            QueryResult<global::Silverlight.Weblog.Server.DAL.BlogPost> EndGetBlogPostSearch(IAsyncResult result);

            /// <summary>
            /// Begins an asynchronous call to 'GetBlogPostsInCategory'.
            /// </summary>
            [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/BlogDomainService/GetBlogPostsInCategory", ReplyAction="http://tempuri.org/BlogDomainService/GetBlogPostsInCategoryResponse")]
            [FaultContractAttribute(typeof(DomainServiceFault), Action="http://tempuri.org/BlogDomainService/GetBlogPostsInCategoryDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            IAsyncResult BeginGetBlogPostsInCategory(string CategoryName, string username, AsyncCallback callback, object asyncState);

            /// <summary>
            /// Completes an asynchronous call to 'GetBlogPostsInCategory'.
            /// </summary>
            QueryResult<global::Silverlight.Weblog.Server.DAL.BlogPost> EndGetBlogPostsInCategory(IAsyncResult result);

            /// <summary>
            /// Begins an asynchronous call to 'SubmitChanges'.
            /// </summary>
            [OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/BlogDomainService/SubmitChanges", ReplyAction="http://tempuri.org/BlogDomainService/SubmitChangesResponse")]
            [FaultContractAttribute(typeof(DomainServiceFault), Action="http://tempuri.org/BlogDomainService/SubmitChangesDomainServiceFault", Name="DomainServiceFault", Namespace="DomainServices")]
            IAsyncResult BeginSubmitChanges(IEnumerable<ChangeSetEntry> changeSet, AsyncCallback callback, object asyncState);

            /// <summary>
            /// Completes an asynchronous call to 'SubmitChanges'.
            /// </summary>
            IEnumerable<ChangeSetEntry> EndSubmitChanges(IAsyncResult result);
        }
        #endregion
    }
}
