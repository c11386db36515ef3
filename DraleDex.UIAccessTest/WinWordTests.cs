/*
 * Integration tests that check the shared automation detects Word, reported under the application
 * name "WINWORD", switches it from checking disabled to enabled, and delivers its typed text. The
 * constructor enables only WinWord on the shared fixture before each test. Handlers answer a
 * disabled report by pressing Return through the fixture's InputSimulator, and AutoResetEvents
 * with long timeouts let each test wait for detection, then the enabled state, then the text, in
 * that order. Each test kills Word and detaches its handlers at the end.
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
using WindowsInput;
using Xunit;
using Xunit.Abstractions;

namespace DraleDex.UIAccessTest;

[Collection("Automation collection")]
[WaitBeforeAndAfterTest]
[Trait("Category", "Integration")]
public class WinWordTests: IClassFixture<AutomationFixture>
{
    private readonly ITestOutputHelper _output;

    private readonly AutomationFixture _fixture;

    /// <summary>
    /// TextChanged must deliver exactly this string, with no other document content, for
    /// TestTextChanged to pass.
    /// </summary>
    private const string TestText1 = "Hello, this is a sample text.";


    public WinWordTests(AutomationFixture fixture, ITestOutputHelper output)
    {
        _output = output;
        _fixture = fixture;
        fixture.Automation.RefreshEnabledApplications(new List<SupportedApplication>
        {
            SupportedApplication.WinWord
        });

    }

    [Fact(DisplayName = "Opening WORD should be detected")]
    public void TestOpeningWinWord()
    {
        var are = new AutoResetEvent(false);

        void OnAutomationOnWindowChanged(string application, bool b, PositionRectangle? positionRectangle, string s,
            string[] strings, bool b1, string s1)
        {
            if (application.Equals("WINWORD")) are.Set();
        }

        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged;
        WinWordHelper.LaunchWordAndWait(1000);
        // Allows up to one hour for Word to be reported; result is false on timeout.
        var result = are.WaitOne(TimeSpan.FromHours(1));
        Thread.Sleep(100);
        WinWordHelper.KillWord();
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged;
        Assert.True(result);
    }

    [Fact(DisplayName = "When Opening Word, it should be detected as checking enabled")]
    public void TestCheckingEnabled()
    {
        var are = new AutoResetEvent(false);

        void OnAutomationOnWindowChanged(string application, bool enabled, PositionRectangle? positionRectangle, string s,
            string [] strings, bool b, string s1)
        {
            // Events for other applications are ignored.
            if (application != "WINWORD") return;
            if (enabled)
            {
                are.Set();
            }
            else
            {
                // Each report with checking disabled is answered by pressing Return after one
                // second; this repeats for every such report until an enabled one sets are.
                Thread.Sleep(1000);
                _fixture.InputSimulator.Keyboard.KeyPress(VirtualKeyCode.RETURN);
            }
        }

        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged;

        WinWordHelper.LaunchWordAndPrepareNewDocument(1000);
        var result = are.WaitOne(TimeSpan.FromMinutes(15));
        WinWordHelper.KillWord();
        Assert.True(result);

        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged;
    }

    [Fact(DisplayName = "TextChange should deliver the correct document text")]
    public void TestTextChanged()
    {
        // The three events mark, in order, Word reported disabled, Word reported enabled, and the
        // test text delivered.
        var notCheckingEvent = new AutoResetEvent(false);
        var checkingEvent = new AutoResetEvent(false);
        var textChangedEvent = new AutoResetEvent(false);

        void OnAutomationOnWindowChanged1(string application, bool enabled, PositionRectangle? positionRectangle, string s,
            string [] strings, bool b, string s1)
        {
            if (application.Equals("WINWORD"))
            {
                if (!enabled)
                {
                    notCheckingEvent.Set();
                }
                else
                {
                    checkingEvent.Set();
                }

            }
        }

        void OnAutomationOnTextChanged(string text, string [] b)
        {
            if (text.Equals(TestText1)) textChangedEvent.Set();
        }

        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged1;
        _fixture.Automation.TextChanged += OnAutomationOnTextChanged;


        // Launching on its own thread lets the test thread start waiting for notCheckingEvent
        // while the launch call is still running.
        var t = new Thread(() =>
        {
            WinWordHelper.LaunchWordAndWait(1000);
        });
        t.Start();

        var firstResult = notCheckingEvent.WaitOne(TimeSpan.FromMinutes(15)); 
        
        // Return is pressed once, a second after the disabled report, and the test then waits for
        // the enabled report.
        Task.Run(() => _fixture.InputSimulator.Keyboard
            .Sleep(1000)
            .KeyPress(VirtualKeyCode.RETURN));

        var secondResult = checkingEvent.WaitOne(TimeSpan.FromMinutes(15));
        
        // Typing starts only after Word is reported enabled, one second later, so the text is
        // entered into the enabled document.
        Task.Run(() => _fixture.InputSimulator.Keyboard
            .Sleep(1000)
            .TextEntry(TestText1));
        
        var thirdResult =textChangedEvent.WaitOne(TimeSpan.FromMinutes(15));

        WinWordHelper.KillWord();
        
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged1;
        _fixture.Automation.TextChanged -= OnAutomationOnTextChanged;

        // All three results are asserted only after Word is killed and the handlers removed; a
        // timed-out wait returns false but the later waits still run.
        Assert.True(firstResult);
        Assert.True(secondResult);
        Assert.True(thirdResult);
    }
}
