/*
 * Integration tests that drive a real Notepad window with simulated keystrokes and window moves,
 * then check the text, position and enabled state that the shared automation reports through its
 * WindowChanged, TextChanged, PositionChanged and ScrollChanged events. Most tests follow the same
 * order: attach a handler, launch Notepad, block on an AutoResetEvent until Notepad is reported
 * with checking enabled, clear or type text, then wait for the event the handler sets. Several
 * tests run in two phases: one handler detects readiness and is removed before a second handler
 * waits for the result. Each test detaches its handlers and kills Notepad so later tests on the
 * shared fixture start clean.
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
[Trait("Category", "IntegrationNotepad")]
[WaitBeforeAndAfterTest]
public class W11NotepadTests
{
    private readonly AutomationFixture _fixture;

    private readonly ITestOutputHelper _output;

    public W11NotepadTests(AutomationFixture fixture, ITestOutputHelper output)
    {
        _output = output;
        _fixture = fixture;
        _fixture.Automation.RefreshEnabledApplications(new List<SupportedApplication>
        {
            SupportedApplication.Notepad
        });
    }


    [RunOnlyOnWindows11(DisplayName = "Check that window position is correct", Skip = "For later ... needs some fixing")]
    public void TestNotepadWindowPosition()
    {
        // Holds the empty rectangle unless a Notepad event carrying a position arrives, so the
        // assertion then compares against the empty value.
        var thisPosition = RectangleHelper.Empty();

        void OnAutomationOnWindowChanged(string application, bool enabled, PositionRectangle? position, string text,
            string [] texts, bool textInFo, string _cus)
        {
            // The position is nullable, so only events that carry a value overwrite thisPosition.
            if (application == SupportedApplication.Notepad.ToString() && position != null) thisPosition = position.Value;
        }

        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged;
        NotepadHelper.LaunchNotepadAsync(1000);
        var notepadWindowPosition = NotepadHelper.GetWindowPosition();
        Thread.Sleep(100);
        NotepadHelper.KillNotepad();
        Assert.Equal(notepadWindowPosition, thisPosition);
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged;
    }
    
    [RunOnlyOnWindows11(DisplayName = "Check that the TextChange listener is sending correct text for short text")]
    public void TestTextChangeListenerShortText()
    {
        // readyAre fires once Notepad is reported with checking enabled; are fires once the typed
        // text arrives.
        var readyAre = new AutoResetEvent(false);
        var are = new AutoResetEvent(false);

        void OnAutomationOnTextChanged(string text, string [] texts)
        {
            // Both the full text and the first entry of texts must be exactly "Test.", so events
            // raised for partial input such as "Tes" are ignored until the last key lands.
            if (text.Equals("Test.") && texts[0].Equals("Test.")) are.Set();
        }

        void OnAutomationOnWindowChanged(string application, bool checkingenabled, PositionRectangle? windowposition,
            string fulltext, string[] texts, bool textinfocus, string textid)
        {
            // With two bools, the non-short-circuit & gives the same result as &&.
            if (application.Equals("Notepad") & checkingenabled) readyAre.Set();
        }

        _fixture.Automation.TextChanged += OnAutomationOnTextChanged;
        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged;
        NotepadHelper.LaunchNotepadAsync(500);
        // Has no timeout: the test blocks until Notepad is reported with checking enabled.
        readyAre.WaitOne();
        // Clearing the document makes the full text equal only to what is typed below.
        NotepadHelper.EmptyNotepadTextSync();
        Thread.Sleep(500);
        var inputSimulator = new InputSimulator();
        // Typing runs on a pool thread after a 500 ms pause, while the test thread moves on to
        // block on are.
        Task.Run(() => inputSimulator.Keyboard
            .Sleep(500)
            .TextEntry("Test."));

        var result = are.WaitOne();
        _fixture.Automation.TextChanged -= OnAutomationOnTextChanged;
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged;

        NotepadHelper.KillNotepad();
        Assert.True(result);
    }

    [RunOnlyOnWindows11(DisplayName = "Check that fullText is correct in WindowChange")]
    public void CheckFullTextInWindowChange()
    {
        // Two phases: notepadReadyAre marks Notepad ready, then windowChangeTextAre marks a
        // WindowChanged carrying the full typed text.
        var notepadReadyAre = new AutoResetEvent(false);
        var windowChangeTextAre = new AutoResetEvent(false);

        void OnAutomationOnWindowChanged1(string application, bool enabled, PositionRectangle? position,
            string text, string[] texts, bool textInFocus, string _cus)
        {
            if (application.Equals("Notepad") & enabled) notepadReadyAre.Set();
        }

        void OnAutomationOnWindowChanged2(string application, bool checkingenabled, PositionRectangle? windowposition,
            string fulltext, string[] texts, bool textinfocus, string textid)
        {
            if (application.Equals("Notepad") && fulltext.Equals("Hello, test.")) windowChangeTextAre.Set();
        }

        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged1;
        NotepadHelper.LaunchNotepadAsync(500);
        notepadReadyAre.WaitOne();
        // The readiness handler is removed before typing, so only the second handler reacts to
        // later window events.
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged1;

        NotepadHelper.EmptyNotepadTextSync();
        var inputSimulator = new InputSimulator();
        var text = "Hello, test.";
        // Types one character per second, so the 12 characters of "Hello, test." take about 12
        // seconds.
        foreach (var t in text)
            inputSimulator.Keyboard
                .TextEntry(t)
                .Sleep(1000);

        // Attached only after all typing is done, so the event it waits for must come from the
        // window change caused by the Windows-key presses below, at which point the full text
        // should be complete.
        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged2;

        // The two 500 ms sleeps add up to one second before LWIN is pressed, then RWIN follows 500
        // ms later.
        Task.Run(() => inputSimulator.Keyboard
            .Sleep(500).Sleep(500)
            .KeyPress(VirtualKeyCode.LWIN).Sleep(500).KeyPress(VirtualKeyCode.RWIN));


        var result = windowChangeTextAre.WaitOne();
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged2;
        Thread.Sleep(1000);
        NotepadHelper.KillNotepad();
        Assert.True(result);
    }

    [RunOnlyOnWindows11(DisplayName = "After Window Move, the delivered text should be correct", Skip="Positioning seems to have problems on testing environment")]
    public void CheckTextsOnWindowMove()
    {
        var textZero = string.Empty;

        void OnAutomationOnPositionChanged(PositionRectangle position, string[] texts)
        {
            // Reads texts[0], so this handler assumes every PositionChanged delivers at least one
            // text entry.
            textZero = texts[0];
        }

        _fixture.Automation.PositionChanged += OnAutomationOnPositionChanged;

        NotepadHelper.LaunchNotepadAsync(1000);
        var inputSimulator = new InputSimulator();
        var text = "Hello, test.";
        foreach (var t in text)
            inputSimulator.Keyboard.TextEntry(t).Sleep(100);
        Thread.Sleep(1000);
        // Moves the found Notepad window so that a PositionChanged event should follow, and the
        // two-second sleep gives it time to arrive.
        NativeMethods.RandomMoveWindow(NotepadHelper.FindNotepad());

        Thread.Sleep(2000);
        NotepadHelper.KillNotepad();
        Assert.Equal("Hello, test." ,textZero);

    }


    [RunOnlyOnWindows11(DisplayName = "After scroll - visible text should be different", Skip="opening file not working so far")]
    public void CheckTextsChangedAfterScroll()
    {
        // Keeps this value unless a scroll-end event delivers text.
        var outputText = "something wrong";

        void OnAutomationOnScrollChanged(bool started, string[] texts)
        {
            // Only the event with started false, the end of a scroll, records the visible text,
            // compiled into one string.
            if (!started)
            {
                outputText = TextHelper.CompileString(texts);
                
            }
            
        }

        _fixture.Automation.ScrollChanged += OnAutomationOnScrollChanged;
        FileHelper.CreateFile(TextHelper.GenerateText(100), "demo.txt");

        NotepadHelper.LaunchNotepadWithFileAndWait("demo.txt", 1000);
        NotepadHelper.KillNotepad();
        
        Assert.True(true);

    }

    [RunOnlyOnWindows11(DisplayName = "Check that the positions in WindowChanged are correct", Skip="Currently positioning always reports 0")]
    public void CheckPositionAfterPositionChanged()
    {
        // Stays empty unless a PositionChanged arrives, and the assertion then compares against
        // the empty rectangle.
        var newPosition = RectangleHelper.Empty();

        void OnAutomationOnPositionChanged(PositionRectangle position, string [] texts)
        {
            newPosition = position;
        }

        _fixture.Automation.PositionChanged += OnAutomationOnPositionChanged;

        NotepadHelper.LaunchNotepadAsync(1000);

        NativeMethods.RandomMoveWindow(NotepadHelper.FindNotepad());
        Thread.Sleep(500);
        // The expected position is read 500 ms after the move, so the event and the lookup both
        // see the window at rest.
        var expectedPosition = NotepadHelper.GetWindowPosition();
        Thread.Sleep(500);

        NotepadHelper.KillNotepad();
        Assert.Equal(expectedPosition, newPosition);
    }


    [RunOnlyOnWindows11(DisplayName =
        "When confirm-close dialog appears, it should report - supported, but checking disabled")]
    public void CheckDialogInFront()
    {
        // First phase: wait until Notepad is reported with checking enabled before typing into it.
        var writableNotepadOpenAre = new AutoResetEvent(false);
        void OnAutomationOnWindowChanged1(string application, bool enabled, PositionRectangle? positionRectangle, string s,
            string[] strings, bool b, string s1)
        {
            if (application == "Notepad" & enabled)  writableNotepadOpenAre.Set();
        }
        
        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged1;
        NotepadHelper.LaunchNotepadAsync(500);
        writableNotepadOpenAre.WaitOne();
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged1;
        var inputSimulator = new InputSimulator();

        // Typing modifies the document, so closing it with Ctrl+W brings up the confirm-close
        // dialog this test expects.
        inputSimulator.Keyboard.TextEntry("Hello.");
        var unwritableNotepadOpenAre = new AutoResetEvent(false);
        void OnAutomationOnWindowChanged2(string application, bool enabled, PositionRectangle? positionRectangle, string s,
            string[] strings, bool b, string s1)
        {
            // Only a Notepad event with enabled false counts, the state the display name expects
            // while the dialog is in front.
            if (application == "Notepad" && enabled == false) unwritableNotepadOpenAre.Set();
        }

   
        
        _fixture.Automation.WindowChanged += OnAutomationOnWindowChanged2;

        // Holds Control, presses W 50 ms later, and releases both after short pauses, giving
        // Ctrl+W.
        Task.Run(() => inputSimulator.Keyboard.Sleep(500)
            .KeyDown(VirtualKeyCode.CONTROL).Sleep(50)
            .KeyDown(VirtualKeyCode.VK_W).Sleep(100)
            .KeyUp(VirtualKeyCode.CONTROL).Sleep(50)
            .KeyUp(VirtualKeyCode.VK_W));


        var check = unwritableNotepadOpenAre.WaitOne();
        _fixture.Automation.WindowChanged -= OnAutomationOnWindowChanged2;

        // A short pause before killing Notepad, which also removes the dialog left open.
        Thread.Sleep(1000);
        NotepadHelper.KillNotepad();
        Assert.True(check);
    }
}
