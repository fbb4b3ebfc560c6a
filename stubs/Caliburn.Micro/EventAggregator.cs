// Stand-in for Caliburn.Micro's event aggregator: Publish hands a message to every subscriber's IHandle<T>.Handle whose T fits it.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object message);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> handlers = new List<WeakReference>();

        public virtual void Subscribe(object subscriber)
        {
            lock (handlers)
            {
                if (handlers.Any(h => ReferenceEquals(h.Target, subscriber)))
                    return;
                handlers.Add(new WeakReference(subscriber));
            }
        }

        public virtual void Unsubscribe(object subscriber)
        {
            lock (handlers)
                handlers.RemoveAll(h => ReferenceEquals(h.Target, subscriber));
        }

        /// <summary>Delivers the message on the UI thread.</summary>
        public virtual void Publish(object message)
        {
            object[] subscribers;
            lock (handlers)
            {
                handlers.RemoveAll(h => !h.IsAlive);
                subscribers = handlers.Select(h => h.Target).Where(t => t != null).ToArray();
            }
            var messageType = message.GetType();
            Execute.OnUIThread(() =>
            {
                foreach (var subscriber in subscribers)
                {
                    foreach (var handle in subscriber.GetType().GetInterfaces()
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)
                                    && i.GetGenericArguments()[0].IsAssignableFrom(messageType)))
                    {
                        try
                        {
                            handle.GetMethod("Handle").Invoke(subscriber, new[] { message });
                        }
                        catch (TargetInvocationException e)
                        {
                            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                    }
                }
            });
        }
    }
}
