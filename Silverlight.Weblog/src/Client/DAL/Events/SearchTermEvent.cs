namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    /// <summary>
    /// The search term event.
    /// </summary>
    public class SearchTermEvent : CompositePresentationEvent<SearchEventData>
    {
    }
}
