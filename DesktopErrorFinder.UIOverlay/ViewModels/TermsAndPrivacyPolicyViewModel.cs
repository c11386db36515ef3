/*
 * View model for a terms and privacy window that hands its view lazily built commands. Accept and
 * stop both call CloseAction, which the owner must set first or the call throws. The privacy
 * command records an analytics event, then opens the policy address through the shell.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.UIOverlay.Commands;
using DraleDex.Analytics;

namespace DesktopErrorFinder.UIOverlay.ViewModels;

public class TermsAndPrivacyPolicyViewModel
{
    private readonly IAnalytics _analytics;

    public TermsAndPrivacyPolicyViewModel(IAnalytics analytics)
    {
        _analytics = analytics;
    }

    private ICommand _acceptContinueClk;
    /// <summary>
    /// Built on first read and cached, so every binding gets the same command instance.
    /// </summary>
    public ICommand AcceptContinueClk => _acceptContinueClk ??= new CommandHandler(() => AcceptContinue(), true);
    public Action AcceptAction;

    private ICommand _privacyPolicyClk;
    public ICommand PrivacyPolicyClk => _privacyPolicyClk ??
                                        (_privacyPolicyClk = new CommandHandler(() => PrivacyPolicy(), true));

    private ICommand _stopBtnClk;

    public ICommand StopBtnClk
    {
        // Runs the same handler as accept, so stopping only closes the window.
        get { return _stopBtnClk ?? (_stopBtnClk = new CommandHandler(() => AcceptContinue(), true)); }
    }

    public Action CloseAction { get; set; }

    private void AcceptContinue()
    {
        CloseAction();
    }

    private void PrivacyPolicy()
    {
        _analytics.TrackEvent("privacy_policy_opened", "beta_window", "action", "", "", null);
        var url = Constants.PrivacyPolicyUrl;
        // UseShellExecute lets the system open the address with its default handler instead of
        // running it as a program.
        ProcessStartInfo psi = new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        };
        Process.Start(psi);
    }
}
