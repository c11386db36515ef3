/*
 * Shared base for sidebar tabs. Subclasses supply identity, ordering, assets and analytics
 * metadata. The generated IsSelected setter only raises OnIsSelectedChanged when the value
 * actually changes, and that in turn calls the OnActivated or OnDeactivated hook.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Common.Models;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.AssistantSidebar.Components;

public abstract partial class SidebarTabViewModelBase : ObservableObject, ISidebarTabViewModel
{
    [ObservableProperty]
    private bool _isSelected;

    public abstract AssistantSidebarTab Tab { get; }
    public abstract int Order { get; }
    /// <summary>
    /// Looked up on each read, so it follows the current localization.
    /// </summary>
    public string DisplayName => LocalizationProvider.GetLocalizedString(DisplayNameKey);
    public abstract string AutomationId { get; }
    /// <summary>
    /// Empty until set elsewhere; AssistantSidebarViewModel reports it as the analytics product.
    /// </summary>
    public string CurrentActiveApplication { get; set; } = string.Empty;
    protected abstract string DisplayNameKey { get; }
    public abstract string IconPath { get; }
    public abstract SidebarTabAccent Accent { get; }
    public abstract SidebarTabAnalytics Analytics { get; }

    protected virtual void OnActivated() { }
    protected virtual void OnDeactivated() { }

    partial void OnIsSelectedChanged(bool value)
    {
        if (value)
        {
            OnActivated();
            return;
        }

        OnDeactivated();
    }
}
