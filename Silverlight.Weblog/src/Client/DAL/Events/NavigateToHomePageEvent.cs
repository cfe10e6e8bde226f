namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;
    using Server.DAL;

    /// <summary>
    /// The navigate to home page event.
    /// </summary>
    public class NavigateToHomePageEvent : CompositePresentationEvent<User>
    {
    }
}
