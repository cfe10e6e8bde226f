namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;
    using Server.DAL;

    /// <summary>
    /// The go to blog post event: shows the blog post.
    /// </summary>
    public class GoToBlogPostEvent : CompositePresentationEvent<BlogPost>
    {
    }
}
