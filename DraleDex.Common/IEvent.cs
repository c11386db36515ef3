namespace DraleDex.Common;

/// <summary>
/// Marker for everything the event aggregator publishes.
/// </summary>
public interface IEvent
{
}
