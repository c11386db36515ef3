using System.Globalization;
using DraleDex.Analytics;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Tests.Doubles;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace DraleDex.Tests.Analytics;

public class AnalyticsQueueTests
{
    [Fact]
    public async Task Events_WaitForTheDeviceId_ThenGoOutInTheOrderTheyCame()
    {
        // DebuggerImpl "sends" by logging each event: capture that log.
        var sent = new MemoryTarget { Layout = "${message}" };
        var config = LogManager.Configuration ?? new LoggingConfiguration();
        config.AddRule(LogLevel.Trace, LogLevel.Fatal, sent, "DraleDex.Analytics.*");
        LogManager.Configuration = config;
        List<string> Sent() => sent.Logs.ToList().Where(l => l.StartsWith("[DEBUG Analytics]:") && l.Contains("queued_")).ToList();

        var settings = new TestAppSettings();
        var aggregator = new EventAggregatorImpl();
        IAnalytics analytics = new DebuggerImpl(settings, aggregator);

        // Timestamps stay ISO 8601 under a culture with another calendar (the Thai year is 543 ahead).
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        analytics.TrackAction("queued_first", "opened", "tray");
        analytics.TrackEvent("queued_second", "app-home", "user");
        analytics.TrackCustom("queued_third");
        CultureInfo.CurrentCulture = culture;
        await Task.Delay(200);
        Assert.Empty(Sent());

        settings.DeviceId = "device-1";
        aggregator.Publish(new DeviceIdPresentEvent(true));
        for (var i = 0; i < 100 && Sent().Count < 3; i++) await Task.Delay(20);

        var lines = Sent();
        Assert.Equal(3, lines.Count);
        Assert.Contains("queued_first", lines[0]);
        Assert.Contains("queued_second", lines[1]);
        Assert.Contains("queued_third", lines[2]);
        Assert.All(lines, l => Assert.Contains($"timestamp={DateTime.UtcNow.Year}-", l));
    }
}
