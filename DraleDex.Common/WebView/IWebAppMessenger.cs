using System.Threading.Tasks;
using DraleDex.Common.WebView.Messages;

namespace DraleDex.Common.WebView;

/// <summary>
/// Dispatches events into the embedded web app. Implementations
/// run the JS via the WebView2's <c>ExecuteScriptAsync</c> against the layer bridge.
/// </summary>
public interface IWebAppMessenger
{
    /// <summary>
    /// Fires <c>draledex:app-event</c> on the embedded web app's
    /// document. The layer bridge wraps this in a typed <c>DraleDexAppEvent</c>.
    /// </summary>
    Task DispatchAppEventAsync(AppEventMessage appEvent);

    /// <summary>
    /// Fires a manifest-level event by exact name (e.g. <c>draledex:premium-sync</c>).
    /// The <paramref name="detail"/> object is JSON-serialized and passed to the event constructor.
    /// </summary>
    Task DispatchCustomEventAsync(string eventName, object detail);
}
