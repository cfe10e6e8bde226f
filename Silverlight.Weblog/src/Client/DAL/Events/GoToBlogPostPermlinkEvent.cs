namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    /// <summary>
    /// The GoTo blog post permlink event.  Used to load the blog post from the server if the user
    /// selects load from the deep link.
    /// </summary>
    public class GoToBlogPostPermlinkEvent : CompositePresentationEvent<string>
    {
    }
}
