/*
 * Contract for the web-editor bridge: activate it with a process name, window handle and
 * automation components, then receive page, session and payload events.
 */
using System;
using DraleDex.UIAccess.Model;

namespace DraleDex.UIAccess.Bridge;

public interface IWebAppBridgeService
{
    event Action<BridgePayload, string>? PayloadReceived;

    event Action<string>? PageEstablished;

    event Action<string>? SessionStarted;

    event Action<BridgeSessionEndReason, string>? SessionEnded;

    void TryActivate(string processName, nint hwnd, AutomationComponents components);

    void Deactivate();
}
