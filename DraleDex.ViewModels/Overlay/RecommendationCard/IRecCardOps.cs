/*
 * Declares the recommendation card contract, mirroring the error card: apply and ignore callbacks,
 * open state, listed recommendations, placement, and show and close operations.
 */
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.Controller;
using System.Windows;
using System.Collections.Generic;

namespace DraleDex.ViewModels.Overlay.RecommendationCard
{
    public interface IRecCardOps
    {
        /// <summary>
        /// Apply receives an Error and a string, while ignore receives only the Error.
        /// </summary>
        System.Action<Error, string> ApplyRecommendation { get; set; }
        System.Action<Error> IgnoreRecommendation { get; set; }
        bool RecommendationCardIsOpen { get; set; }
        List<MainError> RecommendationsToShow { get; set; }
        /// <summary>
        /// Placement uses the WPF Rect type from System.Windows, with double coordinates.
        /// </summary>
        Rect RecommendationCardPlacementRectangle { get; set; }
        string CurrentActiveApplication { get; set; }
        void ShowRecommendationCard(string recommendationId, System.Drawing.Rectangle clickedHighlightPosition, double leftPosition, double topPosition);
        void CloseRecommendationCard(bool ignoreCloseActionTracking);
    }
}
