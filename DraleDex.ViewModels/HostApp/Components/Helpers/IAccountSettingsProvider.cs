using System.Collections.Generic;
using DraleDex.Common.Models.ViewControl;

namespace DraleDex.ViewModels.HostApp.Components.Helpers;

public interface IAccountSettingsProvider
{
    /// <summary>
    /// Gets account settings interaction items.
    /// </summary>
    List<InteractionItem> GetAccountSettingItems();
}
