using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

/// <summary>
/// Event notifying that the Privacy Policy Banner for August 2026 has been accepted by the user.
/// </summary>
public class PrivacyPolicyBannerAug2026AcceptedEvent : IEvent;
