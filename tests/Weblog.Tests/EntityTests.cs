/*
 * Exercises the entity classes without a server. It checks that association properties keep
 * foreign keys and both ends of a relation in step, that validation attributes refuse bad values,
 * and which sets of the client context accept new entities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Ria.Data;
using Silverlight.Weblog.Server.DAL;
using Silverlight.Weblog.UI.Web.RiaServices;
using Xunit;

// The weblog's runtime is one per process (application, dispatcher, container): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Weblog.Tests
{
    public class EntityTests
    {
        [Fact]
        public void AssociationsStayInStepOnBothSides()
        {
            User user = new User { ID = 1, Username = "bob" };
            BlogPost post = new BlogPost { ID = 7 };
            BlogPost other = new BlogPost { ID = 8 };
            // Setting the reference side and adding to the collection side must give the same
            // result: the key is copied, the back-reference is set, and insertion order is kept.
            post.User = user;
            user.Posts.Add(other);
            Assert.Equal(1, post.UserID);
            Assert.Same(user, other.User);
            Assert.Equal(new[] { post, other }, user.Posts.ToArray());
            // Removing from the collection clears both the reference and the nullable foreign key.
            user.Posts.Remove(post);
            Assert.Null(post.User);
            Assert.Null(post.UserID);
            Assert.Same(other, user.Posts.Single());

            Comment comment = new Comment();
            post.Comments.Add(comment);
            Assert.Same(post, comment.BlogPost);
            Assert.Equal(7, comment.PostID);
            // Reassigning the reference moves the comment out of the old post's collection and
            // into the new one, and updates PostID to 8.
            comment.BlogPost = other;
            Assert.Empty(post.Comments);
            Assert.Same(comment, other.Comments.Single());
            Assert.Equal(8, comment.PostID);

            Category parent = new Category { ID = 3 };
            Category child = new Category { ID = 4 };
            // The self-referencing category hierarchy follows the same rules through ParentID and
            // ChildCategories.
            child.ParentCategory = parent;
            Assert.Equal(3, child.ParentID);
            Assert.Same(child, parent.ChildCategories.Single());
            parent.ChildCategories.Remove(child);
            Assert.Null(child.ParentCategory);
            Assert.Null(child.ParentID);
        }

        [Fact]
        public void ValidationRefusesABadValueAndKeepsTheOldOne()
        {
            Comment comment = new Comment { Name = "Ann" };
            // Each setter validates before storing, and the exception carries the attribute's
            // message; after every refusal Name is still "Ann".
            Assert.Equal("Please write down your Name.", Assert.Throws<ValidationException>(() => comment.Name = null).Message);
            Assert.Equal("The field Name must be a string with a maximum length of 256.", Assert.Throws<ValidationException>(() => comment.Name = new string('x', 257)).Message);
            Assert.Equal("Please write down your Email.", Assert.Throws<ValidationException>(() => comment.ClearEmailForNewComment = "").Message);
            Assert.Equal("Please write down your Comments.", Assert.Throws<ValidationException>(() => comment.HTML = "").Message);
            Assert.Equal("Ann", comment.Name);
        }

        [Fact]
        public void OnlyTheCommentSetTakesNewEntities()
        {
            BlogDomainContext context = new BlogDomainContext();
            // The Users set refuses Add with InvalidOperationException and stays empty, while the
            // Comments set accepts the entity and marks it New.
            Assert.Throws<InvalidOperationException>(() => context.Users.Add(new User { ID = 2 }));
            Assert.Empty(context.Users);
            Comment comment = new Comment { Name = "Ann" };
            context.Comments.Add(comment);
            Assert.Equal(EntityState.New, comment.EntityState);
            Assert.Same(comment, context.Comments.Single());
        }
    }
}
