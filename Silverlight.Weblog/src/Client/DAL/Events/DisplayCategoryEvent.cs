namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;
    using Server.DAL;

    /// <summary>
    /// The display category event.
    /// </summary>
    public class DisplayCategoryEvent : CompositePresentationEvent<Category>
    {
    }
}
