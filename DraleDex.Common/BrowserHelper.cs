/*
 * Opens a URL in a requested browser, falling back step by step until something succeeds.
 * OpenUrlInBrowser first asks GetBrowserExecutablePath for a known install location and launches
 * that executable directly. If none is found, it switches on the browser: Chrome is retried by
 * bare executable name, and Edge gets a protocol prefix. Every other case falls through to
 * CommonMethods.OpenUrl. Any exception along the way ends in one more OpenUrl attempt, and
 * failures are only logged, never rethrown to the caller.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DraleDex.Common
{
    public static class BrowserHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void OpenUrlInBrowser(string urlToOpen, BrowserName browserName)
        {
            try
            {
                // Try to find the browser executable and launch it directly
                var browserPath = GetBrowserExecutablePath(browserName);
                // The existence check is repeated here because a resolver could return a path
                // without checking it; a null result skips straight to the per-browser fallbacks.
                if (browserPath != null && File.Exists(browserPath))
                {
                    var processStartInfo = new ProcessStartInfo
                    {
                        FileName = browserPath,
                        Arguments = new UriBuilder(urlToOpen).ToString(),
                        UseShellExecute = false
                    };

                    Process.Start(processStartInfo);
                    Logger.Debug($"Opened URL in {browserName} at path: {browserPath}");
                    return;
                }

                // Fallback 1: Try browser executable without full path (works if browser is in PATH)
                switch (browserName)
                {
                    case BrowserName.Chrome:
                        // This inner try/catch keeps a missing chrome.exe from reaching the outer
                        // catch, so control continues to the default-browser fallback below.
                        try
                        {
                            var processStartInfo = new ProcessStartInfo
                            {
                                FileName = "chrome.exe",
                                Arguments = new UriBuilder(urlToOpen).ToString(),
                                UseShellExecute = false
                            };

                            Process.Start(processStartInfo);
                            Logger.Info($"Successfully opened URL in {browserName} using executable name from PATH");
                            return;
                        }
                        catch (Exception ex)
                        {
                            Logger.Debug(ex, "Failed to launch chrome executable by name, falling back to default browser");
                        }
                        break;
                    case BrowserName.Edge:
                        // The prefix is added only once, so a URL that already starts with
                        // "microsoft-edge:" is passed on unchanged.
                        if (!urlToOpen.StartsWith("microsoft-edge:"))
                        {
                            // urlToOpen is reassigned here, so if OpenUrl throws, the outer catch
                            // retries with the prefixed form as well.
                            urlToOpen = $"microsoft-edge:{urlToOpen}";
                        }
                        break;
                    default:
                        Logger.Warn($"Unsupported browser: {browserName}, falling back to default browser");
                        break;
                }

                // Fallback 2: Use default browser
                Logger.Debug("Falling back to default browser for URL: " + urlToOpen);
                CommonMethods.OpenUrl(urlToOpen);
            }
            catch (Exception ex)
            {
                // This catch also handles failures from the first OpenUrl call, so OpenUrl can be
                // tried twice for one request.
                Logger.Debug(ex, $"Failed to open URL in {browserName}, trying default browser");
                // Final fallback: Use default browser
                try
                {
                    CommonMethods.OpenUrl(urlToOpen);
                }
                catch (Exception finalEx)
                {
                    Logger.Error(finalEx, "Failed to open URL in default browser");
                }
            }
        }

        /// <summary>
        /// Only Chrome has path discovery; every other browser returns null, which sends the caller
        /// to its fallbacks.
        /// </summary>
        private static string? GetBrowserExecutablePath(BrowserName browserName)
        {
            switch (browserName)
            {
                case BrowserName.Chrome:
                    return GetChromeExecutablePath();

                default:
                    return null;
            }
        }

        private static string? GetChromeExecutablePath()
        {
            // The candidates are checked in this order: machine-wide 64-bit Program Files, then
            // the x86 Program Files, then the per-user local app data install.
            string[] possiblePaths = new[]
            {
                // Standard x64 installation
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "Google", "Chrome", "Application", "chrome.exe"),

                // Standard x86 installation
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    "Google", "Chrome", "Application", "chrome.exe"),

                // User installation in AppData
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Google", "Chrome", "Application", "chrome.exe")
            };

            // The first candidate that exists wins, and null means none was found.
            var chromePath = possiblePaths.FirstOrDefault(path => File.Exists(path));

            if (chromePath != null)
            {
                Logger.Debug($"Found Chrome at: {chromePath}");
            }

            return chromePath;
        }
    }
}
