// Stand-in for Dravevio.Tools.Common.Messaging: the messenger on which the shell, the drive and the views talk.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dravevio.Tools.Common.Messaging
{
    /// <summary>
    /// Publish/subscribe by message type. A handler runs on the synchronization context (e.g. the UI thread) it subscribed on.
    /// </summary>
    public class Messager
    {
        private readonly Dictionary<Type, List<Subscription>> subscriptions = new Dictionary<Type, List<Subscription>>();

        public static Messager Instance { get; } = new Messager();

        public void Subscribe<T>(Action<T> handler)
        {
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(typeof(T), out List<Subscription> list))
                {
                    subscriptions[typeof(T)] = list = new List<Subscription>();
                }

                list.Add(new Subscription(handler));
            }
        }

        /// <summary>
        /// Removes the handler (an equal delegate); nothing happens when it is not subscribed.
        /// </summary>
        public void Unsubscribe<T>(Action<T> handler)
        {
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue(typeof(T), out List<Subscription> list))
                {
                    int index = list.FindIndex(subscription => Equals(subscription.Handler, handler));

                    if (index >= 0)
                    {
                        list.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Calls the handlers of T (those subscribed when Publish starts). A handler whose context is another
        /// thread's gets the call posted to that context; the others are called directly.
        /// </summary>
        public void Publish<T>(T message)
        {
            Subscription[] copy;

            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(typeof(T), out List<Subscription> list))
                {
                    return;
                }

                copy = list.ToArray();
            }

            foreach (Subscription subscription in copy)
            {
                var handler = (Action<T>)subscription.Handler;

                if (subscription.Context != null && subscription.Context != SynchronizationContext.Current
                    && subscription.ThreadId != Thread.CurrentThread.ManagedThreadId)
                {
                    subscription.Context.Post(state => handler(message), null);
                }
                else
                {
                    handler(message);
                }
            }
        }

        private class Subscription
        {
            public Subscription(Delegate handler)
            {
                Handler = handler;
                Context = SynchronizationContext.Current;
                ThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            public Delegate Handler { get; }

            public SynchronizationContext Context { get; }

            public int ThreadId { get; }
        }
    }
}
