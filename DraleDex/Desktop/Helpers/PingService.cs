/*
 * Sends an analytics "active" event right away and again on every four-hour timer tick, refreshing
 * user properties before each event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DraleDex.Analytics;

namespace DraleDex.Desktop.Helpers;

internal class PingService
{
    private readonly IAnalytics _analytics;
    private readonly PeriodicTimer _timer = new(TimeSpan.FromHours(4));

    public PingService(IAnalytics analytics)
    {
        _analytics = analytics;
    }

    /// <summary>
    /// Async void, so callers cannot await it; the loop runs for as long as WaitForNextTickAsync
    /// keeps returning true.
    /// </summary>
    internal async void Execute()
    {
        await DoPingCheckAsync();

        while (await _timer.WaitForNextTickAsync())
        {
            await DoPingCheckAsync();
        }
    }

    /// <summary>
    /// The work is synchronous; it returns a completed task so it fits the awaited loop.
    /// </summary>
    private Task DoPingCheckAsync()
    {
        _analytics.RefreshUserProperties();

        _analytics.TrackEvent("active", "lifecycle", "event", "", "", null);

        return Task.CompletedTask;
    }
}
