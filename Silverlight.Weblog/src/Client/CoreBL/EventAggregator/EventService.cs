using System;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;

namespace Silverlight.Weblog.Client.CoreBL.EventAggregator
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Generic event service for wrapping a CompositePresentationEvent.
    /// </summary>
    /// <typeparam name="T">The Composition event type.</typeparam>
    [SuppressMessage("Microsoft.Maintainability", "CA1005:AvoidExcessiveParametersOnGenericTypes", Justification = "This generic signature is required for publishing generic events."),
    SuppressMessage("Microsoft.Usage", "CA2207:InitializeValueTypeStaticFieldsInline", Justification = "Explicit sstatic constructor not required in this case"),
    SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "This class has a static constructor defined to test the generic param is a CompositePresentationEvent.")]
    public class EventService<T>
    {
        /// <summary>
        /// Gets or sets the event aggregator.
        /// </summary>
        /// <value>The event aggregator.</value>
        [Dependency]
        public static IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventService&lt;T&gt;"/> class.
        /// </summary>
        /// <remarks>
        /// Type checks the generic param.
        /// </remarks>
        public EventService()
        {
            // Walks up the base-type chain looking for any closed CompositePresentationEvent<>.
            // For example, EventService<NavigateToBlogPostEvent> passes through
            // CompositePresentationEvent<BlogPost>, while EventService<string> reaches object,
            // then null, and throws.
            var type = typeof(T);
            while (type != null && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(CompositePresentationEvent<>)))
            {
                type = type.BaseType;
            }
            if(type == null)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Subscribes to the specified event.
        /// </summary>
        /// <typeparam name="T0">The Composition event type.</typeparam>
        /// <typeparam name="TPayload">The payload type.</typeparam>
        /// <param name="callback">The callback.</param>
        public static void Subscribe<T0, TPayload>(Action<TPayload> callback) where T0 : CompositePresentationEvent<TPayload>
        {
            // Statics of a generic type are separate for each closed type, so EventAggregator must
            // be set on this exact EventService<T> before any static call, or this line throws
            // NullReferenceException.
            var eventMessage = EventAggregator.GetEvent<T0>();
            eventMessage.Subscribe(callback);
        }

        /// <summary>
        /// Unsubscribes the specified event.
        /// </summary>
        /// <typeparam name="T0">The Composition event type.</typeparam>
        /// <typeparam name="TPayload">The payload type.</typeparam>
        /// <param name="callback">The callback.</param>
        public static void Unsubscribe<T0, TPayload>(Action<TPayload> callback) where T0 : CompositePresentationEvent<TPayload>
        {
            var eventMessage = EventAggregator.GetEvent<T0>();
            // Removal matches by delegate, so pass the same method that was subscribed. A
            // different delegate matches nothing and removes nothing.
            eventMessage.Unsubscribe(callback);
        }

        /// <summary>
        /// Publishes the specified event.
        /// </summary>
        /// <typeparam name="T0">The Composition event type.</typeparam>
        /// <typeparam name="TPayload">The payload type.</typeparam>
        /// <param name="payload">The payload.</param>
        public static void Publish<T0, TPayload>(TPayload payload) where T0 : CompositePresentationEvent<TPayload>
        {
            var eventMessage = EventAggregator.GetEvent<T0>();
            // With Prism's default thread option, subscribers run synchronously on the publishing
            // thread before this returns.
            eventMessage.Publish(payload);
        }
    }
}
