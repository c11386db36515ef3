/*
 * Integration tests that start OUTLOOK for real and wait for the shared automation client to raise
 * its WindowChanged and TextChanged events. Each test attaches a local handler that sets an
 * AutoResetEvent when a matching event arrives, runs the OUTLOOK step, and waits on that event.
 * The test then detaches the handler, kills OUTLOOK, and asserts on the wait result. The longer
 * tests chain these stages: wait for OUTLOOK to appear, then wait for checking to be enabled on a
 * new message, then type text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using DraleDex.UIAccess;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Model;

using DraleDex.UIAccessTest.Attributes;
using DraleDex.UIAccessTest.Fixture;
using DraleDex.UIAccessTest.Helper;

using Xunit;
using Xunit.Abstractions;

namespace DraleDex.UIAccessTest;

/// <summary>
/// Sharing the "Automation collection" gives these tests the same AutomationFixture as other
/// classes in that collection, and xUnit does not run tests in one collection in parallel.
/// </summary>
[Collection("Automation collection")]
[Trait("Category", "Integration")]
[WaitBeforeAndAfterTest]
public class OutlookTests
{
    private readonly ITestOutputHelper _output;
    private readonly AutomationFixture _fixture;

    /// <summary>
    /// Runs before every test, so OUTLOOK is the enabled application on the shared automation
    /// client whenever a test in this class starts.
    /// </summary>
    public OutlookTests(AutomationFixture fixture, ITestOutputHelper output)
    {
        _output = output;
        _fixture = fixture;

        _fixture.Automation.RefreshEnabledApplications(new List<SupportedApplication>
        {
            SupportedApplication.OUTLOOK
        });
    }

    [Fact(DisplayName = "Opening OUTLOOK should be detected")]
    public void TestOpeningOutlook()
    {
        var are = new AutoResetEvent(false);

        // The parameters follow the WindowChanged delegate: application name, whether checking is
        // enabled, window position, full text, text pieces, whether text has focus, and a text id.
        void Handler(
            string application,
            bool b,
            PositionRectangle? positionRectangle,
            string s,
            string[] strings,
            bool b1,
            string s1
        )
        {
            // The comparison is case-sensitive, so the event must report exactly "OUTLOOK"; window
            // changes from any other application are ignored.
            if (application.Equals("OUTLOOK"))
            {
                // We are only looking for OUTLOOK
                are.Set();
            }
        }

        _fixture.Automation.WindowChanged += Handler;

        OutlookHelper.LaunchOutlook();
        // WaitOne returns false if nothing matches within 15 minutes, which makes the assert below
        // fail instead of leaving the test hanging.
        var resultat = are.WaitOne(TimeSpan.FromMinutes(15));

        OutlookHelper.KillOutlook();

        // Detaching the handler keeps it from firing during later tests that share the same
        // automation client.
        _fixture.Automation.WindowChanged -= Handler;

        Assert.True(resultat);
    }

    [Fact(DisplayName = "When launching Outlook, it should not be checking enabled, as there is not input from startup")]
    public void TestNotCheckingOnOutlookLaunch()
    {
        var are = new AutoResetEvent(false);

        void Handler(
            string application,
            bool checkingEnabled,
            PositionRectangle? positionRectangle,
            string s,
            string[] strings,
            bool b1,
            string s1
        )
        {
            // Only a window change for OUTLOOK with checking disabled counts here, which is what a
            // freshly launched OUTLOOK is expected to report.
            if (application.Equals("OUTLOOK") && !checkingEnabled)
            {
                // We are only looking for non checking OUTLOOK
                are.Set();
            }
        }

        _fixture.Automation.WindowChanged += Handler;

        OutlookHelper.LaunchOutlook();
        var resultat = are.WaitOne(TimeSpan.FromMinutes(15));

        _fixture.Automation.WindowChanged -= Handler;

        OutlookHelper.KillOutlook();

        Assert.True(resultat);
    }

    [Fact(DisplayName = "When switching to TextBox, it should report supported")]
    public void TestDetectCheckableField()
    {
        var openingAre = new AutoResetEvent(false);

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
            // Any window change releases this first wait, whatever the application.
            openingAre.Set();
        }

        _fixture.Automation.WindowChanged += Handler;

        OutlookHelper.LaunchOutlook();
        // This wait has no timeout, so the test blocks until some window change arrives.
        openingAre.WaitOne();

        _fixture.Automation.WindowChanged -= Handler;

        var checkingEnabledAre = new AutoResetEvent(false);

        void HandlerChecking(
            string application,
            bool checkingEnabled,
            PositionRectangle? windowposition,
            string fulltext,
            string[] texts,
            bool textinfocus,
            string textid
        )
        {
            // The non-short-circuit & evaluates both operands, which gives the same result as &&
            // for these two bools.
            if (application.Equals("OUTLOOK") & checkingEnabled)
            {
                checkingEnabledAre.Set();
            }
        }

        _fixture.Automation.WindowChanged += HandlerChecking;
        // Waiting for checkingEnabled starts only after the launch stage has finished, so the
        // earlier startup events cannot satisfy it.
        OutlookHelper.PrepareMessage();

        var resultat = checkingEnabledAre.WaitOne(TimeSpan.FromMinutes(15));

        _fixture.Automation.WindowChanged -= HandlerChecking;

        OutlookHelper.KillOutlook();

        Assert.True(resultat);
    }

    [Fact(DisplayName = "Test TextChange Event should deliver correct text")]
    public void TestTextChanged()
    {
        var outLookOpenAre = new AutoResetEvent(false);

        void OpenHandler(
            string application,
            bool checkingenabled,
            PositionRectangle? windowposition,
            string fulltext,
            string[] texts,
            bool textinfocus,
            string textid
        )
        {
            if (application.Equals("OUTLOOK"))
            {
                outLookOpenAre.Set();
            }
        }

        _fixture.Automation.WindowChanged += OpenHandler;
        OutlookHelper.LaunchOutlook();
        // This wait has no timeout, and neither does the one on checkingEnabledAre below.
        outLookOpenAre.WaitOne();
        _fixture.Automation.WindowChanged -= OpenHandler;

        var checkingEnabledAre = new AutoResetEvent(false);

        void HandlerChecking(
            string application,
            bool checkingenabled,
            PositionRectangle? windowposition,
            string fulltext,
            string[] texts,
            bool textinfocus,
            string textid
        )
        {
            if (application.Equals("OUTLOOK") & checkingenabled)
            {
                checkingEnabledAre.Set();
            }
        }

        _fixture.Automation.WindowChanged += HandlerChecking;
        OutlookHelper.PrepareMessage();
        checkingEnabledAre.WaitOne();
        _fixture.Automation.WindowChanged -= HandlerChecking;

        var sampleText = "Hello, Test.";
        var textMatchAre = new AutoResetEvent(false);

        void TextChanged(string text, String[] texts)
        {
            // Requires the full string "Hello, Test."; a TextChanged event with any other text
            // leaves the event unset.
            if (text.Equals(sampleText))
            {
                textMatchAre.Set();
            }
        }

        // The handler is attached before typing is scheduled, so no text change produced by the
        // typing can be missed.
        _fixture.Automation.TextChanged += TextChanged;

        // Typing starts about one second later on a thread-pool thread, so this thread is already
        // waiting on textMatchAre when the keystrokes arrive.
        Task.Run(() =>
        {
            Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(b => _fixture.InputSimulator.Keyboard.TextEntry(sampleText));
        });

        var result = textMatchAre.WaitOne(TimeSpan.FromMinutes(15));

        _fixture.Automation.TextChanged -= TextChanged;
        OutlookHelper.KillOutlook();

        Assert.True(result);
    }
}
