using DraleDex.Analytics;

namespace DraleDex.Tests.Doubles;

/// <summary>IAnalytics that tracks nothing.</summary>
public class NoAnalytics : IAnalytics
{
    public void TrackEvent(string eventName, string category, string action = "user", string app = "", string value = "",
        Dictionary<string, object> properties = null, Func<Dictionary<string, object>> lazyProperties = null)
    {
    }

    public void TrackAction(string category, string action, string source, string appState = "user", string product = "",
        Dictionary<string, object> data = null)
    {
    }

    public void TrackCustom(string eventName, Dictionary<string, object> eventProperties = null)
    {
    }

    public void RefreshUserProperties()
    {
    }
}
