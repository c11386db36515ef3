/*
 * Integration test that launches Task Manager through LaunchApplicationHelper and waits for the
 * shared automation client to raise WindowChanged for it with checking disabled. The test then
 * kills the process and asserts that the event arrived within 15 minutes.
 */
using System;
using System.Threading;

using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Model;

using DraleDex.UIAccessTest.Fixture;
using DraleDex.UIAccessTest.Helper;

using WindowsInput;

using Xunit;
using Xunit.Abstractions;

namespace DraleDex.UIAccessTest;

[Collection("Automation collection")]
[Trait("Category", "Integration")]
public class UnsupportedApplicationTests
{
    private readonly AutomationFixture _fixture;
    private readonly ITestOutputHelper _output;

    /// <summary>
    /// Unlike OutlookTests, this constructor does not change the enabled applications on the shared
    /// fixture.
    /// </summary>
    public UnsupportedApplicationTests(AutomationFixture fixture, ITestOutputHelper output)
    {
        _fixture = fixture;
        _output = output;
    }


    [Fact(DisplayName = "Test that the TaskManager is detected as checking not enabled")]
    public void TestDetectTaskManager()
    {
        var are = new AutoResetEvent(false);

        void Handler(
            string application,
            bool checkingenabled,
            PositionRectangle? windowposition,
            string fulltext,
            string[] texts,
            bool textinfocus,
            string textid
        )
        {
            // The case-sensitive match needs the event to name the application exactly "Taskmgr",
            // even though the launch below uses "taskmgr".
            if (application.Equals("Taskmgr") && !checkingenabled)
            {
                are.Set();
            }
        }

        _fixture.Automation.WindowChanged += Handler;
        LaunchApplicationHelper.Launch(new InputSimulator(), "taskmgr", 500, 0);
        // WaitOne returns false if no matching event arrives within 15 minutes, and the assert
        // then fails.
        var resultat = are.WaitOne(TimeSpan.FromMinutes(15));
        // The handler is detached before the process is killed, so window changes caused by
        // closing Task Manager no longer reach it.
        _fixture.Automation.WindowChanged -= Handler;

        LaunchApplicationHelper.KillApp("taskmgr");

        Assert.True(resultat);
    }
}
