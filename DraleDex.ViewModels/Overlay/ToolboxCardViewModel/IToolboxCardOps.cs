/*
 * Declares the toolbox card contract: open and drop-down state, a ToolboxCardStates value,
 * placement, and operations to show it for a MainSentence, hide it, or switch its content to an
 * error, an unavailable mode, an exceeded word count or a service response.
 */
using static DraleDex.Common.Constants;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using System.Windows;

namespace DraleDex.ViewModels.Overlay.ToolboxCardViewModel
{
    public interface IToolboxCardOps
    {
        string CurrentActiveApplication { get; set; }
        string DetectedSourceLanguage { get; set; }
        bool ToolboxCardIsOpen { get; set; }
        bool IsDropDownOpen { get; set; }
        ToolboxCardStates ToolboxCardState { get; set; }
        Rect ToolboxCardPlacementRectangle { get; set; }
        /// <summary>
        /// Both parameters are optional, so a call with no arguments passes an empty message and
        /// showQuilly false.
        /// </summary>
        void SetToolboxCardError(string customMessage = "", bool showQuilly = false);
        void UpdateToolboxCardFromService(string response, MainSentence mainSentence);
        void SetToolboxCardModeNotAvailable(ParaphrasingMode paraphrasingMode);
        void SetToolboxCardWordCountExceeded();
        /// <summary>
        /// Placement is passed in directly as a WPF Rect, rather than as an id, a clicked rectangle
        /// and coordinates as on the other cards.
        /// </summary>
        void ShowToolboxCard(MainSentence mainSentence, Rect placement);
        void HideToolboxCard();
    }
}
