// Stand-in for Prism 4 (Microsoft.Practices.Prism.Events): the event aggregator, the event base class and the subscription options.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Hands out a single instance per event type, created on first request, so that publishers and
    /// subscribers of one type meet on the same object.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase instance;
                if (!events.TryGetValue(typeof(TEventType), out instance))
                {
                    instance = new TEventType();
                    events.Add(typeof(TEventType), instance);
                }
                return (TEventType)instance;
            }
        }
    }

    /// <summary>Where a subscriber is called when the event is published.</summary>
    public enum ThreadOption
    {
        /// <summary>On the publisher's thread, before Publish returns.</summary>
        PublisherThread,
        /// <summary>Queued to the WPF dispatcher known when subscribing (inline when there was none).</summary>
        UIThread,
        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread
    }

    /// <summary>Identifies one subscription.</summary>
    public sealed class SubscriptionToken
    {
    }

    /// <summary>Holds the subscriptions of one event.</summary>
    public abstract class EventBase
    {
        internal readonly List<Subscription> Subscriptions = new List<Subscription>();

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (Subscriptions) Subscriptions.RemoveAll(s => s.Token == token);
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (Subscriptions) return Subscriptions.Exists(s => s.Token == token);
        }
    }

    internal sealed class Subscription
    {
        public readonly SubscriptionToken Token = new SubscriptionToken();
        public DelegateReference Action;
        public DelegateReference Filter;
        public ThreadOption ThreadOption;
        public object Dispatcher;
    }
}
