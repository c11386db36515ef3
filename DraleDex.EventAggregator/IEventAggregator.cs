/*
 * Declares the event hub contract: publish, optionally retaining the latest event per type;
 * subscribe, optionally replaying that event; unsubscribe; and read the retained event.
 */
using DraleDex.Common;

namespace DraleDex.EventAggregator
{
    public interface IEventAggregator
    {
        void Publish<T>(T eventToPublish) where T : IEvent;
        void PublishAndRetain<T>(T eventToPublish) where T : IEvent;
        void Subscribe<T>(Action<T> action) where T : IEvent;
        void SubscribeWithCurrentState<T>(Action<T> action) where T : IEvent;
        void Unsubscribe<T>(Action<T> action) where T : IEvent;
        T? GetLastEvent<T>() where T : class, IEvent;
    }
}
