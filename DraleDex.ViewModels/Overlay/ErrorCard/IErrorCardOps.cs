/*
 * Declares the error card contract: callbacks that act on one Error, whether the card is open, the
 * errors it lists, its placement, and operations to show and close it.
 */
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.Controller;
using System.Windows;
using System.Collections.Generic;

namespace DraleDex.ViewModels.Overlay.ErrorCard
{
    public interface IErrorCardOps
    {
        string CurrentActiveApplication { get; set; }
        /// <summary>
        /// These callbacks are settable, so whoever assigns them decides what each card action
        /// does.
        /// </summary>
        System.Action<Error> AddErrorToDictionary { get; set; }
        System.Action<Error, string> FixError { get; set; }
        System.Action<Error> IgnoreError { get; set; }
        System.Action<Error> TurnOffSuggestions { get; set; }
        bool ErrorCardIsOpen { get; set; }
        List<MainError> ErrorsToShow { get; set; }
        Rect ErrorCardPlacementRectangle { get; set; }
        /// <summary>
        /// The clicked highlight arrives as an integer System.Drawing.Rectangle, while placement is
        /// stored as a WPF Rect with double coordinates.
        /// </summary>
        void ShowErrorCard(string errorId, System.Drawing.Rectangle clickedHighlightPosition, double leftPosition, double topPosition);
        void CloseErrorCard(bool ignoreCloseActionTracking);
    }
}
