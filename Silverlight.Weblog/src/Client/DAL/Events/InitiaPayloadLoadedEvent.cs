namespace Silverlight.Weblog.Client.DAL.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;
    using Server.DAL;
    /// <summary>
    /// The initial paloyd loaded event.
    /// </summary>
    public class InitiaPayloadLoadedEvent : CompositePresentationEvent<User>
    {
    }
}
