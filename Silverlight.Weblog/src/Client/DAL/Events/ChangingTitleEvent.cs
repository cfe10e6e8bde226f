namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    /// <summary>
    /// The changing title event.
    /// </summary>
    public class ChangingTitleEvent : CompositePresentationEvent<string>
    {
    }
}
