using System;
using System.Threading;
using System.Threading.Tasks;
using DraleDex.UIAccess.Model;
using NLog;

namespace DraleDex.UIAccess.Bridge;

/// <summary>
/// Default implementation of <see cref="IWebAppBridgeService"/>. Captures
/// payloads from the GalvaVio web app while a supported browser has focus.
/// </summary>
public sealed class WebAppBridgeService : IWebAppBridgeService, IDisposable {
  private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

  /// <summary>
  /// Polling time counts only the delays between reads, so a session makes at most 60 reads:
  /// elapsed goes 0, 500, … 29500 before each read and reaches 30000 after the 60th.
  /// </summary>
  private const int PollTimeoutMs = 30000;
  private const int PollIntervalMs = 500;
  /// <summary>
  /// The wrong-site check first applies on the sixth read, after five delays (2500 ms), so a tab
  /// whose title is still changing is not dropped at once.
  /// </summary>
  private const int WrongSiteAbortMinAttempts = 6;

  /// <summary>
  /// One reader serves every session; it is called from the background polling task.
  /// </summary>
  private readonly UiaBridgeReader _reader = new();
  private readonly object _lock = new();
  /// <summary>
  /// Holds the source of the one current session; it is read and replaced only under _lock.
  /// </summary>
  private CancellationTokenSource? _activeCts;
  private bool _disposed;

  /// <inheritdoc />
  public event Action<BridgePayload, string>? PayloadReceived;

  /// <inheritdoc />
  public event Action<string>? PageEstablished;

  /// <inheritdoc />
  public event Action<string>? SessionStarted;

  /// <inheritdoc />
  public event Action<BridgeSessionEndReason, string>? SessionEnded;

  /// <inheritdoc />
  public void TryActivate(string processName, nint hwnd, AutomationComponents components) {
    // The checks run cheapest first, and any failed check returns before an earlier session is
    // cancelled.
    if (!BridgeDetector.IsBridgeEnabled()) {
      Logger.Trace("Bridge.TryActivate skipped: not enabled for this brand");
      return;
    }

    if (!BridgeDetector.IsSupportedBrowser(processName)) {
      Logger.Trace("Bridge.TryActivate skipped: not a supported browser (process={Process})", processName);
      return;
    }

    if (components.Automation == null || components.WorkerThread == null) {
      Logger.Trace("Bridge.TryActivate skipped: automation components not yet initialized (process={Process})", processName);
      return;
    }

    Logger.Debug("Bridge.TryActivate: starting session (process={Process}, hwnd={Hwnd})", processName, hwnd);

    CancellationToken token;

    // Cancelling the old session and creating the new source under the same lock means only one
    // polling loop's token is uncancelled at a time. After Dispose, nothing starts and
    // SessionStarted is not raised.
    lock (_lock) {
      if (_disposed) {
        return;
      }

      CancelActiveLocked();
      _activeCts = new CancellationTokenSource();
      token = _activeCts.Token;
    }

    // Raised outside the lock, so handlers never run while _lock is held.
    RaiseSessionStarted(processName);

    // The task is not awaited, so the continuation logs a faulted loop. A loop that is cancelled
    // before it starts ends as cancelled, not faulted, and is not logged.
    _ = Task.Run(() => RunPollingLoopAsync(hwnd, processName, components, token), token)
        .ContinueWith(t => Logger.Error(t.Exception, "Bridge polling loop faulted"),
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted,
            TaskScheduler.Default);
  }

  /// <inheritdoc />
  public void Deactivate() {
    bool cancelled;
    lock (_lock) {
      // Logging only when a source existed keeps repeated Deactivate calls quiet.
      cancelled = _activeCts != null;
      CancelActiveLocked();
    }

    if (cancelled) {
      Logger.Debug("Bridge.Deactivate: active session cancelled");
    }
  }

  private async Task RunPollingLoopAsync(
      nint hwnd,
      string processName,
      AutomationComponents components,
      CancellationToken token) {
    Logger.Debug("Bridge: polling loop started (hwnd={Hwnd})", hwnd);

    var elapsedMs = 0;
    var attempts = 0;
    var dataSourced = false;
    // Stays Timeout unless the loop exits on a wrong-site title, the token is cancelled, or a read
    // failure was seen.
    var endReason = BridgeSessionEndReason.Timeout;
    // `??=` keeps only the first failure kind seen, even if later reads fail differently.
    BridgeSessionEndReason? observedReadFailure = null;
    var pageEstablished = false;
    var galvavioPageSeen = false;

    while (!token.IsCancellationRequested && elapsedMs < PollTimeoutMs) {
      attempts++;
      var result = _reader.ReadPayload(hwnd, components, token);
      string? title = null;
      // `title` stays null when there is no automation object or the title cannot be read, and
      // that null is passed to the wrong-site check.
      var titleIsGalvavio = components.Automation != null
          && BridgeDetector.TryGetWindowTitle(components.Automation, hwnd, out title)
          && BridgeDetector.IsGalvavioTitle(title);
      galvavioPageSeen |= titleIsGalvavio;

      // A payload with a token ends the session. The first payload without one is raised once, and
      // polling goes on for a token. Later payloads without a token are ignored.
      if (result.Status == BridgeReadStatus.Success && result.Payload != null) {
        var payload = result.Payload;
        EstablishPage(processName, ref pageEstablished);

        if (payload.HasToken) {
          Logger.Debug("Bridge: payload with token captured after {Attempts} attempt(s) ({Payload})", attempts, payload.ToRedactedString());
          RaisePayloadReceived(payload, processName);
          dataSourced = true;
          break;
        }

        if (!dataSourced) {
          Logger.Debug("Bridge: payload without token captured after {Attempts} attempt(s) ({Payload}); continuing to poll for token", attempts, payload.ToRedactedString());
          RaisePayloadReceived(payload, processName);
          dataSourced = true;
        }
      } else if (result.Status == BridgeReadStatus.ParseFailed) {
        // A parse failure still means the page answered, so it counts as established.
        EstablishPage(processName, ref pageEstablished);
        observedReadFailure ??= BridgeSessionEndReason.ParseFailed;
      } else if (result.Status == BridgeReadStatus.UiaReadError) {
        // A UIA read error counts as the page only when the window title is Galvavio.
        if (titleIsGalvavio) {
          EstablishPage(processName, ref pageEstablished);
        }
        observedReadFailure ??= BridgeSessionEndReason.UiaReadError;
      } else if (attempts >= WrongSiteAbortMinAttempts && BridgeDetector.ShouldAbortPollingForTitle(title)) {
        Logger.Debug("Bridge: stopping poll — settled tab title is not Galvavio (title={Title}, attempts={Attempts})", title, attempts);
        endReason = BridgeSessionEndReason.WrongSite;
        break;
      }

      try {
        await Task.Delay(PollIntervalMs, token).ConfigureAwait(false);
      } catch (OperationCanceledException) {
        break;
      }

      elapsedMs += PollIntervalMs;
    }

    // Once any payload was raised, SessionEnded is not raised, whatever happens later.
    if (dataSourced) {
      Logger.Debug("Bridge: polling loop ended after sourcing data (hwnd={Hwnd}, attempts={Attempts}, elapsed={Elapsed}ms)", hwnd, attempts, elapsedMs);
      return;
    }

    // Cancellation by Deactivate, a new TryActivate or Dispose ends silently.
    if (token.IsCancellationRequested) {
      endReason = BridgeSessionEndReason.Cancelled;
      Logger.Debug("Bridge: polling loop ended without data (hwnd={Hwnd}, attempts={Attempts}, elapsed={Elapsed}ms, reason={Reason})", hwnd, attempts, elapsedMs, endReason);
      return;
    }

    // A read failure replaces Timeout as the reason but never replaces WrongSite.
    if (observedReadFailure.HasValue && endReason != BridgeSessionEndReason.WrongSite)
      endReason = observedReadFailure.Value;
    Logger.Debug("Bridge: polling loop ended without data (hwnd={Hwnd}, attempts={Attempts}, elapsed={Elapsed}ms, reason={Reason})", hwnd, attempts, elapsedMs, endReason);

    // SessionEnded is raised only for a read failure on an established page (not a wrong site), or
    // for a plain timeout after a Galvavio title was seen. A failure with no established page
    // raises nothing.
    if (observedReadFailure.HasValue && pageEstablished) {
      if (endReason != BridgeSessionEndReason.WrongSite)
        RaiseSessionEnded(endReason, processName);
    } else if (endReason == BridgeSessionEndReason.Timeout && galvavioPageSeen) {
      RaiseSessionEnded(endReason, processName);
    }
  }

  /// <summary>
  /// Passed by ref, so the loop's flag is set and PageEstablished fires at most once per session.
  /// </summary>
  private void EstablishPage(string processName, ref bool pageEstablished) {
    if (pageEstablished)
      return;

    pageEstablished = true;
    RaisePageEstablished(processName);
  }

  private void RaisePayloadReceived(BridgePayload payload, string processName) {
    // Handler exceptions are caught so they cannot end the polling loop.
    try {
      PayloadReceived?.Invoke(payload, processName);
    } catch (Exception ex) {
      Logger.Debug(ex, "Bridge: PayloadReceived handler threw");
    }
  }

  private void RaisePageEstablished(string processName) {
    try
    {
      PageEstablished?.Invoke(processName);
    }
    catch (Exception ex)
    {
      Logger.Error(ex, "Bridge: PageEstablished handler threw");
    }
  }

  private void RaiseSessionStarted(string processName) {
    try {
      SessionStarted?.Invoke(processName);
    } catch (Exception ex) {
      Logger.Error(ex, "Bridge: SessionStarted handler threw");
    }
  }

  private void RaiseSessionEnded(BridgeSessionEndReason reason, string processName) {
    try {
      SessionEnded?.Invoke(reason, processName);
    } catch (Exception ex) {
      Logger.Error(ex, "Bridge: SessionEnded handler threw");
    }
  }

  /// <summary>
  /// The caller must hold _lock. Cancel runs before Dispose, so the running loop's token already
  /// reports cancellation.
  /// </summary>
  private void CancelActiveLocked() {
    _activeCts?.Cancel();
    _activeCts?.Dispose();
    _activeCts = null;
  }

  /// <inheritdoc />
  public void Dispose() {
    // Setting _disposed under the lock makes later TryActivate calls return early, and a second
    // Dispose does nothing.
    lock (_lock) {
      if (_disposed)
        return;

      _disposed = true;
      CancelActiveLocked();
    }
  }
}
