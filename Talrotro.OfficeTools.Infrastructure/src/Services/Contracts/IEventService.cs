using System;

namespace Talrotro.OfficeTools.Infrastructure.Services.Contracts
{
    /// <summary>
    /// This interface represents the event service for a PowerTools add-in.
    /// </summary>
    public interface IEventService
    {
        /// <summary>
        /// Publishes an event in the given PowerTools add-in context.
        /// </summary>
        /// <param name="eventID">Identifier of the event to publish</param>
        /// <param name="sourceID">Identifier of the source publishing the event</param>
        /// <param name="parameter">Optional parameter to the event.</param>
        void PublishEvent(string eventID, string sourceID, Object parameter);

        /// <summary>
        /// Subscribes to a particular pubished event within the context of
        /// a PowerTools add-in.
        /// </summary>
        /// <param name="eventID">Identifier of the event to subscrbe for</param>
        /// <param name="sourceID">Identifier of the source publishing the event</param>
        void Subscribe(string eventID, string sourceID, Action<Object> eventHandler);

        /// <summary>
        /// Unsubscribes from a particular event.
        /// </summary>
        /// <param name="eventID">Identifier of the event to subscrbe for</param>
        /// <param name="sourceID">Identifier of the source publishing for the event</param>
        void Unsubscribe(string eventID, string sourceID, Action<Object> eventHandler);
    }
}
