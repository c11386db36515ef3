/*
 * Runs a multi-step onboarding window: it keeps the steps in a lookup by id, shows one as
 * CurrentStep, asks the flow router what follows, and acts on the result by advancing, finishing,
 * or finishing with extra actions. Analytics are sent when a step is shown, skipped or the window
 * closes. The initial step advances on its own, once, when a browser extension is already
 * connected, when a device-id event arrives, or after five seconds, whichever comes first. The
 * host window must call OnWindowClosing when it closes and Dispose afterwards so the event
 * subscription is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.LanguageResource;
using DraleDex.PackageUpdater;
using DraleDex.ViewModels.OnBoarding.Helpers.FlowRouting;
using DraleDex.ViewModels.OnBoarding.Helpers.StepsBehavior;
using DraleDex.ViewModels.OnBoarding.OnboardingSteps;
using Galvavio.ProductStateManager;
using Application = System.Windows.Application;
using NLog;

namespace DraleDex.ViewModels.OnBoarding;

public partial class OnboardingViewModel : ObservableObject, IDisposable
{
    public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAnalytics _analytics;

    private readonly IFlowRouter _stepsRouter;
    /// <summary>
    /// Built with ToDictionary, so two steps sharing a StepId throw at construction; an id from the
    /// router that is missing here ends the flow.
    /// </summary>
    private readonly Dictionary<OnboardingStepId, IOnboardingStep> _stepsMapping;
    private readonly OpenLaunchWindow _openLaunchWindow;
    private readonly IProductStateManager? _productStateManager;
    private readonly IEventAggregator? _eventAggregator;
    private readonly OpenHostApp _openHostApp;
    /// <summary>
    /// Guards the automatic advance from the initial step so it happens at most once per watcher
    /// start; StartInitialStepWatcher resets it.
    /// </summary>
    private bool _initialNextStepTriggered;
    /// <summary>
    /// Set by FinishOnboardingFlow so OnWindowClosing does not open the host app a second time.
    /// </summary>
    private bool _flowFinished;
    /// <summary>
    /// Checked by the pending five-second timeout so a disposed instance does not navigate.
    /// </summary>
    private bool _disposed;

    private OnboardingStepId _currentStepId;

    public event EventHandler? OnRequestClose;

    [ObservableProperty]
    private IOnboardingStep currentStep = null!;

    public string OnboardingWindowTitle =>
        BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("OnboardingWindowTitle"));

    public OnboardingViewModel(
        IAnalytics analytics,
        IFlowRouter stepsRouter,
        IEnumerable<IOnboardingStep> steps,
        OpenLaunchWindow openLaunchWindow,
        OpenHostApp openHostApp,
        IProductStateManager? productStateManager = null,
        IEventAggregator? eventAggregator = null,
        OnboardingStepId startStep = OnboardingStepId.InitialStep)
    {
        _analytics = analytics;
        _stepsRouter = stepsRouter;
        _stepsMapping = steps.ToDictionary(s => s.StepId);
        _currentStepId = startStep;
        _openLaunchWindow = openLaunchWindow;
        _productStateManager = productStateManager;
        _eventAggregator = eventAggregator;
        _openHostApp = openHostApp;

        // The indexer throws if startStep is not among the supplied steps.
        CurrentStep = _stepsMapping[_currentStepId];
        TrackStepShown(_currentStepId);
        if (_currentStepId == OnboardingStepId.InitialStep)
        {
            StartInitialStepWatcher();
        }
    }

    private void StartInitialStepWatcher()
    {
        // Unsubscribing first keeps a restart, such as routing back to InitialStep, from adding a
        // second handler.
        StopInitialStepWatcher();
        _initialNextStepTriggered = false;

        // An already connected extension skips the event subscription and the timer altogether.
        if (IsBrowserExtensionConnected())
        {
            TryGoToNextStepFromInitial();
            return;
        }

        _eventAggregator?.SubscribeWithCurrentState<DeviceIdPresentEvent>(OnDeviceIdPresent);
        // Fire-and-forget fallback; its exceptions are caught and traced inside.
        _ = RunInitialStepTimeoutAsync();
    }

    private async Task RunInitialStepTimeoutAsync()
    {
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(5));
            // The timer is not cancelled, so it must check whether the event already advanced the
            // flow or the instance was disposed.
            if (!_initialNextStepTriggered && !_disposed)
            {
                TryGoToNextStepFromInitial();
            }
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "RunInitialStepTimeoutAsync failed");
        }
    }

    private void OnDeviceIdPresent(DeviceIdPresentEvent deviceIdEvent)
    {
        TryGoToNextStepFromInitial();
    }

    private void TryGoToNextStepFromInitial()
    {
        // Both the event and the timeout call this; only the first call while still on the initial
        // step continues.
        if (_initialNextStepTriggered)
            return;
        if (_currentStepId != OnboardingStepId.InitialStep)
            return;

        // Set before dispatching so a later call from the other source returns early.
        _initialNextStepTriggered = true;
        StopInitialStepWatcher();
        // Marshals onto the UI dispatcher because callers may run on the timer or event thread
        // while CurrentStep is bound to the view.
        _ = Application.Current.Dispatcher.InvokeAsync(async () => await GoToNextStepAsync(false));
    }

    private void StopInitialStepWatcher()
    {
        if (_eventAggregator is not null)
        {
            try
            {
                _eventAggregator.Unsubscribe<DeviceIdPresentEvent>(OnDeviceIdPresent);
            }
            catch (Exception ex)
            {
                // Failures are only traced so Dispose and restarts still complete.
                Logger.Trace(ex, "Failed to unsubscribe DeviceIdPresentEvent handler");
            }
        }
    }

    private bool IsBrowserExtensionConnected()
    {
        if (_productStateManager is null)
            return false;

        return _productStateManager.IsProductConnected(ProductType.ChromeExtension) ||
               _productStateManager.IsProductConnected(ProductType.EdgeExtension);
    }

    private async Task GoToNextStepAsync(bool isSecondaryActionSource = false)
    {
        if (CurrentStep == null) return;

        // The step's own action runs before the router decides the next step.
        CurrentStep.PrimaryAction?.Invoke();

        var result = _stepsRouter.NextStep(_currentStepId, CurrentStep);

        await HandleFlowResultAsync(result, isSecondaryActionSource);
    }

    private async Task HandleFlowResultAsync(OnboardingFlowResult result, bool isSecondaryActionSource)
    {
        switch (result)
        {
            // Continue moves to the named step, restarting the watcher if it is InitialStep; an
            // unknown id finishes as "clicked-next".
            case OnboardingFlowResult.Continue(var nextId):
            {
                if (_stepsMapping.TryGetValue(nextId, out var next))
                {
                    _currentStepId = nextId;
                    CurrentStep = next;
                    TrackStepShown(_currentStepId, isSecondaryActionSource);
                    if (_currentStepId == OnboardingStepId.InitialStep)
                    {
                        StartInitialStepWatcher();
                    }
                }
                else
                {
                    FinishOnboardingFlow("clicked-next");
                }

                break;
            }
            case OnboardingFlowResult.OpenUrlAndFinish(var openConfirm):
            {
                // The flow is finished first, closing the window, and only then is openConfirm
                // invoked.
                FinishOnboardingFlow("clicked-setup");
                openConfirm?.Invoke();
                break;
            }

            case OnboardingFlowResult.InstallAndEnableExtensionAndFinish(var openConfirm, var openConfirmationAction):
            {
                // Here openConfirm runs first; a processing step then shows its busy state for
                // three seconds, reset in finally, before the flow finishes and the confirmation
                // action runs.
                openConfirm?.Invoke();

                if (CurrentStep is IProcessingStep step)
                {
                    step.IsProcessing = true;
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(3));
                    }
                    finally
                    {
                        step.IsProcessing = false;
                    }
                }

                FinishOnboardingFlow("clicked-setup");
                openConfirmationAction?.Invoke();
                break;
            }

            // Finish and any unrecognised result end the flow as "clicked-next".
            case OnboardingFlowResult.Finish:
            default:
                FinishOnboardingFlow("clicked-next");
                break;
        }
    }

    /// <summary>
    /// Ignored on the initial step, which advances by itself.
    /// </summary>
    [RelayCommand]
    private async Task Primary()
    {
        if (_currentStepId == OnboardingStepId.InitialStep)
            return;

        await GoToNextStepAsync();
    }

    [RelayCommand]
    private void CloseWindow()
    {
        RequestClose();
    }

    private void RequestClose()
    {
        OnRequestClose?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task Secondary()
    {
        Logger.Info($"CurrentStep: {_currentStepId} - Secondary action invoked");

        // On the first two steps Skip only advances, tracked as a skip through
        // isSecondaryActionSource; on the other steps it records the skip and ends the flow.
        if (_currentStepId == OnboardingStepId.SeeGrammarSuggestionsStep ||
            _currentStepId == OnboardingStepId.ParaphraseAndTranslateStep)
        {
            await GoToNextStepAsync(true);
            return;
        }

        var browserProps = GetBrowserProperties(_currentStepId);
        // An empty property dictionary is sent as null.
        _analytics.TrackAction(
            "onboarding_interaction",
            "skipped-onboarding-step-3",
            "clicked-skip",
            "user",
            "",
            browserProps.Count > 0 ? browserProps : null);

        FinishOnboardingFlow("clicked-skip");
    }

    private void FinishOnboardingFlow(string trackActionSource)
    {
        _flowFinished = true;
        // The flag is false only for "clicked-setup"; for example "clicked-skip" and
        // "clicked-next" both pass true.
        _openHostApp.Invoke("navigated-from-onboarding", !trackActionSource.Equals("clicked-setup"));
        RequestClose();
    }

    /// <summary>
    /// Returns a new dictionary on each call, so callers may add entries; steps other than the
    /// three browser steps yield an empty one.
    /// </summary>
    private Dictionary<string, object> GetBrowserProperties(OnboardingStepId stepId) => stepId switch
    {
        OnboardingStepId.UseInChromeStep => new() { { "activeBrowser", "chrome" } },
        OnboardingStepId.UseInEdgeStep => new() { { "activeBrowser", "edge" } },
        OnboardingStepId.SelectBrowserStep => new() { { "activeBrowser", "all" } },
        _ => new()
    };

    private void TrackWindowClosed(OnboardingStepId stepId)
    {
        var properties = GetBrowserProperties(stepId);
        // Closing on UseInEdgeStep, for example, sends activeBrowser "edge" and step
        // "UseInEdgeStep".
        properties["step"] = stepId.ToString();
        _analytics.TrackAction(
            "onboarding_interaction",
            "closed-onboarding",
            "clicked-close",
            "user",
            "",
            properties);
    }

    /// <summary>
    /// The close is always tracked; the host app is opened here only when FinishOnboardingFlow has
    /// not already done so.
    /// </summary>
    public void OnWindowClosing()
    {
        TrackWindowClosed(_currentStepId);
        if (!_flowFinished)
        {
            _openHostApp.Invoke("navigated-from-onboarding", true);
        }
    }

    private void TrackStepShown(OnboardingStepId stepId, bool isSecondaryActionSource = false)
    {
        // All three browser steps share the step-3 event; InitialStep and any other id give null
        // and nothing is tracked.
        var eventAction = stepId switch
        {
            OnboardingStepId.SeeGrammarSuggestionsStep => "opened-onboarding-step-1",
            OnboardingStepId.ParaphraseAndTranslateStep => "opened-onboarding-step-2",
            OnboardingStepId.SelectBrowserStep => "opened-onboarding-step-3",
            OnboardingStepId.UseInChromeStep => "opened-onboarding-step-3",
            OnboardingStepId.UseInEdgeStep => "opened-onboarding-step-3",
            _ => null
        };

        if (eventAction == null) return;

        // For example, Skip on SeeGrammarSuggestionsStep shows ParaphraseAndTranslateStep, sending
        // "opened-onboarding-step-2" with "clicked-skip"; step 1 is always reported as "system".
        var action = isSecondaryActionSource ? "clicked-skip" :
            stepId == OnboardingStepId.SeeGrammarSuggestionsStep ? "system" : "clicked-next";

        var browserProps = GetBrowserProperties(stepId);
        _analytics.TrackAction(
            "onboarding_interaction",
            eventAction,
            action,
            "user",
            "",
            browserProps.Count > 0 ? browserProps : null);
    }

    /// <summary>
    /// Setting the flag stops a pending timeout from advancing the flow.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        StopInitialStepWatcher();
    }
}
