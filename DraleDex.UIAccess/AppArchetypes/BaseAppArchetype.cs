/*
 * Base class for per-application UI Automation adapters. It reads the text, position, caret and
 * selection of a current element, performs replacements by selecting text and sending input, and
 * turns UIA events and window hooks into the callbacks passed to the constructor. Nearly every UIA
 * read goes through AutomationAction.Invoke().WorkerThread.ExecuteSync, and its result is written
 * to a local that is read after the call returns. Event handlers hand publishing to the thread
 * pool, and per-event sequence counters let a newer request make older pending publishes drop out.
 * Subclasses provide ApplicationType, Logger, RegisterListeners and HandleElement, and choose
 * which Register helpers to call; the window-level helpers read _windowElement, which
 * SetWindowElement fills.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Interop.UIAutomationClient;
using DraleDex.Common;
using static DraleDex.Common.Constants;
using DraleDex.Hooks;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using DraleDex.UIAccess.Hooks;
using DraleDex.UIAccess.Listeners;
using DraleDex.UIAccess.Model;
using DraleDex.UIAccess.NativeHelper;
using NLog;

namespace DraleDex.UIAccess.AppArchetypes
{
    /// <summary>
    /// Implementing the three UIA handler interfaces lets the listener Register helpers pass this
    /// instance, so UIA events arrive in HandleAutomationEvent, HandlePropertyChangedEvent and
    /// HandleStructureChangedEvent.
    /// </summary>
    internal abstract class BaseAppArchetype : IAppArchetype, IUIAutomationEventHandler,
        IUIAutomationPropertyChangedEventHandler, IUIAutomationStructureChangedEventHandler
    {
        /// <summary>
        /// The constructor fills these callback fields with session-guarded wrappers, or sets them
        /// to null when the caller passed null, so every call site uses ?.Invoke. AutomationAction
        /// is stored unwrapped because it is the accessor for the automation context, not an
        /// outgoing event.
        /// </summary>
        protected FocusChanged? FocusChanged;
        protected ScrollChanged? ScrollChanged;
        protected PositionChanged? PositionChanged;
        protected TextChanged? TextChanged;
        protected TextSelectionChanged? TextSelectionChanged;
        protected AutomationAction AutomationAction;
        protected WindowSizeChanged? WindowSizeChanged;

        /// <summary>
        /// Full text seen at the last text-changed event. It is compared against the next read to
        /// suppress duplicate publishes, sent with FocusChanged, and read by the occurrence
        /// resolver through a getter.
        /// </summary>
        protected string _fullText = string.Empty;
        /// <summary>
        /// Replacement texts up to this many characters are typed as keystrokes; longer ones go
        /// through the clipboard.
        /// </summary>
        protected const int TextLengthThreshold = 200;

        // Keeps extracted selection text bounded.
        protected const int MaxTrackedSelectionLength = 100000;

        protected CancellationTokenSource ScrollCancellationTokenSource = new CancellationTokenSource();

        protected CancellationTokenSource WindowMoveCancellationTokenSource = new CancellationTokenSource();

        private readonly WinHook.WinEventDelegate? _winEventDelegate;

        /// <summary>
        /// Holds the baseline recorded by SetTextElementInitialPosition, which
        /// TextElementPositionChanged compares against.
        /// </summary>
        private readonly ElementPositionHelper _elementPositionHelper = new();
        /// <summary>
        /// Receives scroll start and update notifications from ScrollHookEvent and calls back into
        /// PublishScrollStarted and PublishScrollSnapshot.
        /// </summary>
        private readonly ScrollEventDispatcher _scrollEventDispatcher = new();

        /// <summary>
        /// The default guard always returns true, so every callback publishes until SetSessionGuard
        /// installs another delegate.
        /// </summary>
        private Func<bool> _isCurrentSession = static () => true;

        /// <summary>
        /// Returned by GetCurrentElement, so every read and replacement uses it unless a subclass
        /// overrides that method; ReacquireEditElement overwrites it.
        /// </summary>
        protected IUIAutomationElement _focusedElement;
        /// <summary>
        /// Written only by SetWindowElement; CheckWindowState and the window close, window and move
        /// listener registrations read it.
        /// </summary>
        protected IUIAutomationElement _windowElement;

        /// <summary>
        /// True once a Maximized visual state is seen. A later Normal state publishes a size change
        /// only while this is set, and a window move clears it.
        /// </summary>
        protected bool isMaximized = false;
        /// <summary>
        /// Each counter is incremented when a request starts, and the pending work keeps that
        /// value. When the work runs it compares its value with the current one and returns if a
        /// newer request has arrived since.
        /// </summary>
        private long _windowMovePublishSequence;
        private long _windowSizePublishSequence;
        private long _scrollPublishSequence;
        /// <summary>
        /// Version of the latest text change. A newer change makes any running
        /// WatchForDeferredRelayoutAsync loop stop.
        /// </summary>
        private int _relayoutWatchVersion;

        /// <summary>
        /// The windowChanged argument is exposed as FocusChanged. Each non-null callback is wrapped
        /// in PublishIfCurrent, so the session guard is checked at each publish rather than once
        /// here.
        /// </summary>
        protected BaseAppArchetype(IUIAutomationElement element, FocusChanged? windowChanged,
            PositionChanged? positionChanged, ScrollChanged? scrollChanged, TextChanged? textChanged,
            AutomationAction automationAction, WindowSizeChanged? windowSizeChanged,
            TextSelectionChanged? textSelectionChanged = null)
        {
            FocusChanged = windowChanged is null ? null : (application, enabled, position, text, texts, textId) =>
                PublishIfCurrent(nameof(FocusChanged),
                    () => windowChanged(application, enabled, position, text, texts, textId));

            ScrollChanged = scrollChanged is null ? null : (started, position, texts) =>
                PublishIfCurrent(nameof(ScrollChanged),
                    () => scrollChanged(started, position, texts));

            PositionChanged = positionChanged is null ? null : (started, position, texts) =>
                PublishIfCurrent(nameof(PositionChanged),
                    () => positionChanged(started, position, texts));

            TextChanged = textChanged is null ? null : (position, text, texts) =>
                PublishIfCurrent(nameof(TextChanged),
                    () => textChanged(position, text, texts));
            TextSelectionChanged = textSelectionChanged is null
            ? null
            : (position, degenerate, isAtStart) =>
                PublishIfCurrent(nameof(TextSelectionChanged),
                    () => textSelectionChanged(position, degenerate, isAtStart));
            AutomationAction = automationAction;

            WindowSizeChanged = windowSizeChanged is null ? null : (position, texts) =>
                PublishIfCurrent(nameof(WindowSizeChanged),
                    () => windowSizeChanged(position, texts));

            // Default strategies: ReplaceAction types or pastes over the current selection, and
            // FullTextReplaceAction writes through the value pattern. Subclasses can swap either
            // through the virtual setters.
            ReplaceAction = ReplaceUsingKeystrokesAndClipboard;
            FullTextReplaceAction = TextReplacementHelper.ReplaceFullTextUsingValuePattern;

            // The delete strategy is picked once here from Flags.IsGalvavio; later changes to the
            // flag do not affect this instance.
            DeleteAction = Flags.IsGalvavio ? NativeInputSimulator.SimulateSingleDelete : NativeInputSimulator.SimulateDelete;

            // The resolver receives getters, not values: it reads _fullText and visible text when
            // it runs. Logger and ApplicationType are read only on first Value access, not during
            // this constructor, and ExecutionAndPublication ensures only one instance is built if
            // threads race.
            _occurrenceResolver = new Lazy<OccurrenceTextRangeResolver>(
                () => new OccurrenceTextRangeResolver(
                    AutomationAction,
                    () => _fullText,
                    GetVisibleText,
                    TrySelectAndVerifyTextRange,
                    Logger,
                    $"{ApplicationType} OccurrenceReplace"),
                LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public abstract SupportedProcess ApplicationType { get; }

        protected abstract Logger Logger { get; }

        protected virtual DeleteDelegate DeleteAction { get; set; }

        protected virtual ReplaceDelegate ReplaceAction { get; set; }

        protected virtual FullTextReplaceDelegate FullTextReplaceAction { get; set; }

        /// <summary>
        /// Default is false; subclasses that handle underline clicks themselves override it.
        /// </summary>
        public virtual bool InterceptsUnderlineClicks => false;

        public abstract void RegisterListeners();

        /// <summary>
        /// May return null even though the field is declared non-nullable, so callers null-check
        /// the result.
        /// </summary>
        public virtual IUIAutomationElement? GetCurrentElement()
        {
            return _focusedElement;
        }

        public abstract void HandleElement(IUIAutomationElement element);

        /// <summary>
        /// The token is accepted for the interface but not passed on; the read runs to completion.
        /// </summary>
        public virtual string GetAllText(CancellationToken cancellationToken = default)
        {
            return GetAllText(GetCurrentElement());
        }

        /// <summary>
        /// Returns an empty string for a null element; otherwise returns the document range text
        /// read through the worker.
        /// </summary>
        protected string GetAllText(IUIAutomationElement? element)
        {
            var fullText = string.Empty;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    fullText = TextPatternHelper.GetDocumentRange(element);
                }
            });

            return fullText;
        }

        public virtual string GetAllAggregatedText(CancellationToken cancellationToken = default)
        {
            return GetAllAggregatedText(GetCurrentElement());
        }

        /// <summary>
        /// Same shape as GetAllText but uses the aggregated document text helper, which subclasses
        /// with several text parts can call directly.
        /// </summary>
        protected string GetAllAggregatedText(IUIAutomationElement? element)
        {
            var fullText = string.Empty;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    fullText = TextPatternHelper.GetAggregatedDocumentText(element);
                }
            });

            return fullText;
        }

        /// <summary>
        /// The base adapter reports no ranges to skip.
        /// </summary>
        public virtual List<TextSpan> GetIgnoreRanges()
        {
            return [];
        }

        public virtual string[] GetVisibleText()
        {
            return GetVisibleText(GetCurrentElement());
        }

        /// <summary>
        /// Starts as an empty array, so a null element yields no lines instead of null.
        /// </summary>
        protected string[] GetVisibleText(IUIAutomationElement? element)
        {
            string[]? visibleText = Array.Empty<string>();

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    visibleText = TextPatternHelper.GetVisibleTexts(element);
                }
            });

            return visibleText;
        }

        public virtual PositionRectangle GetPosition()
        {
            return GetPosition(GetCurrentElement());
        }

        /// <summary>
        /// A null element gives a default rectangle. Otherwise the UIA bounding rectangle is scaled
        /// to screen DPI before it is returned.
        /// </summary>
        protected PositionRectangle GetPosition(IUIAutomationElement? element)
        {
            var position = new PositionRectangle();
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    position = ScreenHelper.ScaleToScreenDpi(
                        ElementHelper.GetBoundingRectangle(element));
                }
            });

            return position;
        }

        /// <summary>
        /// Returns an empty list when there is no element, the range cannot be resolved from start,
        /// end, range and phrase, the range's bottom edge sits exactly on the element's bottom
        /// edge, or a UIA call throws.
        /// </summary>
        public virtual List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
        {
            var element = GetCurrentElement();
            if (element is null)
            {
                return [];
            }

            var positions = new List<PositionRectangle>();
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    var textRange =
                        TextPatternHelper.GetRangeElement(start, end, range, phrase, textPattern);

                    if (textRange is not null && !CheckTextRangeTouchesBorder(textRange, element))
                    {
                        positions = TextPatternHelper.GetTextPositionsInVisibleRange(textRange);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in GetOnScreenTextPosition - element may have become stale");
                }
            });

            return positions;
        }

        /// <summary>
        /// Same as GetOnScreenTextPosition, except the range is first scrolled into view. The
        /// border check then runs on the range's position after scrolling.
        /// </summary>
        public virtual List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range,
            string phrase)
        {
            var element = GetCurrentElement();
            if (element is null)
            {
                return [];
            }

            var positions = new List<PositionRectangle>();
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    var textRange =
                        TextPatternHelper.GetRangeElement(start, end, range, phrase, textPattern);

                    if (textRange is null)
                    {
                        return;
                    }

                    // Scroll the range into view
                    textRange.ScrollIntoView(1); // 1 = alignToTop

                    // Check if range touches the border after scrolling
                    if (!CheckTextRangeTouchesBorder(textRange, element))
                    {
                        // Get positions after successful scrolling
                        positions = TextPatternHelper.GetTextPositionsInVisibleRange(textRange);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in ScrollRangeIntoViewAndGetPositions - element may have become stale");
                }
            });

            return positions;
        }

        /// <summary>
        /// Reads the whole document text and cuts out the half-open span from start to end. For
        /// "Hello world", start 6 and end 11 give "world". start equal to end gives an empty
        /// string, and end equal to the length is allowed.
        /// </summary>
        public virtual string GetPhraseFromDocumentByIndex(int start, int end)
        {
            var element = GetCurrentElement();
            if (element is null)
            {
                return string.Empty;
            }

            var phrase = string.Empty;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern is null)
                    {
                        return;
                    }

                    var documentRange = textPattern.DocumentRange.Clone();
                    if (documentRange is null)
                    {
                        return;
                    }

                    var documentText = documentRange.GetText(-1);
                    if (string.IsNullOrEmpty(documentText))
                    {
                        return;
                    }

                    // Any out-of-bounds or reversed index leaves phrase empty instead of letting
                    // Substring throw.
                    if (start < 0 || end > documentText.Length || start > end)
                    {
                        return;
                    }

                    phrase = documentText.Substring(start, end - start);
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in GetPhraseFromDocumentByIndex - element may have become stale");
                }
            });

            return phrase;
        }

        /// <summary>
        /// Returns null when the element is null; callers must handle a missing text pattern.
        /// </summary>
        protected IUIAutomationTextPattern? GetTextPattern(IUIAutomationElement? element)
        {
            IUIAutomationTextPattern? textPattern = null;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    textPattern = TextPatternHelper.GetTextPattern(element);
                }
            });

            return textPattern;
        }

        /// <summary>
        /// False for a null element, otherwise the negation of the read-only check on the element's
        /// text pattern.
        /// </summary>
        protected bool isElementWritable(IUIAutomationElement? element)
        {
            var isWritable = false;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    isWritable = !TextPatternHelper.IsReadonly(TextPatternHelper.GetTextPattern(element));
                }
            });

            return isWritable;
        }

        /// <summary>
        /// The element checks below share one pattern: false for null, otherwise the helper's
        /// answer read through the worker.
        /// </summary>
        protected bool isDocument(IUIAutomationElement? element)
        {
            var isDocument = false;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    isDocument = DocumentHelper.IsDocument(element);
                }
            });

            return isDocument;
        }

        protected bool isEdit(IUIAutomationElement? element)
        {
            var isEdit = false;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    isEdit = EditHelper.IsEdit(element);
                }
            });

            return isEdit;
        }

        /// <summary>
        /// Joins the runtime id integers with no separator; for example, [42, 7, 3] becomes "4273".
        /// A null element or a failing call returns an empty string.
        /// </summary>
        protected string GetElementRuntimeId(IUIAutomationElement? element)
        {
            var runtimeId = string.Empty;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    if (element is not null)
                    {
                        runtimeId = string.Concat(element.GetRuntimeId());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in GetElementRuntimeId - element may have become stale");
                }
            });

            return runtimeId;
        }

        protected string GetElementAutomationId(IUIAutomationElement? element)
        {
            var automationId = string.Empty;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    automationId = ElementHelper.GetAutomationId(element);
                }
            });

            return automationId;
        }

        protected string GetElementName(IUIAutomationElement? element)
        {
            var currentName = string.Empty;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    if (element is not null)
                    {
                        currentName = element.CurrentName;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in GetElementName - element may have become stale");
                }
            });

            return currentName;
        }

        protected string GetElementClassName(IUIAutomationElement? element)
        {
            var className = string.Empty;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    if (element is not null)
                    {
                        className = element.CurrentClassName;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in GetElementClassName - element may have become stale");
                }
            });

            return className;
        }

        /// <summary>
        /// IntPtr.Zero is returned when the element is null or the property read throws.
        /// </summary>
        protected nint GetElementNativeWindowHandle(IUIAutomationElement? element)
        {
            var hwnd = IntPtr.Zero;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    if (element is not null)
                    {
                        hwnd = element.CurrentNativeWindowHandle;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in GetElementNativeWindowHandle - element may have become stale");
                }
            });

            return hwnd;
        }

        /// <summary>
        /// Uses the shared tree walker from the automation context. Unlike its neighbours, it has
        /// no null check of its own.
        /// </summary>
        protected IUIAutomationElement? GetParentElement(IUIAutomationElement element)
        {
            IUIAutomationElement? parentElement = null;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                parentElement = ElementHelper.GetParentElement(AutomationAction.Invoke().TreeWalker, element);
            });

            return parentElement;
        }

        /// <summary>
        /// Returns null when there is no current element; otherwise delegates to ElementHelper with
        /// the shared tree walker.
        /// </summary>
        protected IUIAutomationElement? GetSlackSurroundingElement()
        {
            IUIAutomationElement? surroundingElement = null;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (GetCurrentElement() is not null)
                {
                    surroundingElement = ElementHelper.GetSlackSurroundingElement(GetCurrentElement(),
                    AutomationAction.Invoke().TreeWalker);
                }
            });

            return surroundingElement;
        }

        protected IUIAutomationElement? GetParentDocumentElement(IUIAutomationElement element)
        {
            IUIAutomationElement? parentDocumentElement = null;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    parentDocumentElement =
                        DocumentHelper.FindParentDocument(element, AutomationAction.Invoke().TreeWalker);
                }
            });

            return parentDocumentElement;
        }

        /// <summary>
        /// paneAutomationId is forwarded unchanged to DocumentHelper, which uses it while walking
        /// outward from the element.
        /// </summary>
        protected IUIAutomationElement? GetOuterPaneOrDocument(IUIAutomationElement element, string paneAutomationId)
        {
            IUIAutomationElement? outerElement = null;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                if (element is not null)
                {
                    outerElement = DocumentHelper.FindOuterPaneOrDocument(element,
                        AutomationAction.Invoke().TreeWalker, paneAutomationId);
                }
            });

            return outerElement;
        }

        /// <summary>
        /// Walks from the current element up to its window through the shared tree walker. Call it
        /// before the window listener registrations and CheckWindowState, which read
        /// _windowElement.
        /// </summary>
        public virtual void SetWindowElement()
        {
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                _windowElement =
                    ElementHelper.GetWindowElement(GetCurrentElement(), AutomationAction.Invoke().TreeWalker);
            });
        }

        /// <summary>
        /// Reads the visual state once and can only set isMaximized to true. Clearing happens in
        /// HandlePropertyChangedEvent and WindowMoveHookEvent.
        /// </summary>
        protected void CheckWindowState()
        {
            if (_windowElement is not null)
            {
                AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
                {
                    var value = _windowElement.GetCurrentPropertyValue((int)UIA_PropertyIds.UIA_WindowWindowVisualStatePropertyId);
                    if (value is not null && (WindowVisualState)value == WindowVisualState.WindowVisualState_Maximized)
                    {
                        isMaximized = true;
                    }
                });
            }
        }

        /// <summary>
        /// Returns false when there is no element or no strategy. Exceptions from the strategy are
        /// logged as errors and also reported as false.
        /// </summary>
        public virtual bool ReplaceFullText(string replacement)
        {
            if (GetCurrentElement() is not { } element || FullTextReplaceAction is null)
            {
                return false;
            }

            try
            {
                return FullTextReplaceAction(element, replacement);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error replacing full text");
                return false;
            }
        }

        /// <summary>
        /// First finds and selects the original phrase on the worker, then sends input from the
        /// calling thread after ExecuteSync returns. An empty replacement deletes the selection;
        /// otherwise ReplaceAction writes over it. Returns false when no element, range or verified
        /// selection is found.
        /// </summary>
        public virtual bool Replace(int start, int end, int range, string originalPhrase, string replacement)
        {
            if (GetCurrentElement() is not { } element)
            {
                return false;
            }
            var replaceSuccess = false;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    // The current element is read again inside the worker call, so the range is
                    // built on the element as it is when the work runs.
                    var element = GetCurrentElement();
                    if (element is null)
                    {
                        return;
                    }

                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    var textRange =
                        TextPatternHelper.GetRangeElementWithAdjustments(start, end, range, originalPhrase,
                            textPattern);

                    if (textRange is null)
                    {
                        return;
                    }

                    // Focus is moved first, so the selection made next is the one that typed or
                    // pasted input will overwrite.
                    FocusCurrentElementForInput();
                    if (TextPatternHelper.SelectText(textRange, originalPhrase))
                    {
                        replaceSuccess = true;
                    }
                    else
                    {
                        Logger.Warn("Not able to find Text for replace.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in Replace - element may have become stale");
                }
            });

            if (replaceSuccess)
            {
                Task.Delay(100).Wait();

                // Process deletion directly if the replacement is empty
                if (string.IsNullOrEmpty(replacement))
                {
                    DeleteAction();
                    return true;
                }

                return ReplaceAction(replacement);
            }

            return false;
        }

        /// <summary>
        /// Checks the candidate range before selecting anything, so a wrong range never changes the
        /// user's selection. After Select and a 100 ms pause, it re-reads the first selection range
        /// and checks it again. The occurrence resolver receives this method as its
        /// select-and-verify step.
        /// </summary>
        protected bool TrySelectAndVerifyTextRange(IUIAutomationTextPattern? textPattern, IUIAutomationTextRange? textRange, string originalPhrase, string context)
        {
            if (textPattern is null)
            {
                Logger.Warn(context + " - TextPattern is null.");
                return false;
            }

            if (textRange is null)
            {
                Logger.Warn(context + " - range is null.");
                return false;
            }

            // GetText(-1) reads the whole range with no length cap.
            var candidateText = textRange.GetText(-1) ?? string.Empty;
            var candidateMatches = IsExpectedSelectionText(candidateText, originalPhrase);
            Logger.Debug($"{context} - candidate match={candidateMatches} " +
                $"candidateLength={candidateText.Length} expectedLength={originalPhrase.Length}");

            if (!candidateMatches)
            {
                return false;
            }

            FocusCurrentElementForInput();
            textRange.Select();
            Task.Delay(100).Wait();

            var selection = textPattern.GetSelection();
            if (selection is null || selection.Length == 0)
            {
                Logger.Warn(context + " - selection is null or empty after Select().");
                return false;
            }

            // Only the first selection range is checked; any further ranges are ignored.
            var selectedText = selection.GetElement(0).GetText(-1) ?? string.Empty;
            var selectionMatches = IsExpectedSelectionText(selectedText, originalPhrase);
            Logger.Debug($"{context} - selection match={selectionMatches} " +
                $"selectedLength={selectedText.Length} expectedLength={originalPhrase.Length}");

            if (!selectionMatches)
            {
                Logger.Warn(context + " - failed to verify selected text.");
            }

            return selectionMatches;
        }

        /// <summary>
        /// Sets focus only when the foreground window belongs to this process, so another
        /// application's foreground window is left untouched. SetFocus failures are logged at debug
        /// level and otherwise ignored.
        /// </summary>
        protected void FocusCurrentElementForInput()
        {
            if (!IsOwnWindowInForeground())
            {
                return;
            }

            try
            {
                GetCurrentElement()?.SetFocus();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, $"Could not focus {ApplicationType} before text replacement.");
            }
        }

        /// <summary>
        /// A zero handle counts as not ours. Otherwise, the process id WinHook returns for the
        /// foreground window must equal Environment.ProcessId.
        /// </summary>
        private static bool IsOwnWindowInForeground()
        {
            var foregroundWindow = NativeForegroundHelper.GetNativeForegroundWindowHandle();

            return foregroundWindow != IntPtr.Zero &&
                WinHook.GetWindowThreadProcessId(foregroundWindow) == Environment.ProcessId;
        }

        /// <summary>
        /// Tail of Replace for callers that have already made and verified the selection
        /// themselves.
        /// </summary>
        protected bool ReplaceSelectedText(string replacement)
        {
            Task.Delay(100).Wait();

            // Process deletion directly if the replacement is empty
            if (string.IsNullOrEmpty(replacement))
            {
                DeleteAction();
                return true;
            }

            return ReplaceAction(replacement);
        }

        /// <summary>
        /// Culture-sensitive match on equality or suffix. "Hello world" against "world" matches,
        /// while "world!" against "world" does not. An empty expected string matches any text,
        /// because every string ends with an empty string.
        /// </summary>
        protected static bool IsExpectedSelectionText(string text, string expected)
        {
            return text.Equals(expected, StringComparison.CurrentCulture) ||
                text.EndsWith(expected, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Returns the number of characters before the first selection's start. Returns -1 when
        /// there is no element, pattern, selection or a call fails, and -2 in insider mode when the
        /// selection holds no text. For "abc def" with the caret before "d", the clipped range is
        /// "abc ", so the result is 4.
        /// </summary>
        public virtual int GetCaretOrSelectionIndex(bool insiderMode)
        {
            var element = GetCurrentElement();
            if (element is null)
            {
                return -1;
            }

            var caretIndex = -1;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern is null)
                    {
                        caretIndex = -1;
                        return;
                    }

                    var selectionUiaRange = textPattern.GetSelection();
                    if (selectionUiaRange is null || selectionUiaRange.Length == 0)
                    {
                        caretIndex = -1;
                        return;
                    }

                    var selection = selectionUiaRange.GetElement(0);

                    // GetText(1) reads at most one character, which is enough to tell an empty
                    // selection from a non-empty one.
                    if (selection.GetText(1).Length == 0 & insiderMode)
                    {
                        caretIndex = -2;
                        return;
                    }

                    // The cloned document range's end is moved to the selection start, so its text
                    // is exactly what precedes the caret.
                    var range = textPattern.DocumentRange.Clone(); // Clone the document range instead of getting text
                    range.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, selection,
                        TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start); // Move the range end to the caret position
                    var textBeforeCaret = range.GetText(-1); // Get all the text before the caret and its length

                    caretIndex = textBeforeCaret?.Length ?? -1;
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in GetCaretOrSelectionIndex - element may have become stale");
                    caretIndex = -1;
                }
            });

            return caretIndex;
        }

        /// <summary>
        /// Scroll percent changes go through the debounced publish, which first clears and then
        /// publishes a snapshot. A bounding rectangle change publishes one snapshot directly.
        /// Visual state changes drive the maximize and restore handling below.
        /// </summary>
        public virtual void HandlePropertyChangedEvent(IUIAutomationElement sender, int propertyId, object newValue)
        {
            switch (propertyId)
            {
                case (int)UIA_PropertyIds.UIA_ScrollVerticalScrollPercentPropertyId:
                    Logger.Info("UIA_ScrollVerticalScrollPercentPropertyId");
                    PublishScrollChangedWithImmediateClear();
                    break;
                case (int)UIA_PropertyIds.UIA_ScrollHorizontalScrollPercentPropertyId:
                    Logger.Info("UIA_ScrollHorizontalScrollPercentPropertyId");
                    PublishScrollChangedWithImmediateClear();
                    break;
                case (int)UIA_PropertyIds.UIA_BoundingRectanglePropertyId:
                    Logger.Info("UIA_BoundingRectanglePropertyId - element resized, triggering reposition");
                    // Runs on the thread pool so the UIA callback does not wait for the position
                    // and text reads. Faults are only logged.
                    _ = Task.Run(() =>
                    {
                        ScrollChanged?.Invoke(false, GetPosition(), GetVisibleText());
                    }).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            Logger.Trace(t.Exception, "Task.Run Exception");
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                    break;
                case (int)UIA_PropertyIds.UIA_WindowWindowVisualStatePropertyId:
                    // newValue may arrive as the enum itself or as a boxed int. Anything else, or
                    // an undefined int, reaches the inner break, which leaves the switch without
                    // publishing.
                    if (newValue is not null)
                    {
                        WindowVisualState windowState;

                        if (newValue is WindowVisualState visualState)
                        {
                            windowState = visualState;
                        }
                        else if (newValue is int intValue && Enum.IsDefined(typeof(WindowVisualState), intValue))
                        {
                            windowState = (WindowVisualState)intValue;
                        }
                        else
                        {
                            break;
                        }

                        if (Enum.IsDefined(typeof(WindowVisualState), windowState))
                        {
                            // Maximized always publishes. Normal publishes only when leaving a
                            // recorded maximized state, so a restore from minimized, or a Normal
                            // state with no earlier Maximized, publishes nothing.
                            if (windowState == WindowVisualState.WindowVisualState_Maximized)
                            {
                                isMaximized = true;
                                PublishWindowSizeChangedDelayed();
                            }
                            else if (windowState == WindowVisualState.WindowVisualState_Normal && isMaximized)
                            {
                                isMaximized = false;
                                PublishWindowSizeChangedDelayed();
                            }
                        }
                    }
                    break;
                default:
                    Logger.Debug($"Not supported UIA_PropertyId {propertyId}");
                    break;
            }
        }


        /// <summary>
        /// Debounces size changes by 750 ms. If Maximized and then Normal arrive 200 ms apart, the
        /// first task holds sequence 1 but wakes to find 2 and returns. Only the second task
        /// publishes, with the final position.
        /// </summary>
        private void PublishWindowSizeChangedDelayed()
        {
            var sequence = Interlocked.Increment(ref _windowSizePublishSequence);

            PublishOnThreadPool(async () =>
            {
                await Task.Delay(750).ConfigureAwait(false);

                if (Interlocked.Read(ref _windowSizePublishSequence) != sequence)
                {
                    return;
                }

                WindowSizeChanged?.Invoke(GetPosition(), GetVisibleText());
            });
        }

        /// <summary>
        /// The change type and runtime id are ignored. The handler only checks, on the thread pool,
        /// whether the first text child moved, and publishes a scroll update only when it did.
        /// </summary>
        public void HandleStructureChangedEvent(IUIAutomationElement sender, StructureChangeType changeType,
            int[] runtimeId)
        {
            PublishOnThreadPool(() =>
            {
                if (!TextElementPositionChanged())
                {
                    return;
                }

                PublishScrollChangedWithImmediateClear();
            });
        }

        /// <summary>
        /// Publishes started=true with an empty position and no texts so consumers clear, then
        /// reads fresh position and texts. The sequence is checked before the clear and again after
        /// the reads, so a request that arrives meanwhile suppresses this snapshot and publishes
        /// its own.
        /// </summary>
        private void PublishScrollChangedWithImmediateClear()
        {
            var sequence = Interlocked.Increment(ref _scrollPublishSequence);

            PublishOnThreadPool(() =>
            {
                if (Interlocked.Read(ref _scrollPublishSequence) != sequence)
                {
                    return;
                }

                ScrollChanged?.Invoke(true, new PositionRectangle(), Array.Empty<string>());

                var position = GetPosition();
                var visibleTexts = GetVisibleText();

                if (Interlocked.Read(ref _scrollPublishSequence) != sequence)
                {
                    return;
                }

                ScrollChanged?.Invoke(false, position, visibleTexts);
            });
        }


        /// <summary>
        /// Fire-and-forget: the task is not awaited, and a fault is only logged at trace level
        /// through the OnlyOnFaulted continuation.
        /// </summary>
        protected void PublishOnThreadPool(Action publish)
        {
            _ = Task.Run(publish).ContinueWith(
                task =>
                {
                    if (task.Exception is not null)
                    {
                        Logger.Trace(task.Exception, "Task.Run Exception");
                    }
                },
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Task.Run with a Func&lt;Task&gt; unwraps the inner task, so exceptions thrown after an
        /// await in the async body also reach the logging continuation.
        /// </summary>
        protected void PublishOnThreadPool(Func<Task> publish)
        {
            _ = Task.Run(publish).ContinueWith(
                task =>
                {
                    if (task.Exception is not null)
                    {
                        Logger.Trace(task.Exception, "Task.Run Exception");
                    }
                },
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// On a text-changed event, the full text is read synchronously, and nothing is published
        /// if it equals the cached text. A real change updates the cache, bumps the relayout
        /// version so older watches stop, and publishes TextChanged on the thread pool. A
        /// window-closed event reports the application as disabled.
        /// </summary>
        public virtual void HandleAutomationEvent(IUIAutomationElement sender, int eventId)
        {
            switch (eventId)
            {
                case (int)UIA_EventIds.UIA_Text_TextChangedEventId:
                    var fullText = GetAllText();
                    if (!_fullText.Equals(fullText))
                    {
                        _fullText = fullText;
                        var relayoutWatchVersion = Interlocked.Increment(ref _relayoutWatchVersion);

                        _ = Task.Run(async () =>
                        {
                            var positionAtEvent = GetPosition();
                            // _fullText is read when the task runs, so a later change that has
                            // already updated the field is what gets sent.
                            TextChanged?.Invoke(positionAtEvent, _fullText, GetVisibleText());

                            // The relayout watch starts only for subclasses that opt in, and it
                            // compares against the position read for this publish.
                            if (WatchDeferredRelayoutAfterTextChange)
                            {
                                await WatchForDeferredRelayoutAsync(positionAtEvent, relayoutWatchVersion)
                                    .ConfigureAwait(false);
                            }
                        }).ContinueWith(t =>
                        {
                            if (t.Exception != null)
                            {
                                Logger.Trace(t.Exception, "Task.Run Exception");
                            }
                        }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    break;
                case (int)UIA_EventIds.UIA_Text_TextSelectionChangedEventId:
                    FireTextSelectionChanged();
                    break;
                case (int)UIA_EventIds.UIA_Window_WindowClosedEventId:
                    ApplicationChangedNotification(false, "");
                    break;
                default:
                    Logger.Debug("Not supported UIA_EventId");
                    break;
            }
        }

        /// <summary>
        /// The hook reports start and end. Start goes to the dispatcher's start path; anything else
        /// goes to the update path, which takes a snapshot.
        /// </summary>
        public virtual void ScrollHookEvent(bool started)
        {
            if (started)
            {
                DispatchScrollStarted();
                return;
            }

            DispatchScrollUpdate();
        }

        protected Task DispatchScrollStarted()
        {
            return _scrollEventDispatcher.DispatchStarted(PublishScrollStarted);
        }

        /// <summary>
        /// The dispatcher gets three steps: the start publisher, a snapshot producer that runs
        /// PrepareScrollSnapshot and then reads position and texts, and the snapshot publisher.
        /// </summary>
        protected Task DispatchScrollUpdate()
        {
            return _scrollEventDispatcher.DispatchUpdate(
                PublishScrollStarted,
                () =>
                {
                    PrepareScrollSnapshot();
                    return (GetPosition(), GetVisibleText());
                },
                PublishScrollSnapshot);
        }

        /// <summary>
        /// Override point that runs just before each scroll snapshot is read; the base version does
        /// nothing.
        /// </summary>
        protected virtual void PrepareScrollSnapshot()
        {
        }

        /// <summary>
        /// The dispatcher's sequence number is only logged here; the published values are an empty
        /// position and no texts, so consumers clear.
        /// </summary>
        private void PublishScrollStarted(long sequence)
        {
            Logger.Trace($"{ApplicationType} scroll start callback - Sequence={sequence}");
            ScrollChanged?.Invoke(
                true,
                new PositionRectangle(),
                Array.Empty<string>());
        }

        private void PublishScrollSnapshot(long sequence, bool started, PositionRectangle position, string[] visibleTexts)
        {
            Logger.Trace($"{ApplicationType} scroll callback - Sequence={sequence} / Started={started}");
            ScrollChanged?.Invoke(started, position, visibleTexts);
        }

        /// <summary>
        /// A move clears isMaximized, so a later Normal state does not publish until Maximized is
        /// seen again. A move start publishes at once; a move end waits 500 ms. For example, end
        /// events at 0 ms and 300 ms produce one publish, from the second event at about 800 ms.
        /// </summary>
        protected virtual void WindowMoveHookEvent(bool started)
        {
            isMaximized = false;

            var sequence = Interlocked.Increment(ref _windowMovePublishSequence);
            PublishOnThreadPool(async () =>
            {
                if (!started)
                {
                    await Task.Delay(500).ConfigureAwait(false);
                }

                if (Interlocked.Read(ref _windowMovePublishSequence) != sequence)
                {
                    return;
                }

                PositionChanged?.Invoke(started, GetPosition(), GetVisibleText());
            });
        }

        /// <summary>
        /// Returns true when the bottom edge of the range's rectangle exactly equals the element's
        /// bottom edge. For example, element Y 100 and height 300 give 400, and text at Y 380 with
        /// height 20 also gives 400. Returns true for a null range or element, and false if the
        /// check throws.
        /// </summary>
        protected bool CheckTextRangeTouchesBorder(IUIAutomationTextRange textRange,
            IUIAutomationElement element)
        {
            try
            {
                if (textRange is null)
                {
                    return true;
                }

                var isTouchingBorder = true;
                AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
                {
                    if (element is null)
                    {
                        return;
                    }

                    // Get parent bounding rectangle for comparison
                    var parentRect = ElementHelper.GetBoundingRectangle(element);

                    // Get text range bounding rectangles
                    var textRects =
                        RectangleHelper.ToPositionRectangle(textRange.GetBoundingRectangles());

                    // Check if text range bottom edge touches parent bottom edge
                    isTouchingBorder = parentRect.Y + parentRect.Height == textRects.Y + textRects.Height;
                });

                return isTouchingBorder;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the first Text-type child's rectangle and runtime id, using default and empty
        /// values when it is missing or a call fails. The helper compares them and the element
        /// position with the baseline set by SetTextElementInitialPosition.
        /// </summary>
        protected bool TextElementPositionChanged()
        {
            PositionRectangle? rectangle = null;
            string? runtimeId = null;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textElement = ElementHelper.GetFirstChildElement(GetCurrentElement(),
                        AutomationAction.Invoke(), (int)UIA_ControlTypeIds.UIA_TextControlTypeId);
                    rectangle = textElement is null ? null : RectangleHelper.ToPositionRectangle(textElement.CurrentBoundingRectangle);
                    runtimeId = textElement is null ? string.Empty : string.Concat(textElement.GetRuntimeId());
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in TextElementPositionChanged - element may have become stale");
                }
            });

            return _elementPositionHelper.HasPositionChanged(rectangle ?? default, runtimeId ?? string.Empty, GetPosition());
        }

        /// <summary>
        /// Records the baseline that TextElementPositionChanged compares against, using the same
        /// defaults for a missing child.
        /// </summary>
        protected void SetTextElementInitialPosition()
        {
            PositionRectangle? rectangle = null;
            string? runtimeId = null;

            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textElement = ElementHelper.GetFirstChildElement(GetCurrentElement(),
                        AutomationAction.Invoke(), (int)UIA_ControlTypeIds.UIA_TextControlTypeId);
                    rectangle = textElement is null ? null : RectangleHelper.ToPositionRectangle(textElement.CurrentBoundingRectangle);
                    runtimeId = textElement is null ? string.Empty : string.Concat(textElement.GetRuntimeId());
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in SetTextElementInitialPosition - element may have become stale");
                }
            });

            _elementPositionHelper.SetInitialPosition(rectangle ?? default, runtimeId ?? string.Empty, GetPosition());
        }

        /// <summary>
        /// A null guard is ignored and the previous one stays. Volatile.Write makes the new
        /// delegate visible to publishes running on other threads.
        /// </summary>
        public void SetSessionGuard(Func<bool> isCurrentSession)
        {
            if (isCurrentSession is null)
            {
                Logger.Trace("Ignoring null archetype session guard");
                return;
            }

            Volatile.Write(ref _isCurrentSession, isCurrentSession);
        }

        /// <summary>
        /// The guard is evaluated for every publish. When it returns false, the callback is dropped
        /// and only a trace line is written.
        /// </summary>
        private void PublishIfCurrent(string eventName, Action publish)
        {
            if (Volatile.Read(ref _isCurrentSession)())
            {
                publish();
                return;
            }

            Logger.Trace($"Skipping stale archetype callback - Event={eventName} / Application={ApplicationType}");
        }

        /// <summary>
        /// When enabled, sends the position, cached full text, visible texts and textId. When
        /// disabled, sends a null position and empty values, without reading the element. It runs
        /// on the thread pool.
        /// </summary>
        public virtual void ApplicationChangedNotification(bool isEnabled, string textId = "")
        {
            _ = Task.Run(() =>
            {
                FocusChanged?.Invoke(ApplicationType.ToString(), isEnabled, isEnabled
                    ? GetPosition()
                    : default(PositionRectangle?), isEnabled ? _fullText : string.Empty, isEnabled ? GetVisibleText() : Array.Empty<string>(), isEnabled ? textId : string.Empty);
            }).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Logger.Trace(t.Exception, "Task.Run Exception");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Length at most 200 is typed and 201 or more is pasted. For example, a 150-character
        /// replacement goes through keystrokes, while a 500-character one goes through the
        /// clipboard.
        /// </summary>
        protected bool ReplaceUsingKeystrokesAndClipboard(string text)
        {
            if (text.Length <= TextLengthThreshold)
            {
                return NativeInputSimulator.SimulateKeyStrokes(text);
            }
            else
            {
                return TextReplacementHelper.ReplaceUsingClipboard(text);
            }
        }

        /// <summary>
        /// Sends the text to the current element's native window handle, which is IntPtr.Zero when
        /// there is no element or the read fails.
        /// </summary>
        protected bool ReplaceUsingSystemMessage(string text)
        {
            return TextReplacementHelper.ReplaceUsingSystemMessage(GetElementNativeWindowHandle(GetCurrentElement()), text);
        }

        // Lazily constructed on first Occurrence invocation so the resolver can
        // capture closures over AutomationAction and the lambdas above safely.
        private readonly Lazy<OccurrenceTextRangeResolver> _occurrenceResolver;
        /// <summary>
        /// First access builds the resolver; later accesses return the same instance.
        /// </summary>
        protected OccurrenceTextRangeResolver OccurrenceResolver => _occurrenceResolver.Value;

        /// <summary>
        /// Searches the parent's subtree, which includes the parent itself, for an Edit control
        /// with the current element's AutomationId, and falls back to the current element. If the
        /// match lacks keyboard focus, it simulates input plus delete and waits 200 ms. The result
        /// replaces _focusedElement.
        /// </summary>
        protected IUIAutomationElement? ReacquireEditElement()
        {
            var windowed = GetCurrentElement();
            if (windowed is null)
            {
                return null;
            }

            IUIAutomationElement? edit = null;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var automationId = windowed.CurrentAutomationId;
                    var noFindCondition = AutomationAction.Invoke().Automation.CreatePropertyCondition(
                        (int)UIA_PropertyIds.UIA_AutomationIdPropertyId, automationId);
                    var controlCondition = AutomationAction.Invoke().Automation.CreatePropertyCondition(
                        (int)UIA_PropertyIds.UIA_ControlTypePropertyId, (int)UIA_ControlTypeIds.UIA_EditControlTypeId);
                    var combined = AutomationAction.Invoke().Automation.CreateAndCondition(
                        noFindCondition, controlCondition);

                    var parentElement = GetParentElement(windowed) ?? windowed;
                    edit = parentElement.FindFirst(TreeScope.TreeScope_Subtree, combined)
                           ?? windowed;

                    if (edit.CurrentHasKeyboardFocus == 0)
                    {
                        NativeInputSimulator.SimulateAndDeleteInput();
                        Task.Delay(200).Wait();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "[OccurrenceResolver] ReacquireEditElement failed");
                    // On any failure the current element is kept, so callers still get a usable
                    // element rather than null.
                    edit = windowed;
                }
            });

            if (edit is not null)
            {
                _focusedElement = edit;
            }

            return edit;
        }

        /// <summary>
        /// The Register helpers below pass this instance as the handler. Most attach to the current
        /// element, while the window ones use _windowElement.
        /// </summary>
        protected void RegisterTextChangeListener()
        {
            TextChangeListener.Register(AutomationAction.Invoke(), GetCurrentElement(), this);
        }

        protected void RegisterUiaScrollListener(bool descendants = false)
        {
            ScrollListener.Register(AutomationAction.Invoke(), GetCurrentElement(), this, descendants);
        }

        protected void RegisterUiaScrollListener(IUIAutomationElement element, bool descendants = false)
        {
            ScrollListener.Register(AutomationAction.Invoke(), element, this, descendants);
        }

        protected void RegisterUiaWindowCloseListener()
        {
            WindowCloseListener.Register(AutomationAction.Invoke(), _windowElement, this);
        }

        protected void RegisterUiaWindowListener()
        {
            WindowListener.Register(AutomationAction.Invoke(), _windowElement, this);
        }

        protected void RegisterStructureChangListener(IUIAutomationElement element)
        {
            StructureChangeListener.Register(AutomationAction.Invoke(), element, this);
        }

        /// <summary>
        /// The scroll and window-move hooks are set up through static HookUpStatic calls, which
        /// receive this instance's handler methods as callbacks.
        /// </summary>
        protected void RegisterWinHookScrollListener()
        {
            ScrollHook.HookUpStatic(ScrollHookEvent, GetCurrentElement());
        }

        protected void RegisterWinHookWindowMoveListener()
        {
            WindowMoveHook.HookUpStatic(WindowMoveHookEvent, _windowElement);
        }

        protected void RegisterBoundingRectangleListener()
        {
            BoundingRectangleListener.Register(AutomationAction.Invoke(), GetCurrentElement(), this);
        }

        // Some apps defer their visible reflow after a text change, so the position read
        // right after the event can be stale. Polling for the settled position is opt-in.
        protected virtual bool WatchDeferredRelayoutAfterTextChange => false;

        /// <summary>
        /// Polls up to six times, 50 ms apart, stopping if a newer text change bumped the version.
        /// It publishes one ScrollChanged on the first non-empty position that differs from the
        /// event position. If the position settles at 120 ms, one publish happens on the third
        /// poll. CompareExchange with 0 and 0 reads the value atomically without changing it.
        /// </summary>
        protected async Task WatchForDeferredRelayoutAsync(PositionRectangle positionAtEvent, int relayoutWatchVersion)
        {
            if (Interlocked.CompareExchange(ref _relayoutWatchVersion, 0, 0) != relayoutWatchVersion)
            {
                return;
            }

            for (var i = 0; i < 6; i++)
            {
                await Task.Delay(50).ConfigureAwait(false);

                if (Interlocked.CompareExchange(ref _relayoutWatchVersion, 0, 0) != relayoutWatchVersion)
                {
                    return;
                }

                var position = GetPosition();
                if (position.Width > 0 && position.Height > 0 && !position.Equals(positionAtEvent))
                {
                    Logger.Debug($"Deferred re-layout detected after text change - atEvent=({positionAtEvent}) / settled=({position})");
                    ScrollChanged?.Invoke(false, position, GetVisibleText());
                    return;
                }
            }
        }

        protected void RegisterTextSelectionChangedListener()
        {
            TextSelectionChangedListener.Register(AutomationAction.Invoke(), GetCurrentElement(), this);
        }

        // Fires once with the current selection state.
        public virtual void RefreshTextSelection()
        {
            FireTextSelectionChanged();
        }

        /// <summary>
        /// Publishes the current size and texts unconditionally. There is no debounce, and no
        /// sequence counter is involved.
        /// </summary>
        public virtual void RefreshWindowSize()
        {
            _ = Task.Run(() => { WindowSizeChanged?.Invoke(GetPosition(), GetVisibleText()); })
            .ContinueWith(t => { if (t.Exception != null) Logger.Trace(t.Exception, "Task.Run Exception"); },
                          TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Captures the mouse position, then finds the selection through TextPattern2. For an empty
        /// selection it uses the caret range if it is active, and it falls back to the plain text
        /// pattern. It turns the range's rectangles into a caret position near the mouse and
        /// publishes on the thread pool only when a position was found.
        /// </summary>
        protected void FireTextSelectionChanged()
        {
            try
            {
                var element = GetCurrentElement();
                if (element is null) return;

                IUIAutomationTextRange? selectionRange = null;
                var isDegenerate = false;
                PositionRectangle? selectionPosition = null;
                var isAtStart = false;
                System.Drawing.Point capturedMousePos = default;

                AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
                {
                    try
                    {
                        capturedMousePos = DraleDex.WindowsApi.WindowTools.GetCursorPosition() ?? default;

                        // Empty selections are detected by comparing the range's start and end
                        // endpoints; equal endpoints mean no text is selected.
                        if (element.GetCurrentPattern(UIA_PatternIds.UIA_TextPattern2Id) is IUIAutomationTextPattern2 textPattern2 
                            && textPattern2.GetSelection() is { Length: > 0 } selection)
                        {
                            selectionRange = selection.GetElement(0);
                            isDegenerate = selectionRange.CompareEndpoints(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
                                selectionRange, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End) == 0;

                            if (!isDegenerate)
                            {
                                var boundingRects = selectionRange.GetBoundingRectangles();
                                var caretResult = TextPatternBoundingRectsHelper.TryGetCaretFromQuads(boundingRects, capturedMousePos);
                                if (caretResult is not null)
                                {
                                    selectionPosition = caretResult.Value.CaretRect;
                                    isAtStart = caretResult.Value.IsAtStart;
                                    Logger.Debug($"FireTextSelectionChanged - isAtStart={isAtStart}, position=({selectionPosition.Value.X},{selectionPosition.Value.Y})");
                                }
                                else
                                {
                                    Logger.Warn($"FireTextSelectionChanged - No bounding rects for non-degenerate selection (len={boundingRects?.Length ?? 0})");
                                }
                            }
                            else
                            {
                                // An empty selection: use the active caret range instead.
                                var degenerateCaretRange = textPattern2.GetCaretRange(out var isActive);
                                // The caret range is used only when the text pattern reports it as
                                // active; otherwise the fallback below may still find a range.
                                if (degenerateCaretRange is not null && isActive != 0)
                                {
                                    selectionRange = degenerateCaretRange;
                                    isAtStart = false;
                                }
                            }
                        }

                        // The plain text pattern path runs only when the TextPattern2 path found
                        // neither a range nor a position.
                        if (selectionRange is null && selectionPosition is null)
                        {
                            var textPattern = TextPatternHelper.GetTextPattern(element);
                            if (textPattern is not null &&
                                textPattern.GetSelection() is { Length: > 0 } patternSelection)
                            {
                                selectionRange = patternSelection.GetElement(0);
                                isDegenerate = selectionRange.CompareEndpoints(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
                                    selectionRange, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End) == 0;
                            }
                        }

                        // isAtStart can only become true for a non-empty selection; an empty
                        // selection always reports the caret as not at the start.
                        if (selectionPosition is null && selectionRange is not null)
                        {
                            var boundingRects = selectionRange.GetBoundingRectangles();
                            var caretResult = TextPatternBoundingRectsHelper.TryGetCaretFromQuads(boundingRects, capturedMousePos);
                            if (caretResult is not null)
                            {
                                selectionPosition = caretResult.Value.CaretRect;
                                isAtStart = !isDegenerate && caretResult.Value.IsAtStart;
                            }
                            else
                            {
                                var candidate = RectangleHelper.ToPositionRectangle(boundingRects);
                                // The combined rectangle is accepted when either dimension is
                                // positive, so a zero-width caret line still counts.
                                if (candidate.Width > 0 || candidate.Height > 0)
                                {
                                    selectionPosition = candidate;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Trace(ex, "Exception in FireTextSelectionChanged during COM calls");
                    }
                });

                // A non-degenerate selection is reduced to a caret at the end nearest the mouse.
                if (!isDegenerate && selectionPosition is { } posRect && posRect.Width > 0)
                {
                    // Example: a rectangle at X 100, Y 50, width 200 and height 20 has mid Y 60.
                    // With the mouse at (120, 60), the left distance squared is 400 and the right
                    // is 32400, so isAtStart is true and the stub sits at X 100. A zero-width
                    // rectangle skips this block and keeps the earlier isAtStart.
                    var relRight = posRect.X + posRect.Width;
                    var relMidY = posRect.Y + posRect.Height / 2.0;
                    var distLeftSq = (capturedMousePos.X - posRect.X) * (capturedMousePos.X - posRect.X) +
                                     (capturedMousePos.Y - relMidY) * (capturedMousePos.Y - relMidY);
                    var distRightSq = (capturedMousePos.X - relRight) * (capturedMousePos.X - relRight) +
                                      (capturedMousePos.Y - relMidY) * (capturedMousePos.Y - relMidY);
                    isAtStart = distLeftSq <= distRightSq;

                    var caretStubRect = new PositionRectangle
                    {
                        X = isAtStart ? posRect.X : posRect.X + posRect.Width,
                        Y = posRect.Y,
                        Width = 0,
                        Height = posRect.Height,
                    };
                    selectionPosition = caretStubRect;
                    Logger.Debug($"FireTextSelectionChanged - SafetyNet: isAtStart={isAtStart}, adjustedPos=({caretStubRect.X},{caretStubRect.Y})");
                }

                if (selectionPosition is not null)
                {
                    Logger.Debug($"FireTextSelectionChanged - Firing: position=({selectionPosition.Value.X},{selectionPosition.Value.Y}), " +
                        $"degenerate={isDegenerate}, isAtStart={isAtStart}, Width={selectionPosition.Value.Width}");
                    // The values captured above are sent on the thread pool, so the subscriber
                    // runs off the calling thread.
                    _ = Task.Run(() => TextSelectionChanged?.Invoke(selectionPosition.Value, isDegenerate, isAtStart))
                              .ContinueWith(t => { if (t.Exception != null) Logger.Trace(t.Exception, "Exception in FireTextSelectionChanged task"); }, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Exception in FireTextSelectionChanged");
            }
        }

        /// <summary>
        /// The base adapter holds nothing to release; subclasses override it when they do.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public virtual SentenceSelection GetSentenceSelectionIndexAndText()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns false when there is no element, pattern, selection or text, when a call fails,
        /// or when the selection is too long. Exactly 100000 characters are accepted, while a read
        /// returning 100001 is rejected.
        /// </summary>
        public virtual bool TryGetUserSelection(out ExactTextSelection? userTextSelection)
        {
            userTextSelection = null;
            var element = GetCurrentElement();
            if (element is null)
            {
                return false;
            }

            ExactTextSelection? textSelection = null;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern is null)
                    {
                        return;
                    }

                    var selection = textPattern.GetSelection();
                    if (selection is null || selection.Length == 0)
                    {
                        return;
                    }

                    var range = selection.GetElement(0);
                    if (range is null)
                    {
                        return;
                    }

                    // Cap the read at MaxTrackedSelectionLength + 1 so we never materialize a multi-megabyte
                    // selection just to discard it; a sentinel char tells us the user picked something too large.
                    var text = range.GetText(MaxTrackedSelectionLength + 1);
                    if (string.IsNullOrEmpty(text))
                    {
                        return;
                    }

                    if (text.Length > MaxTrackedSelectionLength)
                    {
                        Logger.Debug($"TryGetUserSelection: selection exceeds {MaxTrackedSelectionLength} chars; not tracked");
                        return;
                    }

                    // Character offsets are not known here; only the selected text is passed on.
                    textSelection = new ExactTextSelection { Start = -1, End = -1, Text = text };
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in TryGetUserSelection - element may have become stale");
                }
            });

            userTextSelection = textSelection;
            return userTextSelection is not null;
        }

        /// <summary>
        /// Signatures of the swappable strategies: delete the selection, write a replacement over
        /// the selection, and replace an element's whole text.
        /// </summary>
        protected delegate void DeleteDelegate();
        protected delegate bool ReplaceDelegate(string replacement);
        protected delegate bool FullTextReplaceDelegate(IUIAutomationElement element, string replacement);
    }
}
