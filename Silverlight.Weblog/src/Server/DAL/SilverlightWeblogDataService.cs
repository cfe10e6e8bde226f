/*
 * Defines the client-side entities of a weblog (posts, categories, reader comments and rows that
 * link posts to categories) as RIA entities whose scalar members travel by data contract. Every
 * scalar setter follows the same steps: skip if the value is unchanged, validate, raise the
 * changing notice, store, then raise the changed notice. Each relationship is held twice: as a
 * serialized foreign-key ID, and as an EntityRef or EntityCollection that is not serialized and is
 * rebuilt by filter methods that compare IDs. Reference setters keep both ends in step: they clear
 * the old link, update the key, set the new link and join the new parent's collection.
 */
namespace Silverlight.Weblog.Server.DAL
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Ria;
    using System.Windows.Ria.Data;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Represents a Blog post
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Silverlight.Weblog.Server.DAL")]
    public sealed partial class BlogPost : Entity
    {    
        /// <summary>
        /// The navigation holders (_comments, _postCategories, _user) stay null until their
        /// property getters first run. The plain key and text fields are what the data contract
        /// carries, through their properties.
        /// </summary>
        private EntityCollection<Comment> _comments;
        private System.Nullable<System.DateTime> _dateCreated;
        private string _hTML;
        private int _id;
        private string _permlink;
        private EntityCollection<PostCategory> _postCategories;
        private string _title;
        /// <summary>
        /// _user is created by the User getter. The User setter reads this.User before it assigns
        /// _user.Entity, and that read is what creates the holder.
        /// </summary>
        private EntityRef<User> _user;
        private System.Nullable<int> _userID;


        #region Extensibility Method Definitions

        /// <summary>
        /// This method is invoked from the constructor once initialization is complete and
        /// can be used for further object setup.
        /// </summary>
        partial void OnCreated();

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="BlogPost"/> class.
        /// </summary>
        public BlogPost()
        {
            // If no other part of this partial class implements OnCreated, this call does nothing.
            this.OnCreated();
        }


        /// <summary>
        /// Pairs this post's ID with each comment's PostID. The property has XmlIgnore and no
        /// DataMember, so it is not serialized; its contents come from loaded comments that pass
        /// FilterComments.
        /// </summary>
        [Association("BlogPost_Comment", "ID", "PostID")]
        [XmlIgnore()]
        public EntityCollection<Comment> Comments
        {
            get
            {
                if ((this._comments == null))
                {
                    // Built on first access with this post as owner. FilterComments decides which
                    // comments belong. AttachComments and DetachComments are the add and remove
                    // callbacks, and they set or clear the comment's BlogPost reference.
                    this._comments = new EntityCollection<Comment>(this, "Comments", this.FilterComments, this.AttachComments, this.DetachComments);
                }
                return this._comments;
            }
        }

        [DataMember()]
        public System.Nullable<System.DateTime> DateCreated
        {
            get
            {
                return this._dateCreated;
            }
            set
            {
                // The lifted != on a nullable DateTime treats two nulls as equal, so assigning
                // null again raises no notifications and skips validation.
                if ((this._dateCreated != value))
                {
                    // Validation sees the incoming value while the field still holds the old one,
                    // before any changing or changed notice is raised.
                    this.ValidateProperty("DateCreated", value);
                    this.RaiseDataMemberChanging("DateCreated");
                    this._dateCreated = value;
                    this.RaiseDataMemberChanged("DateCreated");
                }
            }
        }

        [DataMember()]
        public string HTML
        {
            get
            {
                return this._hTML;
            }
            set
            {
                // String != compares text rather than references, so assigning an equal string
                // raises no notifications.
                if ((this._hTML != value))
                {
                    this.ValidateProperty("HTML", value);
                    this.RaiseDataMemberChanging("HTML");
                    this._hTML = value;
                    this.RaiseDataMemberChanged("HTML");
                }
            }
        }

        /// <summary>
        /// ID is the key that GetIdentity returns and that FilterComments and FilterPostCategories
        /// compare against. Changing it changes which loaded children count as this post's.
        /// </summary>
        [Key()]
        [DataMember()]
        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
                if ((this._id != value))
                {
                    this.ValidateProperty("ID", value);
                    this.RaiseDataMemberChanging("ID");
                    this._id = value;
                    this.RaiseDataMemberChanged("ID");
                }
            }
        }

        /// <summary>
        /// The 300-character StringLength rule is checked by ValidateProperty in the setter below
        /// when a new Permlink is assigned.
        /// </summary>
        [DataMember()]
        [StringLength(300)]
        public string Permlink
        {
            get
            {
                return this._permlink;
            }
            set
            {
                if ((this._permlink != value))
                {
                    this.ValidateProperty("Permlink", value);
                    this.RaiseDataMemberChanging("Permlink");
                    this._permlink = value;
                    this.RaiseDataMemberChanged("Permlink");
                }
            }
        }

        /// <summary>
        /// Lists the PostCategory rows whose PostID equals this post's ID. Like Comments, it is not
        /// serialized and is rebuilt from loaded rows by FilterPostCategories.
        /// </summary>
        [Association("BlogPost_PostCategory", "ID", "PostID")]
        [XmlIgnore()]
        public EntityCollection<PostCategory> PostCategories
        {
            get
            {
                if ((this._postCategories == null))
                {
                    this._postCategories = new EntityCollection<PostCategory>(this, "PostCategories", this.FilterPostCategories, this.AttachPostCategories, this.DetachPostCategories);
                }
                return this._postCategories;
            }
        }

        [DataMember()]
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                if ((this._title != value))
                {
                    this.ValidateProperty("Title", value);
                    this.RaiseDataMemberChanging("Title");
                    this._title = value;
                    this.RaiseDataMemberChanged("Title");
                }
            }
        }

        /// <summary>
        /// IsForeignKey marks this side as the holder of the key: UserID here is matched against
        /// User.ID, and only UserID is serialized.
        /// </summary>
        [Association("User_BlogPost", "UserID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public User User
        {
            get
            {
                if ((this._user == null))
                {
                    // FilterUser is handed to the reference so it can pick the loaded User whose
                    // ID equals this post's UserID.
                    this._user = new EntityRef<User>(this, "User", this.FilterUser);
                }
                return this._user.Entity;
            }
            set
            {
                // Reading the property rather than the field also creates _user if needed, and the
                // assignments to _user.Entity below rely on it existing.
                User previousValue = this.User;
                if ((previousValue != value))
                {
                    this.ValidateProperty("User", value);
                    // The reference is cleared before this post is removed from the old user's
                    // Posts. If that removal calls back into this setter with null, User already
                    // reads null, so the nested call sees no change and returns.
                    if ((previousValue != null))
                    {
                        this._user.Entity = null;
                        previousValue.Posts.Remove(this);
                    }
                    // The key follows the reference. A user whose ID is 7 sets UserID to 7.
                    // Clearing the user sets UserID to null, which FilterUser then matches to no
                    // user.
                    if ((value != null))
                    {
                        this.UserID = value.ID;
                    }
                    else
                    {
                        this.UserID = null;
                    }
                    // The reference is set before the add. A nested call back into this setter
                    // with the same user during value.Posts.Add therefore finds no change and
                    // stops.
                    this._user.Entity = value;
                    if ((value != null))
                    {
                        value.Posts.Add(this);
                    }
                    // Only PropertyChanged is raised for the navigation property itself. The
                    // data-member change notices come from the UserID setter called above.
                    this.RaisePropertyChanged("User");
                }
            }
        }

        [DataMember()]
        public System.Nullable<int> UserID
        {
            get
            {
                return this._userID;
            }
            set
            {
                if ((this._userID != value))
                {
                    this.ValidateProperty("UserID", value);
                    this.RaiseDataMemberChanging("UserID");
                    this._userID = value;
                    this.RaiseDataMemberChanged("UserID");
                }
            }
        }

        /// <summary>
        /// Attaches a child Comment to this BlogPost as part
        /// of a fix-up.  This operation can only be invoked by Comment.
        /// </summary>
        /// <param name="entity">Comment to attach</param>
        private void AttachComments(Comment entity)
        {
            // Goes through Comment.BlogPost, which also sets the comment's PostID to this post's
            // ID so FilterComments accepts it. If the comment already points to this post, that
            // setter sees no change and does nothing.
            entity.BlogPost = this;
        }

        /// <summary>
        /// Detaches a child Comment from this BlogPost as part 
        /// of a fix-up.  This operation can only be invoked by Comment.
        /// </summary>
        /// <param name="entity">Comment to detach</param>
        private void DetachComments(Comment entity)
        {
            // Clearing the comment's BlogPost also sets its PostID to null, after which
            // FilterComments no longer matches it.
            entity.BlogPost = null;
        }

        /// <summary>
        /// Determines if the specified Comment is related to this
        /// BlogPost via the BlogPost_Comment association.
        /// </summary>
        /// <param name="entity">Comment to test</param>
        private bool FilterComments(Comment entity)
        {
            // With post ID 5, a comment whose PostID is 5 matches. A comment whose PostID is null
            // never matches, because int == int? is false when the nullable side is null.
            return (entity.PostID == this.ID);
        }

        /// <summary>
        /// Attaches a child PostCategory to this BlogPost as part
        /// of a fix-up.  This operation can only be invoked by PostCategory.
        /// </summary>
        /// <param name="entity">PostCategory to attach</param>
        private void AttachPostCategories(PostCategory entity)
        {
            // Goes through PostCategory.BlogPost, which copies this post's ID into the row's
            // PostID.
            entity.BlogPost = this;
        }

        /// <summary>
        /// Detaches a child PostCategory from this BlogPost as part 
        /// of a fix-up.  This operation can only be invoked by PostCategory.
        /// </summary>
        /// <param name="entity">PostCategory to detach</param>
        private void DetachPostCategories(PostCategory entity)
        {
            // Clearing the row's BlogPost sets its non-nullable PostID to 0, not null.
            entity.BlogPost = null;
        }

        /// <summary>
        /// Determines if the specified PostCategory is related to this
        /// BlogPost via the BlogPost_PostCategory association.
        /// </summary>
        /// <param name="entity">PostCategory to test</param>
        private bool FilterPostCategories(PostCategory entity)
        {
            // Both keys are plain ints here. A row unlinked to 0 matches only a post whose ID is
            // 0.
            return (entity.PostID == this.ID);
        }

        /// <summary>
        /// Determines if the specified User is related to this
        /// BlogPost via the User_BlogPost association.
        /// </summary>
        /// <param name="entity">User to test</param>
        private bool FilterUser(User entity)
        {
            // A post whose UserID is null matches no user, since the lifted comparison with a null
            // side is false.
            return (entity.ID == this.UserID);
        }

        /// <summary>
        /// Returns the boxed key field directly, so identity follows ID: two instances with the
        /// same ID report equal identities.
        /// </summary>
        public override object GetIdentity()
        {
            return this._id;
        }

        /// <summary>
        /// A plain auto-property with no DataMember, so the data contract does not carry it.
        /// Setting it runs no validation and raises no change notifications.
        /// </summary>
        public Boolean IsInitializedByHtmlPayload
        {
			get;
			set;
        }

        /// <summary>
        /// A read-only pass-through of HTML. No notification is raised for DisplayHTML when HTML
        /// changes, so bindings on it are not told of the change by this class.
        /// </summary>
        public String DisplayHTML
        {
			get
			{
				return HTML;
			}
        }
	}
    
    /// <summary>
    /// Represents a Category that can be used to indicate what kind of post this is.
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Silverlight.Weblog.Server.DAL")]
    public sealed partial class Category : Entity
    {    
        /// <summary>
        /// Category refers to itself: _childCategories and _parentCategory both use the
        /// Category_Category association, one from the parent's side and one from the child's.
        /// </summary>
        private EntityCollection<Category> _childCategories;
        private int _id;
        private string _name;
        private EntityRef<Category> _parentCategory;
        private System.Nullable<int> _parentID;
        private EntityCollection<PostCategory> _postCategories;
        private EntityRef<User> _user;
        private System.Nullable<int> _userID;


        #region Extensibility Method Definitions

        /// <summary>
        /// This method is invoked from the constructor once initialization is complete and
        /// can be used for further object setup.
        /// </summary>
        partial void OnCreated();

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="Category"/> class.
        /// </summary>
        public Category()
        {
            // If no other part of this partial class implements OnCreated, this call does nothing.
            this.OnCreated();
        }


        /// <summary>
        /// Lists the categories whose ParentID equals this category's ID, as chosen by
        /// FilterChildCategories. It is not serialized.
        /// </summary>
        [Association("Category_Category", "ID", "ParentID")]
        [XmlIgnore()]
        public EntityCollection<Category> ChildCategories
        {
            get
            {
                if ((this._childCategories == null))
                {
                    // AttachChildCategories and DetachChildCategories set or clear the child's
                    // ParentCategory, which also rewrites the child's ParentID.
                    this._childCategories = new EntityCollection<Category>(this, "ChildCategories", this.FilterChildCategories, this.AttachChildCategories, this.DetachChildCategories);
                }
                return this._childCategories;
            }
        }

        [DataMember()]
        [Key()]
        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
                // An unchanged key skips validation and notification. A new ID changes which
                // children and PostCategory rows pass this category's filters.
                if ((this._id != value))
                {
                    this.ValidateProperty("ID", value);
                    this.RaiseDataMemberChanging("ID");
                    this._id = value;
                    this.RaiseDataMemberChanged("ID");
                }
            }
        }

        /// <summary>
        /// The 128-character StringLength rule is checked in the setter when a new Name is
        /// assigned.
        /// </summary>
        [DataMember()]
        [StringLength(128)]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if ((this._name != value))
                {
                    this.ValidateProperty("Name", value);
                    this.RaiseDataMemberChanging("Name");
                    this._name = value;
                    this.RaiseDataMemberChanged("Name");
                }
            }
        }

        /// <summary>
        /// The child side of the self-association. ParentID here is matched against the parent's
        /// ID, and only ParentID is serialized.
        /// </summary>
        [Association("Category_Category", "ParentID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public Category ParentCategory
        {
            get
            {
                if ((this._parentCategory == null))
                {
                    this._parentCategory = new EntityRef<Category>(this, "ParentCategory", this.FilterParentCategory);
                }
                return this._parentCategory.Entity;
            }
            set
            {
                // The read through the getter creates _parentCategory if needed before the
                // assignments below use it.
                Category previousValue = this.ParentCategory;
                if ((previousValue != value))
                {
                    this.ValidateProperty("ParentCategory", value);
                    // The reference is cleared before leaving the old parent's ChildCategories. If
                    // DetachChildCategories runs during that removal, it assigns null to this
                    // property, finds it already null, and returns.
                    if ((previousValue != null))
                    {
                        this._parentCategory.Entity = null;
                        previousValue.ChildCategories.Remove(this);
                    }
                    if ((value != null))
                    {
                        // With a parent whose ID is 3, ParentID becomes 3. With null, ParentID
                        // becomes null, and FilterParentCategory then matches no category.
                        this.ParentID = value.ID;
                    }
                    else
                    {
                        this.ParentID = null;
                    }
                    // The reference is set before joining value.ChildCategories. If
                    // AttachChildCategories runs during the add, it assigns the same parent, sees
                    // no change and returns.
                    this._parentCategory.Entity = value;
                    if ((value != null))
                    {
                        value.ChildCategories.Add(this);
                    }
                    this.RaisePropertyChanged("ParentCategory");
                }
            }
        }

        [DataMember()]
        public System.Nullable<int> ParentID
        {
            get
            {
                return this._parentID;
            }
            set
            {
                // The lifted comparison on int? treats null and null as equal, so clearing an
                // already cleared ParentID raises nothing.
                if ((this._parentID != value))
                {
                    this.ValidateProperty("ParentID", value);
                    this.RaiseDataMemberChanging("ParentID");
                    this._parentID = value;
                    this.RaiseDataMemberChanged("ParentID");
                }
            }
        }

        /// <summary>
        /// Lists the PostCategory rows whose CategoryID equals this category's ID, as chosen by
        /// FilterPostCategories.
        /// </summary>
        [Association("Category_PostCategory", "ID", "CategoryID")]
        [XmlIgnore()]
        public EntityCollection<PostCategory> PostCategories
        {
            get
            {
                if ((this._postCategories == null))
                {
                    this._postCategories = new EntityCollection<PostCategory>(this, "PostCategories", this.FilterPostCategories, this.AttachPostCategories, this.DetachPostCategories);
                }
                return this._postCategories;
            }
        }

        /// <summary>
        /// IsForeignKey marks UserID as the serialized key. It is matched against User.ID through
        /// FilterUser.
        /// </summary>
        [Association("User_Category", "UserID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public User User
        {
            get
            {
                if ((this._user == null))
                {
                    this._user = new EntityRef<User>(this, "User", this.FilterUser);
                }
                return this._user.Entity;
            }
            set
            {
                // Same order as BlogPost.User: read the old value, clear the reference, update
                // UserID, set the reference, then join value.Categories.
                User previousValue = this.User;
                if ((previousValue != value))
                {
                    this.ValidateProperty("User", value);
                    if ((previousValue != null))
                    {
                        // Cleared before leaving the old user's Categories, so a call back into
                        // this setter with null finds nothing to change.
                        this._user.Entity = null;
                        previousValue.Categories.Remove(this);
                    }
                    if ((value != null))
                    {
                        this.UserID = value.ID;
                    }
                    else
                    {
                        this.UserID = null;
                    }
                    this._user.Entity = value;
                    if ((value != null))
                    {
                        value.Categories.Add(this);
                    }
                    this.RaisePropertyChanged("User");
                }
            }
        }

        [DataMember()]
        public System.Nullable<int> UserID
        {
            get
            {
                return this._userID;
            }
            set
            {
                if ((this._userID != value))
                {
                    this.ValidateProperty("UserID", value);
                    this.RaiseDataMemberChanging("UserID");
                    this._userID = value;
                    this.RaiseDataMemberChanged("UserID");
                }
            }
        }

        /// <summary>
        /// Attaches a child Category to this Category as part
        /// of a fix-up.  This operation can only be invoked by Category.
        /// </summary>
        /// <param name="entity">Category to attach</param>
        private void AttachChildCategories(Category entity)
        {
            // Goes through the child's ParentCategory setter, which sets the child's ParentID to
            // this category's ID.
            entity.ParentCategory = this;
        }

        /// <summary>
        /// Detaches a child Category from this Category as part 
        /// of a fix-up.  This operation can only be invoked by Category.
        /// </summary>
        /// <param name="entity">Category to detach</param>
        private void DetachChildCategories(Category entity)
        {
            // Clearing the child's parent sets its ParentID to null, so FilterChildCategories
            // stops matching it.
            entity.ParentCategory = null;
        }

        /// <summary>
        /// Determines if the specified Category is related to this
        /// Category via the Category_Category association.
        /// </summary>
        /// <param name="entity">Category to test</param>
        private bool FilterChildCategories(Category entity)
        {
            // With this category's ID 3, a category whose ParentID is 3 matches, and one with a
            // null ParentID matches no parent.
            return (entity.ParentID == this.ID);
        }

        /// <summary>
        /// Determines if the specified Category is related to this
        /// Category via the Category_Category association.
        /// </summary>
        /// <param name="entity">Category to test</param>
        private bool FilterParentCategory(Category entity)
        {
            // Compares the candidate's ID with this category's ParentID. A null ParentID matches
            // no candidate, leaving ParentCategory unset.
            return (entity.ID == this.ParentID);
        }

        /// <summary>
        /// Attaches a child PostCategory to this Category as part
        /// of a fix-up.  This operation can only be invoked by PostCategory.
        /// </summary>
        /// <param name="entity">PostCategory to attach</param>
        private void AttachPostCategories(PostCategory entity)
        {
            // Goes through PostCategory.Category, which copies this category's ID into the row's
            // CategoryID.
            entity.Category = this;
        }

        /// <summary>
        /// Detaches a child PostCategory from this Category as part 
        /// of a fix-up.  This operation can only be invoked by PostCategory.
        /// </summary>
        /// <param name="entity">PostCategory to detach</param>
        private void DetachPostCategories(PostCategory entity)
        {
            // Clearing the row's Category sets its non-nullable CategoryID to 0.
            entity.Category = null;
        }

        /// <summary>
        /// Determines if the specified PostCategory is related to this
        /// Category via the Category_PostCategory association.
        /// </summary>
        /// <param name="entity">PostCategory to test</param>
        private bool FilterPostCategories(PostCategory entity)
        {
            // A row whose CategoryID is 0 after being unlinked matches only a category whose ID is
            // 0.
            return (entity.CategoryID == this.ID);
        }

        /// <summary>
        /// Determines if the specified User is related to this
        /// Category via the User_Category association.
        /// </summary>
        /// <param name="entity">User to test</param>
        private bool FilterUser(User entity)
        {
            // A category whose UserID is null matches no user.
            return (entity.ID == this.UserID);
        }

        /// <summary>
        /// Returns the boxed key field, so identity follows ID, the same member that
        /// FilterChildCategories and FilterPostCategories compare against.
        /// </summary>
        public override object GetIdentity()
        {
            return this._id;
        }
	}
    
    /// <summary>
    /// Represents a comment that a reader of the Blog can add to a BlogPost
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Silverlight.Weblog.Server.DAL")]
    public sealed partial class Comment : Entity
    {    
        /// <summary>
        /// _clearEmailForNewComment and _emailMD5Hash are stored independently. Nothing in this
        /// class derives one from the other.
        /// </summary>
        private EntityRef<BlogPost> _blogPost;
        private EntityCollection<Comment> _childComments;
        private string _clearEmailForNewComment;
        private System.Nullable<System.DateTime> _createdDate;
        private string _emailMD5Hash;
        private string _hTML;
        private int _id;
        private string _name;
        private EntityRef<Comment> _parentComment;
        private System.Nullable<int> _parentID;
        private System.Nullable<int> _postID;
        private string _url;


        #region Extensibility Method Definitions

        /// <summary>
        /// This method is invoked from the constructor once initialization is complete and
        /// can be used for further object setup.
        /// </summary>
        partial void OnCreated();

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="Comment"/> class.
        /// </summary>
        public Comment()
        {
            // If no other part of this partial class implements OnCreated, this call does nothing.
            this.OnCreated();
        }


        /// <summary>
        /// The comment holds the key: PostID is matched against BlogPost.ID, and only PostID is
        /// serialized.
        /// </summary>
        [Association("BlogPost_Comment", "PostID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public BlogPost BlogPost
        {
            get
            {
                if ((this._blogPost == null))
                {
                    this._blogPost = new EntityRef<BlogPost>(this, "BlogPost", this.FilterBlogPost);
                }
                return this._blogPost.Entity;
            }
            set
            {
                // The read through the getter creates _blogPost if needed before the assignments
                // below use it.
                BlogPost previousValue = this.BlogPost;
                if ((previousValue != value))
                {
                    this.ValidateProperty("BlogPost", value);
                    // The reference is cleared before leaving the old post's Comments. If
                    // DetachComments runs during the removal, it assigns null here, finds BlogPost
                    // already null, and returns.
                    if ((previousValue != null))
                    {
                        this._blogPost.Entity = null;
                        previousValue.Comments.Remove(this);
                    }
                    if ((value != null))
                    {
                        // With a post whose ID is 12, PostID becomes 12. With null, PostID becomes
                        // null, so no post's FilterComments accepts this comment.
                        this.PostID = value.ID;
                    }
                    else
                    {
                        this.PostID = null;
                    }
                    // The reference is set before joining value.Comments. If AttachComments runs
                    // during the add, it assigns the same post, sees no change and returns.
                    this._blogPost.Entity = value;
                    if ((value != null))
                    {
                        value.Comments.Add(this);
                    }
                    this.RaisePropertyChanged("BlogPost");
                }
            }
        }

        /// <summary>
        /// Lists replies: comments whose ParentID equals this comment's ID, as chosen by
        /// FilterChildComments.
        /// </summary>
        [Association("Comment_Comment", "ID", "ParentID")]
        [XmlIgnore()]
        public EntityCollection<Comment> ChildComments
        {
            get
            {
                if ((this._childComments == null))
                {
                    this._childComments = new EntityCollection<Comment>(this, "ChildComments", this.FilterChildComments, this.AttachChildComments, this.DetachChildComments);
                }
                return this._childComments;
            }
        }

        /// <summary>
        /// Required makes validation in the setter fail for a null or empty value and report the
        /// message given here.
        /// </summary>
        [DataMember()]
        [Required(ErrorMessage="Please write down your Email.")]
        public string ClearEmailForNewComment
        {
            get
            {
                return this._clearEmailForNewComment;
            }
            set
            {
                if ((this._clearEmailForNewComment != value))
                {
                    this.ValidateProperty("ClearEmailForNewComment", value);
                    this.RaiseDataMemberChanging("ClearEmailForNewComment");
                    this._clearEmailForNewComment = value;
                    this.RaiseDataMemberChanged("ClearEmailForNewComment");
                }
            }
        }

        [DataMember()]
        public System.Nullable<System.DateTime> CreatedDate
        {
            get
            {
                return this._createdDate;
            }
            set
            {
                if ((this._createdDate != value))
                {
                    this.ValidateProperty("CreatedDate", value);
                    this.RaiseDataMemberChanging("CreatedDate");
                    this._createdDate = value;
                    this.RaiseDataMemberChanged("CreatedDate");
                }
            }
        }

        /// <summary>
        /// It carries no validation attributes, so any string, including null, passes the attribute
        /// checks in ValidateProperty.
        /// </summary>
        [DataMember()]
        public string EmailMD5Hash
        {
            get
            {
                return this._emailMD5Hash;
            }
            set
            {
                if ((this._emailMD5Hash != value))
                {
                    this.ValidateProperty("EmailMD5Hash", value);
                    this.RaiseDataMemberChanging("EmailMD5Hash");
                    this._emailMD5Hash = value;
                    this.RaiseDataMemberChanged("EmailMD5Hash");
                }
            }
        }

        /// <summary>
        /// Required makes an empty comment body fail validation with the message given here.
        /// </summary>
        [DataMember()]
        [Required(ErrorMessage="Please write down your Comments.")]
        public string HTML
        {
            get
            {
                return this._hTML;
            }
            set
            {
                if ((this._hTML != value))
                {
                    this.ValidateProperty("HTML", value);
                    this.RaiseDataMemberChanging("HTML");
                    this._hTML = value;
                    this.RaiseDataMemberChanged("HTML");
                }
            }
        }

        [Key()]
        [DataMember()]
        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
                if ((this._id != value))
                {
                    this.ValidateProperty("ID", value);
                    this.RaiseDataMemberChanging("ID");
                    this._id = value;
                    this.RaiseDataMemberChanged("ID");
                }
            }
        }

        /// <summary>
        /// Both rules apply on assignment: a value must be present and at most 256 characters long.
        /// </summary>
        [DataMember()]
        [StringLength(256)]
        [Required(ErrorMessage="Please write down your Name.")]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if ((this._name != value))
                {
                    this.ValidateProperty("Name", value);
                    this.RaiseDataMemberChanging("Name");
                    this._name = value;
                    this.RaiseDataMemberChanged("Name");
                }
            }
        }

        /// <summary>
        /// The reply side of the self-association. ParentID here is matched against the parent
        /// comment's ID.
        /// </summary>
        [Association("Comment_Comment", "ParentID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public Comment ParentComment
        {
            get
            {
                if ((this._parentComment == null))
                {
                    this._parentComment = new EntityRef<Comment>(this, "ParentComment", this.FilterParentComment);
                }
                return this._parentComment.Entity;
            }
            set
            {
                // The getter creates _parentComment if needed. The steps then run in the same
                // order as BlogPost so that nested callbacks return early.
                Comment previousValue = this.ParentComment;
                if ((previousValue != value))
                {
                    this.ValidateProperty("ParentComment", value);
                    if ((previousValue != null))
                    {
                        // The reference is cleared before leaving the old parent's ChildComments.
                        // If DetachChildComments runs, it assigns null here, finds ParentComment
                        // already null, and returns.
                        this._parentComment.Entity = null;
                        previousValue.ChildComments.Remove(this);
                    }
                    if ((value != null))
                    {
                        // With a parent whose ID is 40, ParentID becomes 40. With null, ParentID
                        // becomes null and the comment is no one's reply.
                        this.ParentID = value.ID;
                    }
                    else
                    {
                        this.ParentID = null;
                    }
                    // The reference is set before the add, so if AttachChildComments runs during
                    // it and assigns this same parent, the setter sees no change and stops.
                    this._parentComment.Entity = value;
                    if ((value != null))
                    {
                        value.ChildComments.Add(this);
                    }
                    this.RaisePropertyChanged("ParentComment");
                }
            }
        }

        /// <summary>
        /// A null ParentID means FilterParentComment matches nothing, so the comment has no parent
        /// comment.
        /// </summary>
        [DataMember()]
        public System.Nullable<int> ParentID
        {
            get
            {
                return this._parentID;
            }
            set
            {
                if ((this._parentID != value))
                {
                    this.ValidateProperty("ParentID", value);
                    this.RaiseDataMemberChanging("ParentID");
                    this._parentID = value;
                    this.RaiseDataMemberChanged("ParentID");
                }
            }
        }

        /// <summary>
        /// A nullable key: a comment whose PostID is null belongs to no post's Comments.
        /// </summary>
        [DataMember()]
        public System.Nullable<int> PostID
        {
            get
            {
                return this._postID;
            }
            set
            {
                if ((this._postID != value))
                {
                    this.ValidateProperty("PostID", value);
                    this.RaiseDataMemberChanging("PostID");
                    this._postID = value;
                    this.RaiseDataMemberChanged("PostID");
                }
            }
        }

        /// <summary>
        /// An optional field, limited to 256 characters by the StringLength check in the setter.
        /// </summary>
        [DataMember()]
        [StringLength(256)]
        public string Url
        {
            get
            {
                return this._url;
            }
            set
            {
                if ((this._url != value))
                {
                    this.ValidateProperty("Url", value);
                    this.RaiseDataMemberChanging("Url");
                    this._url = value;
                    this.RaiseDataMemberChanged("Url");
                }
            }
        }

        /// <summary>
        /// Determines if the specified BlogPost is related to this
        /// Comment via the BlogPost_Comment association.
        /// </summary>
        /// <param name="entity">BlogPost to test</param>
        private bool FilterBlogPost(BlogPost entity)
        {
            // Compares the candidate post's ID with this comment's PostID. A null PostID matches
            // no post.
            return (entity.ID == this.PostID);
        }

        /// <summary>
        /// Attaches a child Comment to this Comment as part
        /// of a fix-up.  This operation can only be invoked by Comment.
        /// </summary>
        /// <param name="entity">Comment to attach</param>
        private void AttachChildComments(Comment entity)
        {
            // Goes through the child's ParentComment setter, which sets the child's ParentID to
            // this comment's ID.
            entity.ParentComment = this;
        }

        /// <summary>
        /// Detaches a child Comment from this Comment as part 
        /// of a fix-up.  This operation can only be invoked by Comment.
        /// </summary>
        /// <param name="entity">Comment to detach</param>
        private void DetachChildComments(Comment entity)
        {
            // Clearing the child's parent sets its ParentID to null, so FilterChildComments stops
            // matching it.
            entity.ParentComment = null;
        }

        /// <summary>
        /// Determines if the specified Comment is related to this
        /// Comment via the Comment_Comment association.
        /// </summary>
        /// <param name="entity">Comment to test</param>
        private bool FilterChildComments(Comment entity)
        {
            // With this comment's ID 40, any comment whose ParentID is 40 is a child.
            return (entity.ParentID == this.ID);
        }

        /// <summary>
        /// Determines if the specified Comment is related to this
        /// Comment via the Comment_Comment association.
        /// </summary>
        /// <param name="entity">Comment to test</param>
        private bool FilterParentComment(Comment entity)
        {
            // Compares the candidate's ID with this comment's ParentID. A null ParentID matches no
            // comment.
            return (entity.ID == this.ParentID);
        }

        /// <summary>
        /// Returns the boxed key field, so identity follows ID.
        /// </summary>
        public override object GetIdentity()
        {
            return this._id;
        }
	}
    
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Silverlight.Weblog.Server.DAL")]
    public sealed partial class PostCategory : Entity
    {    
        /// <summary>
        /// A link row between a post and a category. Unlike the nullable keys on the other
        /// entities, both keys are plain ints, so an unlinked row holds 0 rather than null.
        /// </summary>
        private EntityRef<BlogPost> _blogPost;
        private EntityRef<Category> _category;
        private int _categoryID;
        private int _id;
        private int _postID;


        #region Extensibility Method Definitions

        /// <summary>
        /// This method is invoked from the constructor once initialization is complete and
        /// can be used for further object setup.
        /// </summary>
        partial void OnCreated();

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="PostCategory"/> class.
        /// </summary>
        public PostCategory()
        {
            // If no other part of this partial class implements OnCreated, this call does nothing.
            this.OnCreated();
        }


        /// <summary>
        /// The row holds the key: PostID is matched against BlogPost.ID. The row appears in that
        /// post's PostCategories.
        /// </summary>
        [Association("BlogPost_PostCategory", "PostID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public BlogPost BlogPost
        {
            get
            {
                if ((this._blogPost == null))
                {
                    this._blogPost = new EntityRef<BlogPost>(this, "BlogPost", this.FilterBlogPost);
                }
                return this._blogPost.Entity;
            }
            set
            {
                // Reading the getter creates _blogPost before it is used. The steps follow the
                // same clear, rekey, set, add order as the other reference setters.
                BlogPost previousValue = this.BlogPost;
                if ((previousValue != value))
                {
                    this.ValidateProperty("BlogPost", value);
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the removal, so if DetachPostCategories
                        // assigns null here, the nested call sees no change and returns.
                        this._blogPost.Entity = null;
                        previousValue.PostCategories.Remove(this);
                    }
                    if ((value != null))
                    {
                        this.PostID = value.ID;
                    }
                    else
                    {
                        // Because PostID cannot be null, clearing the post stores 0.
                        // FilterBlogPost would then accept only a post whose ID is 0.
                        this.PostID = 0;
                    }
                    // The reference is set before joining value.PostCategories, so if
                    // AttachPostCategories assigns the same post during the add, nothing happens
                    // again.
                    this._blogPost.Entity = value;
                    if ((value != null))
                    {
                        value.PostCategories.Add(this);
                    }
                    this.RaisePropertyChanged("BlogPost");
                }
            }
        }

        [Association("Category_PostCategory", "CategoryID", "ID", IsForeignKey=true)]
        [XmlIgnore()]
        public Category Category
        {
            get
            {
                if ((this._category == null))
                {
                    this._category = new EntityRef<Category>(this, "Category", this.FilterCategory);
                }
                return this._category.Entity;
            }
            set
            {
                // The same sequence as the BlogPost setter above, applied to the category side of
                // the row.
                Category previousValue = this.Category;
                if ((previousValue != value))
                {
                    this.ValidateProperty("Category", value);
                    if ((previousValue != null))
                    {
                        this._category.Entity = null;
                        previousValue.PostCategories.Remove(this);
                    }
                    if ((value != null))
                    {
                        this.CategoryID = value.ID;
                    }
                    else
                    {
                        // Because CategoryID cannot be null, clearing the category stores 0 rather
                        // than null.
                        this.CategoryID = 0;
                    }
                    // The reference is set before joining value.PostCategories, so if
                    // AttachPostCategories on Category runs during the add, it assigns the same
                    // category and returns.
                    this._category.Entity = value;
                    if ((value != null))
                    {
                        value.PostCategories.Add(this);
                    }
                    this.RaisePropertyChanged("Category");
                }
            }
        }

        /// <summary>
        /// Changing CategoryID directly moves the row to the category with that ID as far as
        /// FilterPostCategories on Category is concerned.
        /// </summary>
        [DataMember()]
        public int CategoryID
        {
            get
            {
                return this._categoryID;
            }
            set
            {
                if ((this._categoryID != value))
                {
                    this.ValidateProperty("CategoryID", value);
                    this.RaiseDataMemberChanging("CategoryID");
                    this._categoryID = value;
                    this.RaiseDataMemberChanged("CategoryID");
                }
            }
        }

        [DataMember()]
        [Key()]
        public int ID
        {
            get
            {
                return this._id;
            }
            set
            {
                if ((this._id != value))
                {
                    this.ValidateProperty("ID", value);
                    this.RaiseDataMemberChanging("ID");
                    this._id = value;
                    this.RaiseDataMemberChanged("ID");
                }
            }
        }

        /// <summary>
        /// Changing PostID directly moves the row to the post with that ID as far as
        /// FilterPostCategories on BlogPost is concerned.
        /// </summary>
        [DataMember()]
        public int PostID
        {
            get
            {
                return this._postID;
            }
            set
            {
                if ((this._postID != value))
                {
                    this.ValidateProperty("PostID", value);
                    this.RaiseDataMemberChanging("PostID");
                    this._postID = value;
                    this.RaiseDataMemberChanged("PostID");
                }
            }
        }

        /// <summary>
        /// Determines if the specified BlogPost is related to this
        /// PostCategory via the BlogPost_PostCategory association.
        /// </summary>
        /// <param name="entity">BlogPost to test</param>
        private bool FilterBlogPost(BlogPost entity)
        {
            // Compares the candidate post's ID with this row's PostID. With PostID 5, only the
            // post whose ID is 5 matches.
            return (entity.ID == this.PostID);
        }

        /// <summary>
        /// Determines if the specified Category is related to this
        /// PostCategory via the Category_PostCategory association.
        /// </summary>
        /// <param name="entity">Category to test</param>
        private bool FilterCategory(Category entity)
        {
            // Compares the candidate category's ID with this row's CategoryID. With CategoryID 0
            // after unlinking, only a category whose ID is 0 would match.
            return (entity.ID == this.CategoryID);
        }

        /// <summary>
        /// Returns the boxed key field, so identity follows the row's own ID, not the pair of
        /// PostID and CategoryID.
        /// </summary>
        public override object GetIdentity()
        {
            return this._id;
        }
	}
}
