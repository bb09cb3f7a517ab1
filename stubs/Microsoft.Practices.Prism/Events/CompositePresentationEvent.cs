// Stand-in for Prism 4 (Microsoft.Practices.Prism.Events): CompositePresentationEvent<T>, an event with a payload that calls its subscribers on Publish.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Events
{
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        /// <summary>
        /// Adds a subscriber. Unless keepSubscriberReferenceAlive is true, only a weak reference to the
        /// subscriber's target is kept, and the subscription ends when that target is collected.
        /// A filter, when given, decides per payload whether the subscriber is called.
        /// </summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
            bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            Subscription subscription = new Subscription
            {
                Action = new DelegateReference(action, keepSubscriberReferenceAlive),
                Filter = filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive),
                ThreadOption = threadOption,
                Dispatcher = threadOption == ThreadOption.UIThread ? UIDispatch.Current() : null
            };
            lock (Subscriptions) Subscriptions.Add(subscription);
            return subscription.Token;
        }

        /// <summary>Calls every live subscriber whose filter accepts the payload.</summary>
        public virtual void Publish(TPayload payload)
        {
            List<Subscription> live = new List<Subscription>();
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => !s.Action.IsAlive || (s.Filter != null && !s.Filter.IsAlive));
                live.AddRange(Subscriptions);
            }
            foreach (Subscription subscription in live)
            {
                Action<TPayload> action = (Action<TPayload>)subscription.Action.Delegate;
                Predicate<TPayload> filter = subscription.Filter == null ? null : (Predicate<TPayload>)subscription.Filter.Delegate;
                if (action == null || (subscription.Filter != null && (filter == null || !filter(payload))))
                    continue;
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(_ => action(payload));
                        break;
                    case ThreadOption.UIThread when subscription.Dispatcher != null:
                        UIDispatch.BeginInvoke(subscription.Dispatcher, () => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        /// <summary>Removes the first subscription of this subscriber.</summary>
        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
            {
                int index = Subscriptions.FindIndex(s => s.Action.RefersTo(subscriber));
                if (index >= 0) Subscriptions.RemoveAt(index);
            }
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (Subscriptions) return Subscriptions.Exists(s => s.Action.RefersTo(subscriber));
        }
    }

    /// <summary>A delegate held strongly, or through a weak reference to its target.</summary>
    internal sealed class DelegateReference
    {
        private readonly Delegate strong;
        private readonly WeakReference target;
        private readonly MethodInfo method;
        private readonly Type delegateType;

        public DelegateReference(Delegate value, bool keepAlive)
        {
            if (keepAlive || value.Target == null)
            {
                strong = value;
                return;
            }
            target = new WeakReference(value.Target);
            method = value.Method;
            delegateType = value.GetType();
        }

        public bool IsAlive => strong != null || target.IsAlive;

        /// <summary>The delegate, or null once its target has been collected.</summary>
        public Delegate Delegate
        {
            get
            {
                if (strong != null) return strong;
                object instance = target.Target;
                return instance == null ? null : Delegate.CreateDelegate(delegateType, instance, method);
            }
        }

        public bool RefersTo(Delegate other)
        {
            if (other == null) return false;
            if (strong != null) return strong.Equals(other);
            return method == other.Method && ReferenceEquals(target.Target, other.Target);
        }
    }

    /// <summary>
    /// The dispatcher calls, kept apart so that code that never uses ThreadOption.UIThread does not touch
    /// WPF types. The application's dispatcher is preferred, then the subscribing thread's; Application is
    /// only looked at once PresentationFramework is loaded, so that this also runs where WPF is missing.
    /// </summary>
    internal static class UIDispatch
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Current()
        {
            bool wpfLoaded = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
            return (wpfLoaded ? ApplicationDispatcher() : null) ?? Dispatcher.FromThread(Thread.CurrentThread);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher()
        {
            return Application.Current?.Dispatcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BeginInvoke(object dispatcher, Action action)
        {
            ((Dispatcher)dispatcher).BeginInvoke(action);
        }
    }
}
