/*
 * Routes events to handlers by the event's compile-time type. Subscribe appends a handler to a
 * per-type list, and Publish looks that list up and calls each handler in order. PublishAndRetain
 * also keeps the latest event per type, which GetLastEvent returns and SubscribeWithCurrentState
 * replays to a new handler. One lock guards every change to the handler lists and every snapshot
 * taken of them.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using DraleDex.Common;
using NLog;

namespace DraleDex.EventAggregator;

public class EventAggregatorImpl : IEventAggregator
{
    private readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Maps typeof(T) to its handlers in subscription order. Duplicate handlers are kept, and a
    /// type's entry is dropped once its list empties.
    /// </summary>
    private readonly ConcurrentDictionary<Type, List<Delegate>> 
        _subscribers = new ConcurrentDictionary<Type, List<Delegate>>();
    
    /// <summary>
    /// Holds only the newest retained event per type, and each PublishAndRetain overwrites it.
    /// </summary>
    private readonly ConcurrentDictionary<Type, IEvent> _retainedEvents = new();
    private readonly System.Threading.Lock _syncRoot = new();

    public void Publish<T>(T eventToPublish) where T : IEvent
    {
        if (eventToPublish == null)
        {
            Logger.Error("Event to publish was null");
            return;
        }

        PublishInternal(eventToPublish, retain: false);
    }

    public void PublishAndRetain<T>(T eventToPublish) where T : IEvent
    {
        if (eventToPublish == null)
        {
            Logger.Error("Event to publish was null");
            return;
        }

        // The event is stored before delivery, so a handler that subscribes with current state
        // during this publish already sees it.
        _retainedEvents[typeof(T)] = eventToPublish;
        PublishInternal(eventToPublish, retain: true);
    }

    private void PublishInternal<T>(T eventToPublish, bool retain) where T : IEvent
    {
        var type = typeof(T);

        // Lookup uses the generic argument, not the runtime type, so an event published as a base
        // type reaches only that base type's handlers.
        if (_subscribers.TryGetValue(type, out var actions))
        {
            List<Delegate> actionsCopy;
            
            using (_syncRoot.EnterScope())
            {
                // Handlers run on this snapshot outside the lock, so a handler may subscribe or
                // unsubscribe without altering the list being iterated.
                actionsCopy = actions.ToList();
            }

            foreach (var subscriberAction in actionsCopy)
            {
                if (subscriberAction is not Action<T> action) continue;
                
                // A throwing handler is logged, and the remaining handlers still run.
                try 
                {
                    action(eventToPublish);
                }
                catch (Exception ex) 
                {
                    // Enhanced diagnostic logging to capture subscriber information
                    Logger.Error(ex, 
                        $"Subscriber exception: Event={typeof(T).Name}, " +
                        $"Subscriber={subscriberAction.Target?.GetType().Name ?? "Unknown"}, " +
                        $"Method={subscriberAction.Method.Name}, " +
                        $"Retained={retain}");
                }
            }
        }
    }

    public void Subscribe<T>(Action<T> action) where T : IEvent
    {
        if (action == null)
        {
            Logger.Error("Event subscriber action was null");
            return;
        }

        var type = typeof(T);

        // List<Delegate> is not thread-safe, so appends share the lock with snapshots and
        // removals.
        using (_syncRoot.EnterScope())
        {
            _subscribers.AddOrUpdate(
                type,
                _ => [action],
                (_, existingActions) =>
                {
                    existingActions.Add(action);
                    return existingActions;
                }
            );
        }
    }

    public void SubscribeWithCurrentState<T>(Action<T> action) where T : IEvent
    {
        if (action == null)
        {
            Logger.Error("Event subscriber action was null");
            return;
        }

        Subscribe(action);

        var type = typeof(T);
        // The subscription happens before the replay, so a publish in between can reach the
        // handler ahead of the retained event.
        if (_retainedEvents.TryGetValue(type, out var last) && last is T lastT)
        {
            try { action(lastT); } catch (Exception ex) 
            { 
                Logger.Debug(ex, "Exception delivering retained event of type " + typeof(T).Name); 
            }
        }
    }

    public T? GetLastEvent<T>() where T : class, IEvent
    {
        return _retainedEvents.TryGetValue(typeof(T), out var evt) 
            ? evt as T : null;
    }

    public void Unsubscribe<T>(Action<T> action) where T : IEvent
    {
        if (action == null)
        {
            Logger.Error("Unsubscriber was null");
            return;
        }

        using (_syncRoot.EnterScope())
        {
            if (_subscribers.TryGetValue(typeof(T), out var actions))
            {
                // Removes one matching occurrence, so a handler subscribed twice needs two
                // unsubscribes.
                actions.Remove(action);
                if (actions.Count == 0)
                    _subscribers.TryRemove(typeof(T), out _);
            }
        }
    }
}
