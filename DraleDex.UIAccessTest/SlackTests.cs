/*
 * Integration test that checks the shared automation reports a focus change when Slack starts. The
 * constructor enables checking for Slack and pushes that list to the fixture's automation. The
 * test then launches Slack after a delay, waits for the FocusChanged event, kills Slack and
 * asserts on both results.
 */
using System.Diagnostics;
using DraleDex.Common;
using DraleDex.Common.Constants;
using DraleDex.Common.Models;
using DraleDex.Testing.Common;
using DraleDex.Testing.Common.Attributes;
using DraleDex.UIAccess;
using DraleDex.UIAccessTest.Fixture;
using DraleDex.UIAccessTest.Helper;
using Xunit;
using Xunit.Abstractions;

namespace DraleDex.UIAccessTest;

/// <summary>
///     Test cases for the detection of opening Slack
/// </summary>
[Collection("Automation collection")]
[Trait("Category", "Integration")]
[WaitBeforeAndAfterTest]
public class SlackTests
{
    private readonly AutomationFixture _fixture;
    private readonly ITestOutputHelper _output;

    public SlackTests(AutomationFixture fixture, ITestOutputHelper output)
    {
        _output = output;
        _fixture = fixture;
        
        var app = SupportedApplications.FindAll(e => e.Name.Equals("Slack"));
        app.ForEach(e => e.CheckingEnabled = true);
        
        _fixture.Automation.RefreshEnabledApplications(app);
        Thread.Sleep(100);
        _fixture.AppendCurrentOutput(output);
    }

    [Fact(DisplayName = "Detect opening Slack")]
    public void TestDetectSlack()
    {
        using var focusChanged = new AutoResetEvent(false);
        // Only focus changes whose application is exactly the lowercase "slack" signal the wait
        // handle.
        _fixture.Automation.FocusChanged += (application, _, _, _, _, _) =>
        {
            if (application.Equals("slack"))
            {
                focusChanged.Set();
            }
        };

        // Launch is deferred one second, so the wait below is likely already blocking; the task is
        // discarded and never awaited.
        _ = Task.Delay(1000)
            .ContinueWith(_ => SlackHelper.Launch());

        // False if no Slack focus is seen within ten seconds; Slack is killed either way before
        // the asserts.
        var focusChangedEvent = focusChanged.WaitOne(TimeSpan.FromSeconds(10));
       
        SlackHelper.Kill();

        Assert.True(focusChangedEvent, $"Slack window focus was not detected within {10} seconds");

        // Kill waits for each process to exit, so none should remain by this point.
        Assert.False(Process.GetProcessesByName("slack").Any(), "Slack process should have been terminated");
    }
}
