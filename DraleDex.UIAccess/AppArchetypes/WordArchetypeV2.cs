/*
 * Connects a focused Word document, found through UI Automation, to Word's COM object model
 * through NetOffice. It uses COM first for text, writability, replacements, the caret sentence and
 * the user selection, and falls back to the base UIA paths whenever a COM call yields nothing or
 * throws. HandleElement sets the state up in order: it locates the document element, connects COM,
 * decides writability, registers listeners, caches _fullText and notifies listeners. _fullText is
 * the shared coordinate space: visible-range offsets, sentence selections, phrase lookups and
 * replacement positions are all indices into it, and Word positions are converted by measuring
 * prefix text. COM members are read under _wordLock, UIA calls run through the automation worker
 * thread's ExecuteSync, and each HandleElement or Dispose cancels the token held by an earlier
 * HandleElement.
 */
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using DraleDex.UIAccess.NativeHelper;
using Interop.UIAutomationClient;
using NLog;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Application = NetOffice.WordApi.Application;
using Task = System.Threading.Tasks.Task;
using DraleDex.UIAccess.Common;

namespace DraleDex.UIAccess.AppArchetypes
{
    internal partial class WordArchetypeV2 : BaseAppArchetype
    {
        /// <summary>
        /// Last writability verdict. HandleElement skips the child-to-document search while it is
        /// true. HandleAutomationEvent uses it to choose between re-checking writability and
        /// refreshing text.
        /// </summary>
        private bool _elementWritable;
        /// <summary>
        /// Replaced by RefreshNotifyCancellationToken. HandleElement checks the current token
        /// between its steps, so a newer call makes an older one stop early.
        /// </summary>
        private CancellationTokenSource _notifyCancellationTokenSource = new();
        /// <summary>
        /// An element whose AutomationId contains any of these entries as a substring is reported
        /// as disabled instead of being attached.
        /// </summary>
        private static readonly List<string> BlockedAutomationIds = ["RootWebArea"];
        private bool _isDisposed;
        /// <summary>
        /// Captured in the constructor. HandleElement ignores calls from any other managed thread,
        /// and a value of 0 would turn that check off.
        /// </summary>
        private int _currentThreadId;

        // NetOffice Word COM instances
        private Application? _wordApp;
        /// <summary>
        /// Document captured at connect time from the running Word instance's ActiveDocument. While
        /// it is null, every COM path returns false or null and the caller takes the UIA route.
        /// </summary>
        private NetOffice.WordApi.Document? _wordDoc;
        /// <summary>
        /// Decimal string of the last native window handle seen. ConnectToWordDocument compares
        /// against it to avoid reconnecting to the same window.
        /// </summary>
        private string _currentNativeWindowHandle = string.Empty;
        /// <summary>
        /// Serializes access to _wordApp and _wordDoc, and the COM calls made on them, across the
        /// worker thread and thread-pool tasks.
        /// </summary>
        private readonly object _wordLock = new();

        // Word range (start, end) of the last resolved sentence
        private (int, int)? _lastSentenceWordRange;

        // Cached per-range-index offsets into _fullText (built during GetVisibleText)
        private int[] _visibleRangeOffsets = [];

        private enum ReverseMapStrategy
        {
            Inversion,
            Anchor,
        }

        private ReverseMapStrategy _reverseStrategy = ReverseMapStrategy.Anchor;

        public override SupportedProcess ApplicationType => SupportedProcess.WinWord;
        protected override Logger Logger { get; } = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Captures the creating thread for HandleElement's thread check. Also installs the delete
        /// and full-text-replace delegates; ReplaceFullText uses FullTextReplaceAction as its UIA
        /// fallback.
        /// </summary>
        public WordArchetypeV2(IUIAutomationElement element, FocusChanged onFocusChanged,
            PositionChanged positionChanged, ScrollChanged scrollChanged, TextChanged textChanged,
            AutomationAction automationAction, WindowSizeChanged onWindowSizeChanged, TextSelectionChanged? onTextSelectionChanged = null)
            : base(element, onFocusChanged, positionChanged, scrollChanged, textChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
        {
            _currentThreadId = Environment.CurrentManagedThreadId;
            DeleteAction = NativeInputSimulator.SimulateSingleDelete;
            FullTextReplaceAction = TextReplacementHelper.ReplaceFullTextUsingTextPattern;
        }

        /// <summary>
        /// The order of steps matters. COM must be connected before IsDocumentWritable, because the
        /// COM verdict needs _wordApp and _wordDoc. _focusedElement must be set before GetAllText,
        /// which returns empty without it. _fullText must be filled before
        /// ApplicationChangedNotification, which sends it to listeners.
        /// </summary>
        public override void HandleElement(IUIAutomationElement e)
        {
            // Calls from a thread other than the constructing one return before any state, token
            // or listener is touched.
            if (_currentThreadId != 0 && _currentThreadId != Environment.CurrentManagedThreadId)
            {
                return;
            }

            // Cancels the token of any HandleElement still running, which then returns at its next
            // cancellation check.
            var token = RefreshNotifyCancellationToken();
            // Clears the disposed flag so a Dispose after this re-attach runs its cleanup again.
            _isDisposed = false;

            // Reset window-scoped state so a stale sentence range from a previous
            // session can never bleed into the first selection query of a new one.
            _lastSentenceWordRange = null;

            var found = e;
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (found == null)
            {
                // A null element reports the application as disabled. _focusedElement is left as
                // it was.
                ApplicationChangedNotification(false);
                return;
            }
            bool isDoc = isDocument(found);
            // The focused element may be a child of the document rather than the
            // document itself. When not canceled, find the actual document.
            if (!isDoc && !_elementWritable)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                IUIAutomationElement? found2 = null;
                // The tree search runs synchronously on the automation worker thread and gets the
                // token, so a newer HandleElement can stop it.
                _ = this.AutomationAction().WorkerThread!.ExecuteSync(() =>
                {
                    found2 = DocumentHelper.TryFindDocument(found, this.AutomationAction(),
                        token);
                });
                if (found2 != null)
                {
                    isDoc = true;
                    found = found2;
                }
            }

            // The check runs on whichever element was settled on, so a found document can still be
            // rejected here.
            if (BlockedAutomationIds.Any(n => GetElementAutomationId(found).Contains(n)))
            {
                ApplicationChangedNotification(false);
                return;
            }

            if (isDoc)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                _focusedElement = found;
                SetWindowElement();

                // Connect to Word via NetOffice
                ConnectToWordDocument(found);

                // Computed after ConnectToWordDocument. If COM could not connect, the verdict
                // comes from UIA.
                _elementWritable = IsDocumentWritable(found);

                if (token.IsCancellationRequested)
                {
                    return;
                }
                RegisterListeners();
                // Uses CancellationToken.None, so the text read finishes even if a newer
                // HandleElement cancelled the token after the last check.
                _fullText = GetAllText(CancellationToken.None);
                CheckWindowState();
                // The runtime id is passed as the text identifier; the focus payload itself
                // carries the native handle.
                var hwnd = GetElementRuntimeId(found);
                ApplicationChangedNotification(_elementWritable, hwnd);
            }
            else
            {
                ApplicationChangedNotification(false);
                _focusedElement = null;
            }
        }

        /// <summary>
        /// Idempotent through _isDisposed. It cancels pending work first, then releases COM
        /// wrappers, then runs base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            // Cancel any pending async operations
            RefreshNotifyCancellationToken();

            // Dispose NetOffice COM instances
            DisposeWordComInstances();

            base.Dispose();
        }

        /// <summary>
        /// Releases the document wrapper before the application wrapper. Errors are only logged at
        /// trace level, so Dispose always continues to base.Dispose.
        /// </summary>
        private void DisposeWordComInstances()
        {
            lock (_wordLock)
            {
                try
                {
                    _wordDoc?.Dispose();
                    _wordDoc = null;
                    _wordApp?.Dispose();
                    _wordApp = null;
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Error disposing Word COM instances");
                }
            }
        }

        /// <summary>
        /// Empty when cancelled or nothing is focused. COM text returning empty, whether from a COM
        /// failure or an empty document, sends the call to the UIA text. Both sources go through
        /// ReplaceLineBreakCharacter, so _fullText has the same line-break form either way.
        /// </summary>
        public override string GetAllText(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested || _focusedElement == null)
            {
                return string.Empty;
            }

            // Primary: try to get text via NetOffice Word COM automation
            var netOfficeText = GetAllTextViaNetOffice();
            if (!string.IsNullOrEmpty(netOfficeText))
            {
                return TextHelper.ReplaceLineBreakCharacter(netOfficeText);
            }

            // Fallback to UIA-based text extraction
            return TextHelper.ReplaceLineBreakCharacter(base.GetAllText(cancellationToken));
        }

        /// <summary>
        /// Returns empty when no document is connected or the read throws; GetAllText takes an
        /// empty result as its signal to use UIA. The Range wrapper is disposed when the scope
        /// ends.
        /// </summary>
        private string GetAllTextViaNetOffice()
        {
            lock (_wordLock)
            {
                try
                {
                    // Use Document.Content.Text instead of Application.ActiveDocument
                    // because the latter focuses the document (unwanted side effect)
                    using var content = _wordDoc?.Content;
                    return content?.Text ?? string.Empty;
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Error getting text via NetOffice, will fallback to UIA");
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads the element's native handle on the worker thread. A zero handle drops the COM
        /// wrappers. The same handle with a live document reuses the connection. Otherwise it
        /// attaches to the running Word instance and takes that instance's ActiveDocument. Any
        /// exception is logged and leaves whatever state was reached.
        /// </summary>
        private void ConnectToWordDocument(IUIAutomationElement element)
        {
            try
            {
                nint wind = 0;
                _ = this.AutomationAction().WorkerThread!.ExecuteSync(() =>
                {
                    wind = element.CurrentNativeWindowHandle;
                });
                if (wind == 0)
                {
                    // CurrentNativeWindowHandle can be momentarily 0. Skip reconnect and
                    // let a later event retry once the element is stable.
                    Logger.Trace("Word document native window handle is 0; skipping COM reconnect");
                    DisposeWordComInstances();
                    _currentNativeWindowHandle = null;
                    return;
                }
                var newHwnd = wind.ToString();

                // Skip reconnect if already connected to this handle
                if (_wordDoc != null && _currentNativeWindowHandle == newHwnd)
                {
                    return;
                }

                // Recorded before the connection succeeds. If GetActiveInstance returns null,
                // _wordDoc stays null, so the next call fails the reuse test at the check above
                // and tries again.
                _currentNativeWindowHandle = newHwnd;

                lock (_wordLock)
                {
                    _wordDoc?.Dispose();
                    _wordDoc = null;

                    var wordApp = Application.GetActiveInstance(buildCacheBehavior: false);
                    if (wordApp == null)
                    {
                        Logger.Trace("No running Word instance found via NetOffice");
                        return;
                    }
                    // The old application wrapper is released only after a new instance was found.
                    // When none is found, _wordApp keeps its previous value while _wordDoc is
                    // null.
                    _wordApp?.Dispose();
                    _wordApp = wordApp;
                     _wordDoc = _wordApp.ActiveDocument;
                    if (_wordDoc != null)
                    {
                        Logger.Trace("Connected to Word document: " + _wordDoc.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error connecting to Word via NetOffice");
            }
        }

        /// <summary>
        /// A conclusive COM verdict wins. For example, an active Protected View returns false
        /// without consulting UIA. A null COM verdict, or no _wordApp at all, defers to the UIA
        /// check on the element, and a null element counts as not writable.
        /// </summary>
        private bool IsDocumentWritable(IUIAutomationElement element)
        {
            // Primary: query the Word COM object. Falls back to UIA if COM is
            // unavailable or inconclusive.
            if (_wordApp != null)
            {
                var comResult = TryIsDocumentWritableViaCom();
                if (comResult.HasValue)
                {
                    return comResult.Value;
                }
            }
            return element != null && isElementWritable(element);
        }

        /// <summary>
        /// Checks in order: an active Protected View window, Document.ReadOnly, reading-only
        /// protection, then Reading Layout; the first hit returns false. It returns null when there
        /// is no app, no document or an exception, so the caller falls back to UIA. Protected View
        /// is checked before the document, so it yields false even with no document. The finally
        /// block releases the three wrappers on every path.
        /// </summary>
        private bool? TryIsDocumentWritableViaCom()
        {
            lock (_wordLock)
            {
                NetOffice.WordApi.ProtectedViewWindow? protectedView = null;
                NetOffice.WordApi.Window? activeWindow = null;
                NetOffice.WordApi.View? view = null;
                try
                {
                    if (_wordApp == null)
                    {
                        return null;
                    }

                    // An active Protected View window means the user is looking at
                    // a protected document, which is not writable.
                    protectedView = _wordApp.ActiveProtectedViewWindow;
                    if (protectedView != null)
                    {
                        Logger.Trace("Word document is in Protected View; treating as not writable");
                        return false;
                    }

                    if (_wordDoc == null)
                    {
                        return null;
                    }
                    if (_wordDoc.ReadOnly)
                    {
                        Logger.Trace("Word Document.ReadOnly is true; treating as not writable");
                        return false;
                    }
                    if (_wordDoc.ProtectionType == NetOffice.WordApi.Enums.WdProtectionType.wdAllowOnlyReading)
                    {
                        Logger.Trace("Word ProtectionType is wdAllowOnlyReading; treating as not writable");
                        return false;
                    }
                    activeWindow = _wordDoc.ActiveWindow;
                    view = activeWindow?.View;
                    if (view?.ReadingLayout == true)
                    {
                        Logger.Trace("Word View.ReadingLayout is true; treating as not writable");
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Error evaluating Word COM writability; will fall back to UIA");
                    return null;
                }
                finally
                {
                    view?.Dispose();
                    activeWindow?.Dispose();
                    protectedView?.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the visible ranges and the first visible offset on the worker thread, normalizes
        /// line breaks, then rebuilds the offset cache. With no element the result is empty and the
        /// cache becomes empty too. The returned strings may be rewritten by
        /// CacheVisibleRangeOffsets.
        /// </summary>
        public override string[] GetVisibleText()
        {
            var visibleTexts = Array.Empty<string>();
            var firstVisibleOffset = 0;
            _ = AutomationAction().WorkerThread!.ExecuteSync(() =>
            {
                var el = GetCurrentElement();
                if (el == null)
                {
                    return;
                }
                visibleTexts = TextPatternHelper.GetVisibleTexts(el);
                firstVisibleOffset = TextPatternHelper.GetFirstVisibleRangeOffset(el);
            });

            visibleTexts = TextHelper.ReplaceLineBreakCharacter(visibleTexts);
            CacheVisibleRangeOffsets(visibleTexts, firstVisibleOffset);
            return visibleTexts;
        }

        /// <summary>
        /// Locates each visible range in _fullText with a cursor that only moves forward, so
        /// repeated text maps to successive places. Example: _fullText "Title\nBody text", first
        /// offset 0, ranges ["Title","Body text"] give offsets [0,6]. The search for "Body text"
        /// starts at 5 and finds it at 6. The array is modified in place, and entries are swapped
        /// for their reconciled text.
        /// </summary>
        private void CacheVisibleRangeOffsets(string[] visibleTexts, int firstVisibleOffset)
        {
            var offsets = new int[visibleTexts.Length];
            // Clamping keeps IndexOf in range when the UIA offset exceeds the cached text, for
            // example right after an edit.
            var searchFrom = Math.Clamp(firstVisibleOffset, 0, _fullText.Length);
            for (var i = 0; i < visibleTexts.Length; i++)
            {
                var rangeText = visibleTexts[i];
                if (string.IsNullOrEmpty(rangeText))
                {
                    // -1 marks a range that Replace cannot translate; Replace sends that range
                    // straight to the base UIA replacement.
                    offsets[i] = -1;
                    continue;
                }
                var index = _fullText.IndexOf(rangeText, Math.Min(searchFrom, _fullText.Length), StringComparison.Ordinal);
                if (index >= 0)
                {
                    offsets[i] = index;
                    searchFrom = index + rangeText.Length;
                    continue;
                }
                // The range text was not found as a whole; reconcile it line by line
                // by trimming off leading characters.
                var (reconciledText, adjustedOffset) = ReconcileRangeWithFullText(rangeText, searchFrom);
                if (reconciledText == null)
                {
                    offsets[i] = -1;
                    Logger.Trace("Visible range {RangeIndex} text not found in full document text; offset set to -1", i);
                    continue;
                }
                // The visible text is replaced with the exact slice of _fullText, so later offsets
                // within this range line up with _fullText.
                visibleTexts[i] = reconciledText;
                offsets[i] = adjustedOffset;
                searchFrom = adjustedOffset + reconciledText.Length;
            }
            _visibleRangeOffsets = offsets;
        }

        /// <summary>
        /// Longest leading label probe (chars) for <see cref="ReconcileRangeWithFullText"/>. Bounds the per-line
        /// IndexOf cost.
        /// </summary>
        private const int MaxLeadingLabelChars = 32;

        /// <summary>
        /// Maps a visible range back to the matching span of the full document text.
        /// Lines are matched independently, each with up to <see cref="MaxLeadingLabelChars"/>
        /// leading characters dropped.
        /// </summary>
        private (string? CleanText, int Offset) ReconcileRangeWithFullText(string rangeText, int indent)
        {
            // The indent argument is used only as the starting search position, clamped to
            // _fullText.
            var searchFrom = Math.Clamp(indent, 0, _fullText.Length);
            var minOffset = -1;
            var maxEnd = -1;
            // Example: _fullText "Intro\nItem one", line "• Item one". The full line fails, " Item
            // one" fails because _fullText has a newline before "Item", and "Item one" matches at
            // 6. The result is ("Item one", 6).
            foreach (var line in rangeText.Split('\n'))
            {
                if (line.Length == 0)
                {
                    continue;
                }
                // Iteration count is capped by MaxLeadingLabelChars so the worst case is 33 IndexOf calls per line.
                var resolvedIndex = -1;
                var resolvedLength = 0;
                // The cap of Length-1 keeps the candidate non-empty. An empty candidate would
                // match at searchFrom and resolve every line trivially. A one-character line is
                // only tried whole.
                var trailerCap = Math.Min(line.Length - 1, MaxLeadingLabelChars);
                for (var trailerLen = 0; trailerLen <= trailerCap; trailerLen++)
                {
                    var candidate = line[trailerLen..];
                    var idx = _fullText.IndexOf(candidate, searchFrom, StringComparison.Ordinal);
                    if (idx >= 0)
                    {
                        resolvedIndex = idx;
                        resolvedLength = candidate.Length;
                        break;
                    }
                }
                if (resolvedIndex < 0)
                {
                    // No suffix matched; skip this line.
                    continue;
                }
                if (minOffset < 0)
                {
                    minOffset = resolvedIndex;
                }
                // Lines keep their document order; a line that matches nothing leaves the span
                // unchanged rather than ending it.
                maxEnd = resolvedIndex + resolvedLength;
                // Thread forward so the next line cannot match earlier than where this one ended.
                searchFrom = maxEnd;
            }
            // Null with -1 means no line matched. The caller then records -1 for the range.
            if (minOffset < 0 || maxEnd <= minOffset)
            {
                return (null, -1);
            }
            var cleanText = _fullText[minOffset..maxEnd];
            return (cleanText, minOffset);
        }

        /// <summary>
        /// Wires window-move, text-change, scroll, window and selection-change listeners. The text
        /// and selection events arrive in HandleAutomationEvent.
        /// </summary>
        public override void RegisterListeners()
        {
            RegisterWinHookWindowMoveListener();
            RegisterTextChangeListener();
            RegisterWinHookScrollListener();
            RegisterUiaWindowListener();
            RegisterTextSelectionChangedListener();
        }

        /// <summary>
        /// start and end are relative to a visible range unless range is the document index. For
        /// example, range 1 with cached offset 6 and start 0, end 4 becomes 6 and 10 in _fullText.
        /// A range index outside the cache, including an empty cache, skips translation.
        /// Document-range requests use the mapped path, and visible ranges use occurrence search.
        /// Every fallback passes the untranslated positions to base.Replace.
        /// </summary>
        public override bool Replace(int start, int end, int range, string originalPhrase, string replacement)
        {
            var targetStart = start;
            var targetEnd = end;

            if (range != AutomationConstants.DocumentRangeIndex && range >= 0 && range < _visibleRangeOffsets.Length)
            {
                var offset = _visibleRangeOffsets[range];
                if (offset < 0)
                {
                    Logger.Trace("Visible range {RangeIndex} offset is -1; falling back to UIA replacement", range);
                    return base.Replace(start, end, range, originalPhrase, replacement);
                }
                targetStart = start + offset;
                targetEnd = end + offset;
            }

            var replaced = range == AutomationConstants.DocumentRangeIndex
                ? ReplaceViaNetOfficeMapped(targetStart, targetEnd, originalPhrase, replacement)
                : ReplaceViaNetOfficeByOccurrence(targetStart, targetEnd, originalPhrase, replacement);
            if (replaced)
            {
                return true;
            }

            return base.Replace(start, end, range, originalPhrase, replacement);
        }

        /// <summary>
        /// Maps a document-range position in _fullText to a Word range; a null mapping means no
        /// Word range was resolved, and the call falls back. After writing, the range is collapsed
        /// to its end and selected, so the caret sits just after the inserted text.
        /// </summary>
        private bool ReplaceViaNetOfficeMapped(int start, int end, string originalPhrase, string replacement)
        {
            lock (_wordLock)
            {
                NetOffice.WordApi.Range? wordRange = null;
                try
                {
                    if (_wordDoc == null || string.IsNullOrEmpty(originalPhrase))
                    {
                        return false;
                    }

                    // Map the known full-text position directly to a Word range.
                    wordRange = FullTextRangeToWordRange(start, end, originalPhrase, windowAware: true);
                    if (wordRange == null)
                    {
                        Logger.Debug("ReplaceViaNetOfficeMapped: could not resolve a verified Word range; falling back to UIA");
                        return false;
                    }

                    wordRange.Text = TextHelper.RestoreLineBreakCharacter(replacement);
                    wordRange.Collapse(NetOffice.WordApi.Enums.WdCollapseDirection.wdCollapseEnd);
                    wordRange.Select();
                    Logger.Debug("Successfully replaced text via NetOffice (mapped)");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Error replacing text via NetOffice (mapped), will fallback to UIA");
                    return false;
                }
                finally
                {
                    wordRange?.Dispose();
                }
            }
        }

        // Trusts _fullText as the reference the checker was shown, rather than
        // re-extracting from Word.
        private bool ReplaceViaNetOfficeByOccurrence(int start, int end, string originalPhrase, string replacement)
        {
            lock (_wordLock)
            {
                NetOffice.WordApi.Range? wordRange = null;
                try
                {
                    if (_wordDoc == null || string.IsNullOrEmpty(originalPhrase))
                    {
                        Logger.Debug(
                            "[GC] ByOccurrence: precondition failed (wordDocNull={0}, phraseEmpty={1}); returning false",
                            _wordDoc == null, string.IsNullOrEmpty(originalPhrase));
                        return false;
                    }

                    var occurrenceIndex = CountOccurrencesBefore(_fullText, originalPhrase, start);
                    Logger.Debug(
                        "[GC] ByOccurrence: occurrenceIndex={0} (phrase occurrences in _fullText before index {1})",
                        occurrenceIndex, start);

                    var searchText = TextHelper.RestoreLineBreakCharacter(originalPhrase);
                    var replaceText = TextHelper.RestoreLineBreakCharacter(replacement);

                    // Plain-text, case-sensitive forward search without wrapping.
                    wordRange = _wordDoc.Content;
                    for (var i = 0; i <= occurrenceIndex; i++)
                    {
                        // When Find succeeds, wordRange is redefined to the matched text, which is
                        // what the Text assignment below overwrites.
                        if (!wordRange.Find.Execute(
                            FindText: searchText,
                            MatchCase: true,
                            MatchWholeWord: false,
                            MatchWildcards: false,
                            MatchSoundsLike: false,
                            MatchAllWordForms: false,
                            Forward: true,
                            Wrap: NetOffice.WordApi.Enums.WdFindWrap.wdFindStop))
                        {
                            Logger.Debug("[GC] ByOccurrence: Find returned false at iter {0}; returning false", i);
                            return false;
                        }
                        if (i < occurrenceIndex)
                        {
                            var prev = wordRange;
                            // The next search covers only the span from the previous match's end
                            // to the end of the document, matching the non-overlapping count. The
                            // old wrapper is released after the new range exists.
                            wordRange = _wordDoc.Range(wordRange.End, _wordDoc.Content.End);
                            prev.Dispose();
                        }
                    }

                    // Guard: the found range must hold exactly the searched text.
                    if (wordRange.Text != searchText)
                    {
                        Logger.Debug("[GC] ByOccurrence: text mismatch; returning false (will fall back to UIA)");
                        return false;
                    }

                    wordRange.Text = replaceText;
                    wordRange.Collapse(NetOffice.WordApi.Enums.WdCollapseDirection.wdCollapseEnd);
                    wordRange.Select();
                    Logger.Debug("[GC] ByOccurrence: successfully replaced at [{0},{1}]", wordRange.Start, wordRange.End);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "[GC] ByOccurrence: exception, will fallback to UIA");
                    return false;
                }
                finally
                {
                    wordRange?.Dispose();
                }
            }
        }

        /// <summary>
        /// Measures how many characters Word's Text reports from position 0 up to wordPosition.
        /// Replacing \r with \n keeps the length, so the result is the prefix text length, which
        /// can differ from wordPosition. A null Text returns wordPosition unchanged. Each call
        /// creates a COM range, so callers that loop pay one COM round trip per call.
        /// </summary>
        private int WordPositionToFullTextIndex(int wordPosition)
        {
            using var prefix = _wordDoc!.Range(0, wordPosition);
            return prefix?.Text?.Replace("\r", "\n").Length ?? wordPosition;
        }

        /// <summary>
        /// Converts both Word endpoints into _fullText indices and normalizes the text's line
        /// breaks. With no document it returns the raw Word positions.
        /// </summary>
        private SentenceSelection ToFullTextSpace(int wordStart, int wordEnd, string? wordText)
        {
            var text = wordText?.Replace("\r", "\n") ?? string.Empty;
            if (_wordDoc == null)
            {
                return new SentenceSelection(wordStart, wordEnd, text);
            }
            return new SentenceSelection(
                WordPositionToFullTextIndex(wordStart),
                WordPositionToFullTextIndex(wordEnd),
                text);
        }

        /// <summary>
        /// Inverse of WordPositionToFullTextIndex. It assumes the prefix length never decreases as
        /// the position grows. Indices of 0 or below return 0. An index whose own position already
        /// maps to itself is returned directly. Otherwise a binary search over [0, Content.End]
        /// finds the smallest position whose prefix length reaches the index, with about log2(End)
        /// COM calls. Example: if every prefix past some point is two characters short, index 10
        /// resolves to position 12. An index beyond the whole text resolves to Content.End.
        /// </summary>
        private int FullTextIndexToWordPosition(int fullTextIndex)
        {
            if (fullTextIndex <= 0)
            {
                return 0;
            }
            var end = _wordDoc!.Content.End;
            if (fullTextIndex <= end)
            {
                // Fast path: if this exact position is a valid anchor, skip the
                // binary search.
                if (WordPositionToFullTextIndex(fullTextIndex) == fullTextIndex)
                {
                    return fullTextIndex;
                }
            }
            // Binary search for the smallest Word position whose prefix's
            // normalized length >= fullTextIndex.
            var lo = 0;
            var hi = end;
            while (lo < hi)
            {
                var mid = lo + (hi - lo) / 2;
                if (WordPositionToFullTextIndex(mid) >= fullTextIndex)
                {
                    hi = mid;
                }
                else
                {
                    lo = mid + 1;
                }
            }
            return lo;
        }

        /// <summary>
        /// Counts non-overlapping matches that start before targetStart, resuming after each match.
        /// Example: "aaaa", phrase "aa", targetStart 3 finds matches at 0 and 2 and returns 2. A
        /// targetStart of 0 or less returns 0. Both call sites reject an empty phrase before
        /// calling.
        /// </summary>
        private static int CountOccurrencesBefore(string text, string phrase, int targetStart)
        {
            var count = 0;
            var searchPos = 0;
            while (searchPos < targetStart)
            {
                var idx = text.IndexOf(phrase, searchPos, StringComparison.Ordinal);
                if (idx < 0 || idx >= targetStart)
                {
                    break;
                }
                count++;
                searchPos = idx + phrase.Length;
            }
            return count;
        }

        /// <summary>
        /// Tries a single COM content write first. If that fails, it hands the element to the UIA
        /// replace delegate; a missing element or delegate, or an exception from it, yields false.
        /// </summary>
        public override bool ReplaceFullText(string replacement)
        {
            if (ReplaceFullTextViaNetOffice(replacement))
            {
                return true;
            }
            var element = GetCurrentElement();
            if (element == null || FullTextReplaceAction == null)
            {
                return false;
            }
            try
            {
                return FullTextReplaceAction(element, replacement);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error replacing full text");
                return false;
            }
        }

        /// <summary>
        /// Overwrites the whole document content. It then sends the application Selection to the
        /// end of the story so the visible caret lands after the new text. Both wrappers are
        /// released in finally.
        /// </summary>
        private bool ReplaceFullTextViaNetOffice(string replacement)
        {
            lock (_wordLock)
            {
                NetOffice.WordApi.Range? wordContent = null;
                NetOffice.WordApi.Selection? selection = null;
                try
                {
                    if (_wordDoc == null)
                    {
                        return false;
                    }

                    wordContent = _wordDoc.Content;
                    if (wordContent == null)
                    {
                        return false;
                    }

                    // Set the document content text
                    wordContent.Text = TextHelper.RestoreLineBreakCharacter(replacement);

                    // Move the caret using Selection (this is what moves the visible caret)
                    if (_wordApp != null)
                    {
                        selection = _wordApp.Selection;
                        selection?.EndKey(NetOffice.WordApi.Enums.WdUnits.wdStory);
                    }

                    Logger.Debug("Successfully replaced full text via NetOffice");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Error replacing full text via NetOffice, will fallback to UIA");
                    return false;
                }
                finally
                {
                    wordContent?.Dispose();
                    selection?.Dispose();
                }
            }
        }

        /// <summary>
        /// Selection changes are forwarded only for writable documents. A text change always drops
        /// the cached sentence range. For a non-writable document it reconnects COM and re-checks
        /// writability, with sender as the UIA fallback element; if that now passes, the text is
        /// cached and listeners are told the document is enabled. For a writable document it
        /// refreshes _fullText, fires TextChanged on the thread pool and then a selection change.
        /// </summary>
        public override void HandleAutomationEvent(IUIAutomationElement sender, int eventId)
        {
            switch (eventId)
            {
                case UIA_EventIds.UIA_Text_TextSelectionChangedEventId:
                    if (_elementWritable)
                    {
                        FireTextSelectionChanged();
                    }
                    // Intentionally NOT firing PositionChanged here.
                    break;
                case UIA_EventIds.UIA_Text_TextChangedEventId:
                    _lastSentenceWordRange = null;
                    // Re-fetch Word COM instances when document state changed, since
                    // the cached document might be stale (e.g. switched to a different Word doc instance)
                    if (!_elementWritable)
                    {
                        if (_focusedElement != null)
                        {
                            ConnectToWordDocument(_focusedElement);
                        }
                        if (IsDocumentWritable(sender))
                        {
                            _elementWritable = true;
                            _fullText = GetAllText(CancellationToken.None);
                            ApplicationChangedNotification(true,"");
                        }
                    }
                    else
                    {
                        var text = GetAllText(CancellationToken.None);
                        _fullText = text;
                        // The delegate reads _fullText when the task runs, not when it is queued.
                        // Its GetVisibleText call also rebuilds the visible-range offset cache
                        // used by Replace. Faults are only logged.
                        _ = Task.Run(() =>
                        {
                            TextChanged?.Invoke(GetPosition(), _fullText, GetVisibleText());
                        }).ContinueWith(t =>
                        {
                            if (t.Exception != null)
                            {
                                Logger.Trace(t.Exception, "Task.Run Exception");
                            }
                        }, TaskContinuationOptions.OnlyOnFaulted);
                        FireTextSelectionChanged();
                    }
                    break;
                default:
                    Logger.Debug("Not supported UIA_EventId");
                    break;
            }
        }

        // Thread safety and application state methods

        /// <summary>
        /// Cancels the notify cancellation token source and creates a new one.
        /// </summary>
        /// <returns>The new cancellation token for the new operation.</returns>
        private CancellationToken RefreshNotifyCancellationToken()
        {
            // Cancelling before disposing means code still holding the old token sees it as
            // cancelled.
            var oldSource = _notifyCancellationTokenSource;
            oldSource?.Cancel();
            oldSource?.Dispose();
            _notifyCancellationTokenSource = new CancellationTokenSource();

            return _notifyCancellationTokenSource.Token;
        }

        /// <summary>
        /// Posts FocusChanged to the thread pool. When disabled it sends no position, empty text,
        /// no visible ranges and an empty handle. Position and visible text are only computed when
        /// enabled and an element is focused, and that GetVisibleText call refreshes the offset
        /// cache. Exceptions from the callback are logged at trace level.
        /// </summary>
        public override void ApplicationChangedNotification(bool isEnabled, string? textId = "")
        {
            _ = Task.Run(() =>
            {
                FocusChanged?.Invoke("Winword", isEnabled, isEnabled && _focusedElement != null ? GetPosition() as PositionRectangle? : null, isEnabled ? _fullText : string.Empty, isEnabled && _focusedElement != null ? GetVisibleText() : [], isEnabled ? _focusedElement?.CurrentNativeWindowHandle.ToString() ?? string.Empty : string.Empty);

            }).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Logger.Trace(t.Exception, "Task.Run Exception");
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Gets the current cursor position using NetOffice (fast, no Find/GoTo needed)
        /// </summary>
        private SentenceSelection? GetCursorPositionViaNetOffice()
        {
            lock (_wordLock)
            {
                NetOffice.WordApi.Selection? selection = null;
                NetOffice.WordApi.Range? sentenceRange = null;
                try
                {
                    Logger.Debug("GetCursorPositionViaNetOffice: start");

                    if (_wordApp == null)
                    {
                        Logger.Debug("GetCursorPositionViaNetOffice: _wordApp is null, returning null");
                        return null;
                    }
                    selection = _wordApp.Selection;
                    if (selection == null)
                    {
                        Logger.Debug("GetCursorPositionViaNetOffice: selection is null, returning null");
                        return null;
                    }
                    Logger.Debug("GetCursorPositionViaNetOffice: selection Start={0}, End={1}", selection.Start, selection.End);

                    // A selection spanning several sentences uses only the first one.
                    sentenceRange = selection.Sentences.FirstOrDefault();
                    if (sentenceRange == null)
                    {
                        Logger.Debug("GetCursorPositionViaNetOffice: no sentence range found, falling back to raw selection");
                        return ToFullTextSpace(selection.Start, selection.End, selection.Text);
                    }

                    var rawSentenceText = sentenceRange.Text?.Replace("\r", "\n") ?? string.Empty;
                    // Trailing whitespace is trimmed off the sentence and its Word range.
                    var sentenceText = rawSentenceText.TrimEnd();
                    var trailingTrimmed = rawSentenceText.Length - sentenceText.Length;

                    Logger.Debug("GetCursorPositionViaNetOffice: sentenceRange Start={0}, End={1}, text length={2} (trimmed {3} trailing)",
                        sentenceRange.Start, sentenceRange.End, sentenceText.Length, trailingTrimmed);

                    if (string.IsNullOrEmpty(sentenceText))
                    {
                        Logger.Debug("GetCursorPositionViaNetOffice: sentence text is empty, falling back to raw selection");
                        return ToFullTextSpace(selection.Start, selection.End, selection.Text);
                    }

                    // Remembered in Word coordinates. HandleElement and each text change reset it
                    // to null.
                    _lastSentenceWordRange = (sentenceRange.Start, sentenceRange.End - trailingTrimmed);

                    // Word positions are indices into Content.Text, which has a
                    // different shape than _fullText; convert the sentence start.
                    var fullTextIndex = _wordDoc == null
                        ? sentenceRange.Start
                        : WordPositionToFullTextIndex(sentenceRange.Start);

                    // Disambiguate duplicate sentences by counting earlier occurrences.
                    var occurrencesBeforeSentence = CountOccurrencesBefore(_fullText, sentenceText, fullTextIndex);
                    Logger.Debug("GetCursorPositionViaNetOffice: fullTextIndex={0}, occurrenceIndex={1}",
                        fullTextIndex, occurrencesBeforeSentence);

                    var searchPos = 0;
                    for (var occ = 0; occ <= occurrencesBeforeSentence; occ++)
                    {
                        var localIdx = _fullText.IndexOf(sentenceText, searchPos, StringComparison.Ordinal);
                        if (localIdx < 0)
                        {
                            // Content.Text and _fullText are produced by different code
                            // paths; safer to return the raw selection than coerce into
                            // the containing sentence's bounds and silently corrupt
                            // downstream Replace offsets.
                            Logger.Debug("GetCursorPositionViaNetOffice: sentence text not found in full text at occurrence {0}, falling back to raw selection", occ);
                            return ToFullTextSpace(selection.Start, selection.End, selection.Text);
                        }
                        if (occ == occurrencesBeforeSentence)
                        {
                            var localStart = localIdx;
                            var localEnd = localIdx + sentenceText.Length;
                            Logger.Debug("GetCursorPositionViaNetOffice: resolved position Start={0}, End={1}, sentenceOffset={2}",
                                localStart, localEnd, localIdx);
                            return new SentenceSelection(localStart, localEnd, sentenceText);
                        }
                        searchPos = localIdx + sentenceText.Length;
                    }
                    Logger.Debug("GetCursorPositionViaNetOffice: exhausted search loop, falling back to raw selection");
                    return ToFullTextSpace(sentenceRange.Start, sentenceRange.End, sentenceRange.Text);
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Error getting cursor position via NetOffice");
                    return null;
                }
                finally
                {
                    sentenceRange?.Dispose();
                    selection?.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the COM reader only. Null is returned whenever COM is unavailable or fails; there
        /// is no UIA fallback here.
        /// </summary>
        public override SentenceSelection? GetSentenceSelectionIndexAndText()
        {
            return GetCursorPositionViaNetOffice();
        }

        /// <summary>
        /// The COM read and any UIA fallback both run synchronously on the automation worker
        /// thread. Success requires a Success result with a non-null selection, and TooLarge
        /// reports failure without trying UIA.
        /// </summary>
        public override bool TryGetUserSelection(out ExactTextSelection? userTextSelection)
        {
            ExactTextSelection? selection = null;
            var succeeded = false;
            AutomationAction().WorkerThread!.ExecuteSync(() =>
            {
                var result = GetUserSelectionViaNetOffice(out selection);
                if (ShouldFallBackToUia(result))
                {
                    // Unavailable / failure: try the base UIA path.
                    succeeded = base.TryGetUserSelection(out selection);
                }
                else
                {
                    // Success, or TooLarge (a genuine rejection — the selection really is
                    // oversized; falling back could only re-clip and either worsen it or
                    // hand back a stale/aliased value).
                    succeeded = result == SelectionReadResult.Success && selection != null;
                }
            });
            userTextSelection = selection;
            return succeeded;
        }

        /// <summary>
        /// Distinguishes why <see cref="GetUserSelectionViaNetOffice"/> produced no tracked
        /// selection. Callers must only fall back to UIA when <see cref="Unavailable"/> —
        /// <see cref="TooLarge"/> is a deliberate rejection, not a read failure.
        /// </summary>
        internal enum SelectionReadResult
        {
            /// <summary>Word COM wasn't available, or the read genuinely failed; safe to try UIA.</summary>
            Unavailable,
            /// <summary>A tracked selection was captured.</summary>
            Success,
            /// <summary>The selection was read but exceeds <see cref="MaxTrackedSelectionLength"/>; UIA won't do better.</summary>
            TooLarge
        }

        /// <summary>
        /// True when a read failure should be retried through the UIA selection path.
        /// </summary>
        internal static bool ShouldFallBackToUia(SelectionReadResult result) =>
            result == SelectionReadResult.Unavailable;

        /// <summary>
        /// Copies _wordApp under the lock, then makes its COM calls after releasing it, so this
        /// read does not wait on other COM work. A collapsed selection, negative start, empty text
        /// or exception gives Unavailable and lets UIA try. Two size checks apply: the Word span,
        /// then the text length. The result carries only the text, with Start and End set to -1.
        /// </summary>
        private SelectionReadResult GetUserSelectionViaNetOffice(out ExactTextSelection? userTextSelection)
        {
            userTextSelection = null;
            Application? capturedWordApp;
            lock (_wordLock)
            {
                capturedWordApp = _wordApp;
            }
            if (capturedWordApp == null)
            {
                return SelectionReadResult.Unavailable;
            }
            Selection? selection = null;
            try
            {
                selection = capturedWordApp.Selection;
                if (selection == null)
                {
                    return SelectionReadResult.Unavailable;
                }
                var rawStart = selection.Start;
                var rawEnd = selection.End;
                if (rawStart < 0 || rawStart >= rawEnd)
                {
                    return SelectionReadResult.Unavailable;
                }
                var length = rawEnd - rawStart;
                if (length > MaxTrackedSelectionLength)
                {
                    Logger.Debug("GetUserSelectionViaNetOffice: selection of {0} chars exceeds {1}; not tracked", length, MaxTrackedSelectionLength);
                    return SelectionReadResult.TooLarge;
                }
                var rawText = selection.Text?.Replace("\r", "\n") ?? string.Empty;
                if (string.IsNullOrEmpty(rawText))
                {
                    return SelectionReadResult.Unavailable;
                }
                if (rawText.Length > MaxTrackedSelectionLength)
                {
                    // The selection text can be longer than its Word range; skip it
                    // when it exceeds the tracked limit.
                    Logger.Debug("GetUserSelectionViaNetOffice: selection text of {0} chars exceeds {1}; not tracked", rawText.Length, MaxTrackedSelectionLength);
                    return SelectionReadResult.TooLarge;
                }

                Logger.Debug("GetUserSelectionViaNetOffice: word=[{0},{1}), {2} chars of text", rawStart, rawEnd, rawText.Length);

                userTextSelection = new ExactTextSelection
                {
                    Start = -1,
                    End = -1,
                    Text = rawText
                };
                return SelectionReadResult.Success;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error getting user selection via NetOffice");
                return SelectionReadResult.Unavailable;
            }
            finally
            {
                selection?.Dispose();
            }
        }

        /// <summary>
        /// Answers from the cached _fullText when the bounds fit inside it. An empty cache or
        /// out-of-range bounds go to the base lookup.
        /// </summary>
        public override string? GetPhraseFromDocumentByIndex(int start, int end)
        {
            if (string.IsNullOrEmpty(_fullText) || start < 0 || end > _fullText.Length || start > end)
            {
                return base.GetPhraseFromDocumentByIndex(start, end);
            }
            return _fullText.Substring(start, end - start);
        }

        /// <summary>
        /// Resolves the phrase to a UIA text range on the worker thread. Rectangles are returned
        /// only when the range does not touch the element's border. Otherwise, and on any exception
        /// or missing text pattern, the list is empty.
        /// </summary>
        public override List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
        {
            var element = GetCurrentElement();
            if (element == null)
            {
                return [];
            }
            var positions = new List<PositionRectangle>();
            AutomationAction().WorkerThread!.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern == null)
                    {
                        return;
                    }
                    var foundedTextRange = ResolveTextRange(textPattern, start, end, range, phrase);
                    if (foundedTextRange != null && !CheckTextRangeTouchesBorder(foundedTextRange, element))
                    {
                        positions = TextPatternHelper.GetTextPositionsInVisibleRange(foundedTextRange);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in GetOnScreenTextPosition - element may have become stale");
                }
            });
            return positions;
        }

        public override List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range, string phrase)
        {
            var element = GetCurrentElement();
            if (element == null)
            {
                return [];
            }
            var positions = new List<PositionRectangle>();
            AutomationAction().WorkerThread!.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern == null)
                    {
                        return;
                    }
                    var foundedTextRange = ResolveTextRange(textPattern, start, end, range, phrase);
                    if (foundedTextRange == null)
                    {
                        return;
                    }
                    // The argument 1 asks UIA to align the range with the top of the view before
                    // the rectangles are measured.
                    foundedTextRange.ScrollIntoView(1);
                    if (!CheckTextRangeTouchesBorder(foundedTextRange, element))
                    {
                        positions = TextPatternHelper.GetTextPositionsInVisibleRange(foundedTextRange);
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
        /// For the document range index, the occurrence resolver is tried first. All other cases,
        /// and a null result from it, go to the position-and-find lookup, then to the variant
        /// without find text.
        /// </summary>
        private IUIAutomationTextRange? ResolveTextRange(IUIAutomationTextPattern textPattern, int start, int end, int range, string phrase)
        {
            if (range == AutomationConstants.DocumentRangeIndex)
            {
                var rangeElement = OccurrenceResolver.ResolveTextRange(phrase, start, end, range, textPattern);
                if (rangeElement != null)
                {
                    return rangeElement;
                }
            }
            return TextPatternHelper.GetRangeElement(start, end, range, phrase, textPattern)
                   ?? TextPatternHelper.GetRangeElementWithoutFindText(start, end, range, phrase, textPattern);
        }
    }
}
