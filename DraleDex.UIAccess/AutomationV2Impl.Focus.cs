using Interop.UIAutomationClient;
using DraleDex.UIAccess.AppArchetypes;
using DraleDex.UIAccess.Bridge;
using DraleDex.UIAccess.Helpers;
using DraleDex.Threading;

namespace DraleDex.UIAccess
{
    /// <summary>
    /// Focus handling: from a focused window to the archetype that reads and writes its text field
    /// </summary>
    public partial class AutomationV2Impl
    {
        /// <summary>
        /// Runs for each focus event after the debounce; a newer focus event cancels it. Resolves the focused process,
        /// skips our own windows, and either activates the archetype of an enabled supported app or reports the
        /// application as not supported/enabled.
        /// </summary>
        private async Task ProcessFocusEventAsync(nint hwnd, FocusSessionContext focusSession, CancellationToken token)
        {
            try
            {
                await Task.Delay(DebounceDelayMilliseconds, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (token.IsCancellationRequested || !_focusSessionGeneration.IsCurrent(focusSession))
            {
                return;
            }

            if (!TryResolveFocusedProcess(hwnd, out var process, out var processName))
            {
                Logger.Trace("ProcessFocusEvent - focused process could not be resolved");
                return;
            }

            using (process)
            {
                // Our own windows (overlay, cards, widget, web views) keep the current application.
                if (IsOwnProcessOrWebView(processName))
                {
                    return;
                }

                if (BridgeDetector.IsSupportedBrowser(processName))
                {
                    _bridgeService?.TryActivate(processName, hwnd, _automationComponents);
                }

                var processChanged = !string.Equals(_lastFocusedProcess, processName, StringComparison.Ordinal);
                _lastFocusedProcess = processName;

                if (!IsAppEnabled(processName))
                {
                    Logger.Trace($"ProcessFocusEvent - not enabled or not supported: {processName}");
                    ResetCurrentApp(processName, focusSession);
                    return;
                }

                if (processChanged)
                {
                    CleanOverlay?.Invoke(false);
                }

                ActivateArchetype(hwnd, processName, focusSession, token);
            }
        }

        /// <summary>
        /// On the automation thread (where the archetype must live): reads the focused element, creates the
        /// archetype for the process and lets it take the element.
        /// </summary>
        private void ActivateArchetype(nint hwnd, string processName, FocusSessionContext focusSession, CancellationToken token)
        {
            var testingGroup = _appSettingsContext.GetInsiderMode() || _appSettingsContext.GetTestingGroup() == 2;
            IUIAutomationElement? element = null;
            var ignored = false;
            var isPassword = false;

            _workerThread.ExecuteSync(() =>
            {
                try
                {
                    element = GetFocusedElement(hwnd);
                    ignored = element is null || ProcessIgnored(processName, element, _automationComponents);
                    isPassword = element is not null && element.CachedIsPassword != 0;
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, $"ProcessFocusEvent - reading the focused element of {processName} failed");
                    ignored = true;
                }
            });

            if (ignored)
            {
                return;
            }

            if (isPassword)
            {
                Logger.Trace($"ProcessFocusEvent - password field in {processName}");
                ResetCurrentApp(processName, focusSession);
                return;
            }

            var activated = false;
            lock (_archetypeActivationSync)
            {
                if (token.IsCancellationRequested || !_focusSessionGeneration.IsCurrent(focusSession))
                {
                    return;
                }

                // Queued ahead of the activation below, so the old app's listeners go before the new ones come.
                RemoveAllListeners();

                _workerThread.ExecuteSync(() =>
                {
                    try
                    {
                        _currentApp?.Dispose();
                        var archetype = AppArchetypeHelper.GetAppArchetype(element!, processName, testingGroup,
                            () => _focusSessionGeneration.IsCurrent(focusSession));
                        if (archetype is null)
                        {
                            return;
                        }

                        _currentApp = archetype;
                        ThreadSafeSupported = true;
                        if (_clickInterceptor != null) _clickInterceptor.IsEnabled = archetype.InterceptsUnderlineClicks;
                        activated = true;

                        Logger.Debug($"ProcessFocusEvent - {archetype.ApplicationType} activated for {processName}");
                        archetype.HandleElement(element!);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug(ex, $"ProcessFocusEvent - activating the archetype for {processName} failed");
                    }
                }, WorkerThread.ExtendedSyncTimeout);
            }

            if (!activated)
            {
                ResetCurrentApp(processName, focusSession);
            }
        }

        private IUIAutomationElement? GetFocusedElement(nint hwnd)
        {
            var automation = _automationComponents.Automation;
            try
            {
                return automation.GetFocusedElementBuildCache(_cacheRequest);
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "GetFocusedElement failed, using the focused window");
                return hwnd == 0 ? null : automation.ElementFromHandleBuildCache(hwnd, _cacheRequest);
            }
        }
    }
}
