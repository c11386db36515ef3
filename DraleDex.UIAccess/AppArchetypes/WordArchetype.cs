/*
 * Tracks a document editor that must be handled on the thread that built the archetype. Each
 * HandleElement call on that thread cancels the previous call's token, finds a document element
 * (searching below the focused one if needed), rejects blocked automation ids and reports the
 * element as enabled only when it is writable. Returned text is passed through
 * TextHelper.ReplaceLineBreakCharacter. Text-change events either switch a read-only element to
 * writable or refresh _fullText and raise TextChanged. Notifications go out on thread-pool tasks,
 * and faults there are only logged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Interop.UIAutomationClient;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using DraleDex.UIAccess.NativeHelper;
using NLog;
using LogManager = NLog.LogManager;

namespace DraleDex.UIAccess.AppArchetypes {
    internal class WordArchetype : BaseAppArchetype
    {
        /// <summary>
        /// These ids match the UIA constants of the same names and are handled in
        /// HandleAutomationEvent.
        /// </summary>
        private const int UIA_Text_TextSelectionChangedEventId = 20014;
        private const int UIA_Text_TextChangedEventId = 20015;

        public override SupportedProcess ApplicationType => SupportedProcess.Winword;

        protected override Logger Logger { get; } = LogManager.GetCurrentClassLogger();

        public WordArchetype(IUIAutomationElement element, FocusChanged onFocusChanged, PositionChanged positionChanged,
        ScrollChanged scrollChanged, TextChanged textChanged, AutomationAction automationAction,
        WindowSizeChanged onWindowSizeChanged, TextSelectionChanged onTextSelectionChanged = null) : 
        base(element, onFocusChanged, positionChanged, scrollChanged, textChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
        {
            // HandleElement ignores calls that arrive on any thread other than this one.
            _currentThreadId = Thread.CurrentThread.ManagedThreadId;
            // Deletion is a simulated single delete key, and full-text replacement goes through
            // the text pattern.
            DeleteAction = NativeInputSimulator.SimulateSingleDelete;
            FullTextReplaceAction = TextReplacementHelper.ReplaceFullTextUsingTextPattern;
        }
        
        /// <summary>
        /// Set in HandleElement and switched to true by a text-change event. While true,
        /// HandleElement skips the document search for elements that are not documents.
        /// </summary>
        private bool _elementWritable;
        private bool _isDisposed;
        /// <summary>
        /// Matched by substring, so any automation id that contains an entry is rejected.
        /// </summary>
        private static readonly List<string> BlockedAutomationIds = new List<string>
        {
            "RootWebArea", 
        };

        private string _currentNativeWindowHandle = string.Empty;

        /// <summary>
        /// Per-notification cancellation; new registration cancels the previous one.
        /// </summary>
        private CancellationTokenSource _notifyCancellationTokenSource = new CancellationTokenSource();

        private int _currentThreadId;
        
       
        public override void HandleElement(IUIAutomationElement e)
        {
            //Word doesn't like being handled on several Threads
            if (_currentThreadId != 0 && _currentThreadId != Thread.CurrentThread.ManagedThreadId)
                return;

            // Cancels the token held by any earlier HandleElement call and takes a new one, so
            // only the newest call carries on past its cancellation checks.
            var ct = RefreshNotifyCancellationToken();
            // Reset so a later Dispose runs its cancellation again.
            _isDisposed = false;
            
            var element = e;
            if (ct.IsCancellationRequested)
                return;

            if (element == null)
            {
                ApplicationChangedNotification(false);
                return;
            }
            
            var isElementDocument = isDocument(element);

            //no document found
            if (!isElementDocument && !_elementWritable)
            {
                if (ct.IsCancellationRequested)
                    return;
                // The search runs on the worker thread with the token; if it finds a document,
                // that element replaces the one passed in.
                IUIAutomationElement foundElement = null;
                AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
                    foundElement = DocumentHelper.TryFindDocument(element, AutomationAction.Invoke(), ct));

                if (foundElement != null)
                {
                    isElementDocument = true;
                    element = foundElement;
                }
            }

            //if id is on blocked list return
            if (BlockedAutomationIds.Any(n => GetElementAutomationId(element).Contains(n) ))
            {
                // Blocked ids are rejected before any state is stored.
                ApplicationChangedNotification(false);
                return;
            }
            
            if (isElementDocument)
            {
                if (ct.IsCancellationRequested)
                    return;
                //check if the element is writable
                _elementWritable = isElementWritable(element);

                if (ct.IsCancellationRequested)
                    return;
                // A read-only document is still stored and its listeners registered, so a later
                // text-change event can enable it without a new HandleElement call.
                _focusedElement = element;
                SetWindowElement();
                RegisterListeners();
                _fullText = GetAllText();
                CheckWindowState();
                var id = GetElementRuntimeId(element);
                ApplicationChangedNotification(_elementWritable, id);
            }
            else
            {
                ApplicationChangedNotification(false);
                // Clearing the element makes GetAllText return an empty string until a document is
                // accepted again.
                _focusedElement = null;
                return;
            }
        }

        /// <summary>
        /// Runs once until HandleElement resets _isDisposed. The pending token is cancelled before
        /// base cleanup, so an in-flight HandleElement stops at its next check.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            RefreshNotifyCancellationToken();

            base.Dispose();
        }

        /// <summary>
        /// Returns an empty string when cancelled or when no element is stored.
        /// </summary>
        public override string GetAllText(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested || _focusedElement == null)
                return string.Empty;
            return TextHelper.ReplaceLineBreakCharacter(base.GetAllText(cancellationToken));
        }

        public override string[] GetVisibleText()
        {
            return TextHelper.ReplaceLineBreakCharacter(base.GetVisibleText());
        }

        /// <summary>
        /// Returns an empty list when the element is gone, there is no pattern, the range is
        /// unresolved or touches the border, or an exception occurs.
        /// </summary>
        public override List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
        {
            IUIAutomationElement element = GetCurrentElement();   
            if (element == null) return new List<PositionRectangle>();
            List<PositionRectangle> rect = new List<PositionRectangle>();
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern == null)
                        return;
                    var textRangeElement = ResolveTextRange(textPattern, start, end, range, phrase);

                    if (textRangeElement != null && !CheckTextRangeTouchesBorder(textRangeElement, element))
                    {
                        rect = TextPatternHelper.GetTextPositionsInVisibleRange(textRangeElement);
                    }
                }
                catch (Exception e)
                {
                    Logger.Trace(e, "Exception in GetOnScreenTextPosition - element may have become stale");
                }
            });
            return rect;
        }

        /// <summary>
        /// Unlike GetOnScreenTextPosition, it scrolls the range first and checks the border only
        /// afterwards.
        /// </summary>
        public override List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range, string phrase)
        {
            IUIAutomationElement element = GetCurrentElement();   
            if (element == null) return new List<PositionRectangle>();
            List<PositionRectangle> rect = new List<PositionRectangle>();
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern == null)
                        return;
                    var textRange = ResolveTextRange(textPattern, start, end, range, phrase);

                    if (textRange != null)
                    {
                        textRange.ScrollIntoView(1); // Align to top of viewport
                        // Check again after scrolling
                        if (!CheckTextRangeTouchesBorder(textRange, element))
                        {
                            rect = TextPatternHelper.GetTextPositionsInVisibleRange(textRange);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Trace(e, "Exception in ScrollRangeIntoViewAndGetPositions - element may have become stale");
                }
            });
            return rect;
        }

        /// <summary>
        /// Resolves the range via OccurrenceResolver, then by phrase, then without FindText. Called inside WorkerThread.ExecuteSync by GetOnScreenTextPosition and ScrollRangeIntoViewAndGetPositions.
        /// </summary>
        private IUIAutomationTextRange ResolveTextRange(IUIAutomationTextPattern textPattern, int start, int end, int range, string phrase)
        {
            // Occurrence resolution is tried only for the whole-document range index; for other
            // indices it goes straight to the two TextPatternHelper lookups.
            if (range == AutomationConstants.DocumentRangeIndex)
            {
                var resolved = OccurrenceResolver.ResolveTextRange(phrase, start, end, range, textPattern);
                if (resolved != null) return resolved;
            }

            return TextPatternHelper.GetRangeElement(start, end, range, phrase, textPattern)
                   ?? TextPatternHelper.GetRangeElementWithoutFindText(start, end, range, phrase, textPattern);
        }
        
        /// <summary>
        /// Scroll changes come from a WinHook listener rather than the UIA scroll listener.
        /// </summary>
        public override void RegisterListeners()
        {
            RegisterWinHookWindowMoveListener();
            RegisterTextChangeListener();
            RegisterWinHookScrollListener();
            RegisterUiaWindowListener();
            RegisterTextSelectionChangedListener();
        }

        public override void HandleAutomationEvent(IUIAutomationElement sender, int eventId)
        {
            switch (eventId)
            {
                case UIA_Text_TextSelectionChangedEventId:
                {
                    // Selection changes on a read-only element are ignored.
                    if (!_elementWritable)
                        return;
                    FireTextSelectionChanged();
                    return;
                }
                case UIA_Text_TextChangedEventId:
                {
                    // The text is read once before the writability check, so both paths store the
                    // same snapshot.
                    var currentText = GetAllText();
                    if (!_elementWritable)
                    {
                        // A read-only sender is ignored. One that has become writable is switched
                        // to enabled and announced, without raising TextChanged for this event.
                        if (!isElementWritable(sender))
                        {
                            return;
                        }

                        _elementWritable = true;
                        _fullText = currentText;
                        
                        ApplicationChangedNotification(true);
                        return;
                    }

                    _fullText = currentText;
                    // TextChanged runs on a thread-pool task and reads _fullText when it runs, so
                    // a later event may have replaced it by then. Faults are logged at trace level
                    // by the OnlyOnFaulted continuation.
                    Task.Run(() => TextChanged?.Invoke(GetPosition(), _fullText, GetVisibleText()))
                        .ContinueWith(t =>
                        {
                            if (t.Exception != null)
                            {
                                Logger.Trace(t.Exception, "Task.Run Exception");
                            }
                        }, TaskContinuationOptions.OnlyOnFaulted);
                    
                    // The selection event fires right after the text-change task is queued,
                    // without waiting for it.
                    FireTextSelectionChanged();
                    return;
                }

                default:
                    Logger.Debug("Not supported UIA_EventId");
                    return;
            }
        }

        /// <summary>
        /// Cancelling the old source signals every holder of its token before the new source takes
        /// its place.
        /// </summary>
        private CancellationToken RefreshNotifyCancellationToken()
        {
            _notifyCancellationTokenSource.Cancel();
            _notifyCancellationTokenSource = new CancellationTokenSource();
            return _notifyCancellationTokenSource.Token;
        }

        public override void ApplicationChangedNotification(bool isEnabled, string textId = "")
        {
            Task.Run(() =>
            {
                // When disabled, position is null, text and handle are empty and visible text is
                // an empty array. Position and visible text also need _focusedElement to be
                // non-null when the task runs.
                FocusChanged?.Invoke(
                    "Winword",
                    isEnabled,
                    isEnabled && _focusedElement != null ? GetPosition() : null,
                    isEnabled ? _fullText: string.Empty,
                    isEnabled && _focusedElement != null ? GetVisibleText() : Array.Empty<string>(),
                    isEnabled ? _focusedElement?.CurrentNativeWindowHandle.ToString() ?? string.Empty : string.Empty);
            }).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Logger.Trace(t.Exception, "Task.Run Exception");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
