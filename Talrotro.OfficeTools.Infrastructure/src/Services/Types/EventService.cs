using System;
using System.Collections.Generic;
using System.Linq;

using Extensions = Talrotro.OfficeTools.Infrastructure.Common.Extensions;

namespace Talrotro.OfficeTools.Infrastructure.Services.Types
{
  /// <summary>
  /// Event service implementation.
  /// </summary>
  public class EventService : Contracts.IEventService
  {


    /// <summary>
    /// Initializes a new instance of the <see cref="EventService"/> class.
    /// </summary>
    public EventService()
    {
    }

    /// <summary>
    /// A SortedList keyed on EventInfo orders keys through CompareTo, so lookups depend on that
    /// ordering being consistent.
    /// </summary>
    private readonly IDictionary<EventInfo, List<Extensions.IWeakDelegate>> EventSubscriptions = new SortedList<EventInfo, List<Extensions.IWeakDelegate>>();
    
    /// <summary>
    /// Calls all handlers.
    /// </summary>
    /// <param name="eventID">The event ID.</param>
    /// <param name="sourceID">The source ID.</param>
    /// <param name="parameter">The parameter.</param>
    private void CallAllHandlers(string eventID, string sourceID, object parameter)
    {
      // Handlers are held as weak delegates, and a handler whose target has been collected is
      // dropped here.
      List<Extensions.IWeakDelegate> eventHandlerList = null;
      if (!this.EventSubscriptions.TryGetValue(new EventInfo(eventID, sourceID), out eventHandlerList))
      {
        return;
      }

      var unSubscriptions = new List<Extensions.IWeakDelegate>();
      
      // The loop runs over a copy, so a handler may subscribe or unsubscribe while it is called.
      // Removals are collected first and applied after the loop.
      foreach (var eventHandler in eventHandlerList.ToArray())
      {
        // Invoke returning false is taken to mean the handler can no longer be called, so it is
        // queued for removal.
        var needsUnsubscribe = !eventHandler.Invoke(parameter);

        if (needsUnsubscribe)
        {
          unSubscriptions.Add(eventHandler);
        }
      }

      Unsubscribe(eventID, sourceID, unSubscriptions, eventHandlerList);
    }

    /// <summary>
    /// Unsubscribes the event handler.
    /// </summary>
    /// <param name="eventID">The event ID.</param>
    /// <param name="sourceID">The source ID.</param>
    /// <param name="unSubscriptions">The list of handlers to unsubscribe.</param>
    /// <param name="subscriptions">The list of current subscriptions.</param>
    private void Unsubscribe(string eventID, string sourceID, IEnumerable<Extensions.IWeakDelegate> unSubscriptions, IList<Talrotro.OfficeTools.Infrastructure.Common.Extensions.IWeakDelegate> subscriptions)
    {
      foreach (var eventHandler in  unSubscriptions)
      {
        subscriptions.Remove(eventHandler);
      }

      // A key whose list becomes empty is removed, so the dictionary does not keep dead keys.
      if (subscriptions.Count == 0)
      {
        var eventInfo = new EventInfo(eventID, sourceID);
        this.EventSubscriptions.Remove(eventInfo);
      }
    }

    /// <summary>
    /// Publishes an event.
    /// </summary>
    /// <param name="eventID">The event ID.</param>
    /// <param name="sourceID">The source ID.</param>
    /// <param name="parameter">The parameter.</param>
    public void PublishEvent(string eventID, string sourceID, object parameter)
    {
      // Handlers for the specific source run first, then handlers subscribed with no source, which
      // receive the event from every source.
      this.CallAllHandlers(eventID, sourceID, parameter);
      // When there is no source ID, the first call already reached the source-less handlers, so
      // they are not called twice.
      if (string.IsNullOrEmpty(sourceID))
      {
        return;
      }

      this.CallAllHandlers(eventID, null, parameter);
    }

    /// <summary>
    /// Subscribes the specified event handler.
    /// </summary>
    /// <param name="eventID">The event ID.</param>
    /// <param name="sourceID">The source ID.</param>
    /// <param name="eventHandler">The event handler.</param>
    public void Subscribe(string eventID, string sourceID, Action<object> eventHandler)
    {
      var eventInfo = new EventInfo(eventID, sourceID);
      List<Extensions.IWeakDelegate> eventHandlerList = null;
      if (!this.EventSubscriptions.TryGetValue(eventInfo, out eventHandlerList))
      {
        eventHandlerList = new List<Extensions.IWeakDelegate>();
        this.EventSubscriptions[eventInfo] = eventHandlerList;
      }

      // Only a weak reference is kept, so the subscription does not keep the subscriber alive.
      var weakDelegate = Extensions.Extensions.ToWeakDelegate(eventHandler);
      eventHandlerList.Add(weakDelegate);
    }

    /// <summary>
    /// Unsubscribes the specified event handler.
    /// </summary>
    /// <param name="eventID">The event ID.</param>
    /// <param name="sourceID">The source ID.</param>
    /// <param name="eventHandler">The event handler.</param>
    public void Unsubscribe(string eventID, string sourceID, Action<object> eventHandler)
    {
      var eventInfo = new EventInfo(eventID, sourceID);
      List<Extensions.IWeakDelegate> eventHandlerList = null;
      if (!this.EventSubscriptions.TryGetValue(eventInfo, out eventHandlerList))
      {
        return;
      }

      // Entries that can no longer be invoked are removed as well, pruning dead handlers during an
      // explicit unsubscribe.
      var unSubscriptions = eventHandlerList
        .Where(weak => weak.Equals(eventHandler) || !weak.CanInvoke())
        .ToList();

      this.Unsubscribe(eventID, sourceID, unSubscriptions, eventHandlerList);
    }

    /// <summary>
    /// Key for one event and source. A null or empty source ID is stored as empty, so both map to
    /// the same key.
    /// </summary>
    private class EventInfo : IComparable<EventInfo>, IComparable, IEquatable<EventInfo>
    {
      public readonly string EventID;
      public readonly string SourceID;

      public EventInfo(string eventID, string sourceID)
      {
        // An empty event ID is rejected as well as a null one.
        if (string.IsNullOrEmpty(eventID))
        {
          throw new ArgumentNullException("eventID");
        }

        this.EventID = eventID;
        this.SourceID = string.IsNullOrEmpty(sourceID) ? string.Empty : sourceID;
      }

      public virtual int CompareTo(EventInfo other)
      {
        if (other == null)
        {
          throw new ArgumentNullException("other");
        }

        int compare = Extensions.Extensions.Compare(this.EventID, other.EventID);
        // Ordered by event ID first, then by source ID.
        return (compare == 0) ? Extensions.Extensions.Compare(this.SourceID, other.SourceID) : compare;
      }

      public int CompareTo(object obj)
      {
        // A non-EventInfo argument becomes null, which CompareTo rejects with
        // ArgumentNullException.
        return this.CompareTo(obj as EventInfo);
      }

      public bool Equals(EventInfo other)
      {
        return this.CompareTo(other) == 0;
      }
    }
  }
}
