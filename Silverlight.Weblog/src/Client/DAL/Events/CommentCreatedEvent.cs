namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;
    using Server.DAL;

    /// <summary>
    /// The comment created event.
    /// </summary>
    public class CommentCreatedEvent : CompositePresentationEvent<Comment>
    {
    }
}
