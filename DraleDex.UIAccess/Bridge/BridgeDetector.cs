/*
 * Static checks that decide whether a browser window is showing the bridge page: a feature-flag
 * gate, a process-name gate, title classification, and resolution of the UI Automation root
 * element. TryGetRootElement maps any window handle to its top-level ancestor before asking UI
 * Automation for the element. The title helpers read that root element's Name. COM failures in
 * these lookups become false instead of exceptions.
 */
using Interop.UIAutomationClient;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DraleDex.UIAccess.Bridge
{
    internal static class BridgeDetector
    {
        private const uint GA_ROOT = 2;

        /// <summary>
        /// Matching ignores case, and only these two names pass; a null name is rejected before
        /// lookup.
        /// </summary>
        internal static readonly IReadOnlySet<string> SupportedBrowserProcessNames =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "chrome", "msedge" };

        internal static bool IsBridgeEnabled()
        {
            return DraleDex.Common.Flags.IsGalvavio;
        }

        internal static bool IsSupportedBrowser(string processName)
        {
            return processName != null && SupportedBrowserProcessNames.Contains(processName);
        }

        internal static bool IsGalvavioTitle(string windowTitle)
        {
            return windowTitle != null &&
                   windowTitle.Contains("galvavio", StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsLikelyLoadingTitle(string windowTitle)
        {
            // A missing or blank title counts as loading, so a null title makes
            // ShouldAbortPollingForTitle return false.
            if (string.IsNullOrWhiteSpace(windowTitle)) return true;
            if (windowTitle.Equals("New Tab", StringComparison.OrdinalIgnoreCase)) return true;
            if (windowTitle.Equals("about:blank", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Example: "New Tab" is loading, so this returns false and polling continues; "Other Site"
        /// is neither loading nor a galvavio title, so it returns true.
        /// </summary>
        internal static bool ShouldAbortPollingForTitle(string windowTitle)
        {
            // during navigation transient titles (loading/new-tab/blank) pass through; a definitively
            // different page (e.g. the user browsed to another site in the same tab) aborts early.
            return !IsLikelyLoadingTitle(windowTitle) && !IsGalvavioTitle(windowTitle);
        }

        internal static bool TryGetWindowTitle(IUIAutomation automation, IntPtr hwnd, out string title)
        {
            title = null;
            // When the root cannot be resolved, this returns false and the title stays null.
            if (!TryGetRootElement(automation, hwnd, out var root) || root == null) return false;
            try
            {
                // CurrentName is a live COM property read, so a COMException here also yields
                // false.
                title = root.CurrentName;
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        internal static bool IsGalvavioPage(IUIAutomation automation, IntPtr hwnd)
        {
            return TryGetWindowTitle(automation, hwnd, out var title) && IsGalvavioTitle(title);
        }

        internal static bool TryGetRootElement(IUIAutomation automation, IntPtr hwnd,
            out IUIAutomationElement rootElement)
        {
            rootElement = null;
            // GA_ROOT walks up to the top-level window, so a child handle still resolves the
            // frame's element; a zero result returns false.
            var rootHwnd = GetAncestor(hwnd, GA_ROOT);
            if (rootHwnd == IntPtr.Zero) return false;
            try
            {
                rootElement = automation.ElementFromHandle(rootHwnd);
                return rootElement != null;
            }
            catch (COMException)
            {
                return false;
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);
    }
}
