// Stand-in for Prism 6 Events: an event aggregator that delivers payloads to subscribers on the
// publisher's thread, the UI thread captured at construction, or a pool thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    /// <summary>
    /// This token is empty and cannot unsubscribe, unlike Prism's, which is disposable and ends its
    /// subscription.
    /// </summary>
    public class SubscriptionToken
    {
    }

    public class EventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType { SynchronizationContext = uiContext };
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        private readonly List<Tuple<Delegate, ThreadOption>> subscriptions = new List<Tuple<Delegate, ThreadOption>>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption)
        {
            lock (subscriptions) subscriptions.Add(Tuple.Create(action, threadOption));
            return new SubscriptionToken();
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => Equals(s.Item1, action));
        }

        protected void InternalPublish(params object[] arguments)
        {
            List<Tuple<Delegate, ThreadOption>> current;
            lock (subscriptions) current = subscriptions.ToList();
            foreach (var subscription in current)
            {
                Delegate action = subscription.Item1;
                switch (subscription.Item2)
                {
                    case ThreadOption.UIThread when SynchronizationContext != null && SynchronizationContext.Current != SynchronizationContext:
                        SynchronizationContext.Post(_ => action.DynamicInvoke(arguments), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => action.DynamicInvoke(arguments));
                        break;
                    default:
                        action.DynamicInvoke(arguments);
                        break;
                }
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>
        /// keepSubscriberReferenceAlive is ignored, so every subscriber is held strongly until
        /// Unsubscribe. Prism instead holds a weak reference when the flag is false.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
            => InternalSubscribe(action, threadOption);

        public void Unsubscribe(Action<TPayload> action) => InternalUnsubscribe(action);

        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
