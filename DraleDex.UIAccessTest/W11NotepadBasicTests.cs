/*
 * Integration tests that check the shared automation object reports Notepad windows through its
 * WindowChanged event. The collection attribute gives every test class in "Automation collection"
 * the same AutomationFixture, and xUnit does not run those classes in parallel. xUnit builds a new
 * instance for each test, so the constructor resets the enabled-application list to Notepad alone
 * before every test. Each test subscribes a local handler, waits, then removes it again, so no
 * handler stays on the shared Automation for later tests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DraleDex.UIAccess;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccessTest.Attributes;
using DraleDex.UIAccessTest.Fixture;
using DraleDex.UIAccessTest.Helper;
using Xunit;
using Xunit.Abstractions;

namespace DraleDex.UIAccessTest;

[Collection("Automation collection")]
[Trait("Category", "Integration")]
[WaitBeforeAndAfterTest]
public class W11NotepadBasicTests
{
    private readonly AutomationFixture _fixture;

    private readonly ITestOutputHelper _output;

    public W11NotepadBasicTests(AutomationFixture fixture, ITestOutputHelper output)
    {
        _output = output;
        _fixture = fixture;
        // Runs before every test in this class, so each test starts with Notepad as the only
        // enabled application.
        _fixture.Automation.RefreshEnabledApplications(new List<SupportedApplication>
        {
            SupportedApplication.Notepad
        });
    }

    [RunOnlyOnWindows11(DisplayName = "Set Notepad checking enabled")]
    public void TestInit()
    {
        _fixture.Automation.RefreshEnabledApplications(new List<SupportedApplication>
        {
            SupportedApplication.Notepad
        });
        Assert.NotNull(_fixture.Automation);
    }
    

    [RunOnlyOnWindows11(DisplayName = "Set WindowChangeListener to the automation")]
    public void TestSetWindowListener()
    {
        // The handler only logs, so the test passes whenever subscribing, waiting and
        // unsubscribing complete without an exception.
        void OnAutomationOnWindowChanged(string application, bool b, PositionRectangle? positionRectangle, string s,
            string [] strings, bool b1, string s1)
        {
            _output.WriteLine($"detected {application}");
        }

        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged;
        // Gives the automation one second to raise events while the handler is attached.
        Thread.Sleep(1000);
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged;

        Assert.NotNull(_fixture.Automation);
    }

    [RunOnlyOnWindows11(DisplayName = "Detect opening Notepad")]
    public void TestDetectNotepad()
    {
        var are = new AutoResetEvent(false);

        void OnAutomationOnWindowChanged(string application, bool enabled, PositionRectangle? positionRectangle, string s,
            string [] strings, bool b, string s1)
        {
            // Compares in lower case, so an application name such as "notepad" or "NOTEPAD" still
            // matches the enum name "Notepad".
            if (application.ToLower().Equals(SupportedApplication.Notepad.ToString().ToLower())) are.Set();
        }

        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged;
        NotepadHelper.LaunchNotepadAsync(500);
        // Returns false if no Notepad event arrives within 15 minutes, and the assertion below
        // then fails.
        var result = are.WaitOne(TimeSpan.FromMinutes(15));
        // Notepad is killed and the handler removed before the assertion, so a failed assertion
        // leaves neither behind.
        NotepadHelper.KillNotepad();
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged;
        Assert.True(result);
    }
}
