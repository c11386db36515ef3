using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;

namespace DraleDex.ViewModels.Overlay;

public interface IOverlayOps
{
    /// <summary>
    /// Currently active application name
    /// </summary>
    string CurrentActiveApplication { get; set; }

    /// <summary>
    /// Overlay position properties expected by OverlayWindow XAML
    /// </summary>
    double Left { get; set; }
    double Top { get; set; }
    double Width { get; set; }
    double Height { get; set; }

    /// <summary>
    /// Expose a read-only collection used by the View to render red error areas
    /// </summary>
    ReadOnlyObservableCollection<RedLineError> RedLineErrorList { get; }

    /// <summary>
    /// Updates red line area visibility logic
    /// </summary>
    void UpdateRedLineAreaVisibility(bool visible, string? errorId = null);

    /// <summary>
    /// Removes red line errors by error id
    /// </summary>
    void RemoveRedLineErrors(string errorId);

    /// <summary>
    /// Replaces the current red line list with the provided one
    /// </summary>
    void UpdateRedLineErrorList(List<RedLineError> newRedLineList);

    /// <summary>
    /// Moves overlay so that the provided rectangle is covered
    /// </summary>
    void UpdateOverlayPosition(Rectangle rec);


    /// <summary>
    /// Clears the red area and the errors
    /// </summary>
    void ClearErrors();

    /// <summary>
    /// Hides the overlay window
    /// </summary>
    void Hide();

    /// <summary>
    /// Provides the current bounding rectangle for the auxiliary error UI (partial suggestion card)
    /// </summary>
    Func<System.Drawing.Rectangle>? RequestErrorCardBoundingRectangle { get; set; }

    /// <summary>
    /// Provides the current bounding rectangle for the recommendation suggestion card
    /// </summary>
    Func<System.Drawing.Rectangle>? RequestRecommendationCardBoundingRectangle { get; set; }
    
    /// <summary>
    /// Provides the current bounding rectangle for the toolbox (main card only)
    /// </summary>
    Func<System.Drawing.Rectangle>? RequestToolboxCardBoundingRectangle { get; set; }
    
    /// <summary>
    /// Provides the current bounding rectangle for the toolbox dropdown (when GrammarChecker is transformed)
    /// </summary>
    Func<System.Drawing.Rectangle>? RequestToolboxDropDownBoundingRectangle { get; set; }

    /// <summary>
    /// Re-asserts the overlay's topmost Z-position.
    /// </summary>
    Action? EnsureOverlayIsTopmost { get; set; }

    /// <summary>
    /// Fires after <see cref="EnsureOverlayIsTopmost"/> runs.
    /// </summary>
    event Action? TopmostRefreshed;

    void SetSentenceHighlights(MainSentence sentence);
    Rect GetPositionRectfromUnderlins(List<RedLineError> highlights);
    void ClearSentenceHighlights();

    /// <summary>
    /// Hit-tests the currently rendered underlines against a screen point.
    /// Returns true when a hit lands.
    /// </summary>
    bool HitTestUnderlines(System.Drawing.Point screenPoint);
}
