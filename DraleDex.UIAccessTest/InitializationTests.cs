/*
 * Tests that an automation client built with a MuteAnalyzer can start, reports which applications
 * it supports, and accepts lists of applications to enable. xUnit creates a new class instance for
 * each test, so every test gets its own automation object. Most of these tests pass as long as the
 * call under test returns without throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using DesktopErrorFinder.Analysis;

using DraleDex.UIAccess;
using DraleDex.UIAccess.Common;

using Xunit;

namespace DraleDex.UIAccessTest;

[Collection("General things about UIAutomation Implementation (Init)")]
[Trait("Category", "Unit")]
public class InitializationTests
{
    /// <summary>
    /// Created again for each test, so a Start in one test never carries over into another.
    /// </summary>
    private readonly IAutomation _automation = new AutomationV2Impl(new MuteAnalyzer());

    [Fact(DisplayName = "Test that automation client starts")]
    public void TestInit()
    {
        _automation.Start();
        // This only checks that the field is set, so the test passes whenever Start returns
        // without throwing.
        Assert.True(_automation != null);
    }

    /// <summary>
    /// The Skip attribute keeps xUnit from running this test.
    /// </summary>
    [Fact(DisplayName = "Test that automation client starts and stops properly",
        Skip = "Stop() is not implemented so far")]
    public void TestInitAndStop()
    {
        _automation.Start();
        Assert.True(_automation != null);
        // Lets the started client run for a second before Stop is called.
        Thread.Sleep(1000);
        _automation.Stop();

        Assert.True(_automation != null);
    }

    [Fact(DisplayName = "Notepad is a supported application")]
    public void TestNotepadSupported()
    {
        Assert.Contains(SupportedApplication.NOTEPAD, _automation.SupportedApplicationList);
    }

    [Fact(DisplayName = "OUTLOOK is a supported application")]
    public void TestOutlookSupported()
    {
        Assert.Contains(SupportedApplication.OUTLOOK, _automation.SupportedApplicationList);
    }

    [Fact(DisplayName = "WORDPAD is a supported application")]
    public void TestWordpadSupported()
    {
        Assert.Contains(SupportedApplication.WORDPAD, _automation.SupportedApplicationList);
    }

    [Fact(DisplayName = "Windows Mail is NOT a supported application")]
    public void TestHxOutlookNotSupported()
    {
        // HX_OUTLOOK must be absent from the supported list, unlike the four applications checked
        // around it.
        Assert.DoesNotContain(SupportedApplication.HX_OUTLOOK, _automation.SupportedApplicationList);
    }

    [Fact(DisplayName = "Microsoft WINWORD is a supported application")]
    public void TestWordNotSupported()
    {
        Assert.Contains(SupportedApplication.WINWORD, _automation.SupportedApplicationList);
    }

    [Fact(DisplayName = "Enable wordpad for checking")]
    public void TestEnableWordPad()
    {
        _automation.RefreshEnabledApplications(new List<SupportedApplication>
        {
            SupportedApplication.WORDPAD
        });
        // This always passes, so the test fails only if RefreshEnabledApplications throws.
        Assert.True(true);
    }

    [Fact(DisplayName = "Enable wordpad, OUTLOOK and Notepad for checking")]
    public void TestEnableWordPadAndOutlookAndNotepad()
    {
        _automation.RefreshEnabledApplications(new List<SupportedApplication>
        {
            SupportedApplication.WORDPAD,
            SupportedApplication.OUTLOOK,
            SupportedApplication.NOTEPAD
        });
        Assert.True(true);
    }

    [Fact(DisplayName = "When enabling not supported application, it should not crash")]
    public void TestEnableHxOutlook()
    {
        // Enables an application that the test above shows is not in the supported list; the test
        // passes as long as this call does not throw.
        _automation.RefreshEnabledApplications(new List<SupportedApplication>
        {
            SupportedApplication.HX_OUTLOOK
        });
        Assert.True(true);
    }
}
