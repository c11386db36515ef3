using System.Collections.Generic;
using DraleDex.Common.Models.ViewControl;

namespace DraleDex.ViewModels.LaunchWindow;

public interface IInteractionItemsProvider
{
    /// <summary>
    /// Gets interaction items based on current AppState mode.
    /// </summary>
    List<InteractionItem> GetInteractionItems();
}
