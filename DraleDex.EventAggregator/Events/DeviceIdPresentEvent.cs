using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

/// <summary>
/// Event indicating whether a device ID is present in the environment.
/// </summary>
/// <param name="Received">True if the device ID is present, false otherwise.</param>
public record DeviceIdPresentEvent(bool Received) : IEvent;
