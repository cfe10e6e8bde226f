namespace Silverlight.Weblog.Server.DAL
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using System.Windows.Ria;
    using System.Windows.Ria.Data;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents the owner of a Blog: the user whose posts and categories are shown
    /// </summary>
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Silverlight.Weblog.Server.DAL")]
    public sealed partial class User : Entity
    {
        private EntityCollection<Category> _categories;
        private int _id;
        private EntityCollection<BlogPost> _posts;
        private string _username;


        #region Extensibility Method Definitions

        /// <summary>
        /// This method is invoked from the constructor once initialization is complete and
        /// can be used for further object setup.
        /// </summary>
        partial void OnCreated();

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        public User()
        {
            this.OnCreated();
        }


        [Association("User_Category", "ID", "UserID")]
        [XmlIgnore()]
        public EntityCollection<Category> Categories
        {
            get
            {
                if ((this._categories == null))
                {
                    // A Category belongs here when its UserID equals this ID; attaching sets
                    // Category.User, which writes UserID.
                    this._categories = new EntityCollection<Category>(this, "Categories", this.FilterCategories, this.AttachCategories, this.DetachCategories);
                }
                return this._categories;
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

        [Association("User_BlogPost", "ID", "UserID")]
        [XmlIgnore()]
        public EntityCollection<BlogPost> Posts
        {
            get
            {
                if ((this._posts == null))
                {
                    // A BlogPost belongs here when its UserID equals this ID; attaching sets
                    // BlogPost.User, which writes UserID.
                    this._posts = new EntityCollection<BlogPost>(this, "Posts", this.FilterPosts, this.AttachPosts, this.DetachPosts);
                }
                return this._posts;
            }
        }

        [DataMember()]
        public string Username
        {
            get
            {
                return this._username;
            }
            set
            {
                if ((this._username != value))
                {
                    this.ValidateProperty("Username", value);
                    this.RaiseDataMemberChanging("Username");
                    this._username = value;
                    this.RaiseDataMemberChanged("Username");
                }
            }
        }

        /// <summary>
        /// Attaches a child Category to this User as part
        /// of a fix-up.  This operation can only be invoked by Category.
        /// </summary>
        /// <param name="entity">Category to attach</param>
        private void AttachCategories(Category entity)
        {
            entity.User = this;
        }

        /// <summary>
        /// Detaches a child Category from this User as part
        /// of a fix-up.  This operation can only be invoked by Category.
        /// </summary>
        /// <param name="entity">Category to detach</param>
        private void DetachCategories(Category entity)
        {
            entity.User = null;
        }

        /// <summary>
        /// Determines if the specified Category is related to this
        /// User via the User_Category association.
        /// </summary>
        /// <param name="entity">Category to test</param>
        private bool FilterCategories(Category entity)
        {
            return (entity.UserID == this.ID);
        }

        /// <summary>
        /// Attaches a child BlogPost to this User as part
        /// of a fix-up.  This operation can only be invoked by BlogPost.
        /// </summary>
        /// <param name="entity">BlogPost to attach</param>
        private void AttachPosts(BlogPost entity)
        {
            entity.User = this;
        }

        /// <summary>
        /// Detaches a child BlogPost from this User as part
        /// of a fix-up.  This operation can only be invoked by BlogPost.
        /// </summary>
        /// <param name="entity">BlogPost to detach</param>
        private void DetachPosts(BlogPost entity)
        {
            entity.User = null;
        }

        /// <summary>
        /// Determines if the specified BlogPost is related to this
        /// User via the User_BlogPost association.
        /// </summary>
        /// <param name="entity">BlogPost to test</param>
        private bool FilterPosts(BlogPost entity)
        {
            return (entity.UserID == this.ID);
        }

        public override object GetIdentity()
        {
            return this._id;
        }
    }
}
