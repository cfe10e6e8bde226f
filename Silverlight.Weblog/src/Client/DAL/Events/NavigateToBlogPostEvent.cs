namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;
    using Server.DAL;

    /// <summary>
    /// The navigate to blog posts event.
    /// </summary>
    public class NavigateToBlogPostEvent : CompositePresentationEvent<BlogPost>
    {
    }
}
