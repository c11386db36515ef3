/*
 * Public surface of the accessibility layer: delegates for the change notifications, and an
 * interface whose events carry window position and text to listeners. Its methods start and stop
 * watching, filter by enabled applications, and locate, scroll to and replace phrases. Lookups and
 * replacements return their results through callbacks instead of return values, while a few
 * queries such as ignore ranges and element position return directly.
 */
using System;
using System.Collections.Generic;
using static DraleDex.Common.Constants;
using DraleDex.Common.Models;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.Controller;
using DraleDex.UIAccess.Common.Model;
namespace DraleDex.UIAccess;

/// <summary>
/// Carries the whole text together with the currently visible pieces as an array.
/// </summary>
public delegate void TextChanged(PositionRectangle windowPosition, string fullText, string[] visibleTexts);

public delegate void PositionChanged(bool started, PositionRectangle windowPosition, string[] texts);

/// <summary>
/// Unlike the other notifications, the window position may be null here; textId comes last and
/// identifies the focused text.
/// </summary>
public delegate void FocusChanged(
    string application,
    bool checkingEnabled,
    PositionRectangle? windowPosition,
    string fullText,
    string[] texts,
    string textId);

public delegate void ScrollChanged(bool started, PositionRectangle windowPosition, string[] visibleTexts);

public delegate void TextInForegroundChanged(bool isInForeground);

public delegate void TextSelectionChanged(PositionRectangle selectionPosition, bool degenerate, bool isAtStart);

/// <summary>
/// Callers that omit the argument get hideWidget set to true.
/// </summary>
public delegate void CleanOverlay(bool hideWidget = true);

public delegate void WindowSizeChanged(PositionRectangle windowPosition, string[] visibleText);

public interface IAutomation
{
    List<SupportedProcess> SupportedProcessList { get; }

    event TextChanged TextChanged;
    event PositionChanged PositionChanged;
    event FocusChanged FocusChanged;
    event ScrollChanged ScrollChanged;
    event TextInForegroundChanged TextInForegroundChanged;
    event TextSelectionChanged TextSelectionChanged;
    event CleanOverlay CleanOverlay;
    event WindowSizeChanged WindowSizeChanged;

    void Start();

    void Stop();

    void RefreshEnabledApplications(List<SupportedApplication> applicationList);

    /// <summary>
    /// The positions are handed to the callback rather than returned.
    /// </summary>
    void GetOnScreenPositions(int start, int end, int range, string phrase,
        Action<List<PositionRectangle>> callback);

    List<TextSpan> GetIgnoreRanges();

    void Replace(int start, int end, int range, string originalPhrase, string replacement,
        Action<bool> callback);

    void ReplaceFullText(string replacement, Action<bool> callback);

    /// <summary>
    /// The callback receives the processed ranges together with their positions, texts, paragraphs
    /// and main sentence properties.
    /// </summary>
    void GetCurrentSentencePhraseAndPosition(List<SentenceRange> sentenceRanges,
        Action<List<SentenceRange>, List<PositionRectangle>, List<string>, Paragraph[], MainSentenceProperties> onSentenceProcessed);

    void RefreshTextSelection();
    
    void RefreshWindowSize();

    void ScrollRangeIntoView(int start, int end, int range, string phrase,
        Action<List<PositionRectangle>> callback);

    PositionRectangle? GetCurrentElementPosition();

    /// <summary>
    /// Returns false when no exact selection is available.
    /// </summary>
    bool TryGetExactSelection(out ExactTextSelection selection);
}
