/*
 * Defines the contract a controller implements, combining disposal with mouse-hook listening.
 * Callers query the current application and hook services, forward UI automation events about
 * window position, size, scroll, text and focus, and drive error handling, overlay cleanup,
 * sentence processing and the translation and paraphrasing requests.
 */
using System;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.TextSelection;
using DraleDex.Controller.TextSelection;
using DraleDex.Hooks;
using DraleDex.UIAccess.Common.Model;
using System.Threading;

namespace DraleDex.Controller
{
    public interface IController : IDisposable, IMouseHookListener
    {
        bool CurrentAppSupported();
        string GetCurrentProcessName();
        HoverDetectionService GetHoverDetectionService();
        MouseHook GetMouseHook();
        void IAutomation_PositionChanged(bool started, PositionRectangle newWindowPosition, string[] visibleTexts);
        void IAutomation_WindowSizeChanged(PositionRectangle newWindowPosition, string[] visibleTexts);
        void IAutomation_ScrollChanged(bool started, PositionRectangle newWindowPosition, string[] visibleTexts);
        void IAutomation_TextChanged(PositionRectangle newWindowPosition, string fullText, string[] visibleTexts);
        /// <summary>
        /// Unlike the other automation callbacks, which always receive a rectangle, this one may
        /// get a null window position.
        /// </summary>
        void IAutomation_FocusChanged(string processName, bool checkingEnabled, PositionRectangle? windowPosition, string fullText, string[] texts, string textId);

        void ErrorControl_AddErrorToDictionary(Error error);
        void ErrorControl_IgnoreError(Error error);
        void ErrorControl_FixError(Error error, string fixText);

        void CleanOverlay(bool hideWidget = true);
        void RefreshAuthWallState();
        void NotifyHostWindowResized();
        void ProcessSentence(string? anchorErrorId = null);
        void ReplaceMainSentence(MainSentence mainSentence, string replacementText);
        /// <summary>
        /// The fromOptionChange flag and the cancellation token are passed the same way to the
        /// paraphrasing request below, so the caller can cancel either request.
        /// </summary>
        void TriggerTranslationService(MainSentence mainSentence, TranslationLanguage targetLanguage, bool fromOptionChange, CancellationToken token);
        void TriggerParaphrasingService(MainSentence mainSentence, ParaphrasingMode mode, bool fromOptionChange, CancellationToken token);
        void FocusErrorInDocument(MainError error);
        void SetSidebarOpen(bool isOpen);
    }
}
