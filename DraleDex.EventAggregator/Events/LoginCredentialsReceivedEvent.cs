/*
 * The token defaults to an empty string when the publisher leaves it unset.
 */
using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

public class LoginCredentialsReceivedEvent : IEvent
{
    public string CustomToken { get; set; } = string.Empty;
}
