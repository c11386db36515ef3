/*
 * Contract every per-application archetype implements: taking a focused element, reading full and
 * visible text, locating, scrolling to and replacing phrases by index range, and reporting caret
 * and selection. Instances are disposable.
 */
using System;
using System.Collections.Generic;
using Interop.UIAutomationClient;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;


namespace DraleDex.UIAccess.AppArchetypes;

internal interface IAppArchetype : IDisposable
{
    void SetSessionGuard(Func<bool> isCurrentSession);
    void HandleElement(IUIAutomationElement element);
    SupportedProcess ApplicationType { get; }
    bool InterceptsUnderlineClicks { get; }
    string GetAllText(System.Threading.CancellationToken cancellationToken = default);
    string[] GetVisibleText();
    List<TextSpan> GetIgnoreRanges();
    PositionRectangle GetPosition();

    void RegisterListeners();

    void RefreshTextSelection();
    
    void RefreshWindowSize();

    void SetWindowElement();

    /// <summary>
    /// start, end, range and phrase together identify the target; WordPad passes all four unchanged
    /// to TextPatternHelper.GetRangeElement.
    /// </summary>
    List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase);

    bool Replace(int start, int end, int range, string originalPhrase, string replacement);

    bool ReplaceFullText(string replacement);

    int GetCaretOrSelectionIndex(bool insiderMode);
    string GetPhraseFromDocumentByIndex(int start, int end);

    SentenceSelection GetSentenceSelectionIndexAndText();

    List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range, string phrase);

    /// <summary>
    /// Follows the Try pattern: the boolean tells whether the out selection can be used.
    /// </summary>
    bool TryGetUserSelection(out ExactTextSelection userTextSelection);
}
