/*
 * Reads the tracking payload that a web page publishes in the accessible name of a hidden element,
 * and reports why a read did not succeed. ReadPayload passes a UI Automation lookup as a delegate
 * to the components' worker thread. That lookup finds the first descendant of the window's root
 * element whose AutomationId equals BridgeAutomationId and copies its name out. The name is then
 * parsed on the calling thread. BridgeReadResult keeps "nothing published yet", "read failed" and
 * "text present but invalid" apart, while TryReadPayload collapses all three into null.
 */
using DraleDex.UIAccess.Model;
using Newtonsoft.Json;
using NLog;
using System;
using System.Threading;
using static Interop.UIAutomationClient.UIA_PropertyIds;
using static Interop.UIAutomationClient.TreeScope;

namespace DraleDex.UIAccess.Bridge
{
    /// <summary>
    /// Pairs a status with a payload; the three failure outcomes are shared instances whose Payload
    /// is null.
    /// </summary>
    internal sealed class BridgeReadResult
    {
        public static BridgeReadResult NotReady { get; } = new(BridgeReadStatus.NotReady);
        public static BridgeReadResult ParseFailed { get; } = new(BridgeReadStatus.ParseFailed);
        public static BridgeReadResult UiaReadError { get; } = new(BridgeReadStatus.UiaReadError);

        /// <summary>
        /// Private, so results come only from the three shared instances or from Success.
        /// </summary>
        private BridgeReadResult(BridgeReadStatus status, BridgePayload payload = null)
        {
            Status = status;
            Payload = payload;
        }

        public BridgeReadStatus Status { get; }
        public BridgePayload Payload { get; }

        public static BridgeReadResult Success(BridgePayload payload)
        {
            return new BridgeReadResult(BridgeReadStatus.Success, payload);
        }
    }

    internal sealed class UiaBridgeReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        internal const string BridgeAutomationId = "app-bridge";

        public BridgePayload TryReadPayload(IntPtr hwnd, AutomationComponents components, CancellationToken token)
        {
            var result = ReadPayload(hwnd, components, token);
            // NotReady, ParseFailed and UiaReadError all map to null here, so callers of this
            // method cannot tell them apart.
            return result.Status == BridgeReadStatus.Success ? result.Payload : null;
        }

        public BridgeReadResult ReadPayload(IntPtr hwnd, AutomationComponents components, CancellationToken token)
        {
            // Checked before anything is passed to the worker thread: a cancelled token or a
            // missing automation object or worker thread gives NotReady, not UiaReadError.
            if (token.IsCancellationRequested || components.Automation == null || components.WorkerThread == null)
            {
                return BridgeReadResult.NotReady;
            }

            // preserve whether the bridge node exists/never-ready vs UI Automation read failure:
            // raw-value retrieval runs on the UIA worker thread (COM affinity), then the pure
            // BridgePayload.TryParse / validation decision is made on the calling thread.
            string rawValue = null;
            // Captured by the delegate and read after ExecuteSync returns; when set, it outranks
            // any rawValue.
            var readFailed = false;
            try
            {
                components.WorkerThread.ExecuteSync(() =>
                {
                    try
                    {
                        // A cancellation that arrives after the call starts but before this check
                        // leaves rawValue null, which later reads as NotReady.
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        // The root is resolved again on every read from hwnd's top-level ancestor;
                        // failing here also leaves rawValue null, so the result is NotReady rather
                        // than an error.
                        if (!BridgeDetector.TryGetRootElement(components.Automation, hwnd, out var rootElement) ||
                            rootElement == null)
                        {
                            Logger.Debug("UiaBridgeReader: root frame element not resolved (hwnd={Hwnd})", hwnd);
                            return;
                        }

                        var condition = components.Automation.CreatePropertyCondition(
                            UIA_AutomationIdPropertyId, BridgeAutomationId);
                        // Only the first match below the root is used; other elements with the
                        // same AutomationId are ignored.
                        var bridgeElement = rootElement.FindFirst(TreeScope_Descendants, condition);

                        if (bridgeElement == null)
                        {
                            Logger.Debug("UiaBridgeReader: '{AutomationId}' element not present yet", BridgeAutomationId);
                            return; // first-read state: element not in UIA tree yet
                        }

                        rawValue = Helpers.ElementHelper.GetElementName(bridgeElement);
                        Logger.Debug("UiaBridgeReader: read '{AutomationId}' element (rawLength={Length})", BridgeAutomationId, rawValue?.Length ?? 0);
                    }
                    catch (Exception ex)
                    {
                        readFailed = true;
                        Logger.Debug(ex, "UiaBridgeReader: error reading bridge element");
                    }
                }, false);
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown by ExecuteSync itself rather than by the delegate
                // body.
                readFailed = true;
                Logger.Debug(ex, "UiaBridgeReader: error executing bridge read");
            }

            if (readFailed)
            {
                return BridgeReadResult.UiaReadError;
            }

            // A null value (cancelled, root or element missing) and a whitespace-only name both
            // count as not yet published.
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                return BridgeReadResult.NotReady;
            }

            if (BridgePayload.TryParse(rawValue, out var payload))
            {
                return BridgeReadResult.Success(payload);
            }

            Logger.Debug("UiaBridgeReader: bridge element present but payload not valid/ready");
            // Reached by a non-empty name that TryParse rejects, e.g. JSON whose v is 0.
            return BridgeReadResult.ParseFailed;
        }
    }
}
