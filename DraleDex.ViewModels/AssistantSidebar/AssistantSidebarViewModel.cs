/*
 * Holds the assistant sidebar's tab list and which tab is selected. The tabs arrive injected and
 * are sorted by Order. The constructor restores the last saved tab, or falls back to the first
 * tab. Every later change to SelectedTab goes through OnSelectedTabChanged, which marks each tab's
 * IsSelected flag, saves the choice to settings and reports an analytics action. Selection can
 * come from SelectTab, which may carry its own action source, or from a
 * SwitchAssistantSidebarRequestedTabEvent published on the event aggregator. Dispose unsubscribes
 * from that event and disposes any tab that implements IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.AppSettings;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.AssistantSidebar.Components;

namespace DraleDex.ViewModels.AssistantSidebar;

public partial class AssistantSidebarViewModel : ObservableObject, IDisposable
{
    private readonly IAppSettings _appSettings;
    private readonly IEventAggregator _eventAggregator;
    private readonly Analytics.IAnalytics _analytics;
    /// <summary>
    /// True only until the constructor finishes; while it is set, OnSelectedTabChanged saves the
    /// tab but reports no analytics.
    /// </summary>
    private bool _isInitializing = true;

    [ObservableProperty]
    private ISidebarTabViewModel? _selectedTab;

    /// <summary>
    /// Action source passed from SelectTab to OnSelectedTabChanged for one selection, then cleared;
    /// when it is null, the tab's own Analytics.ActionSource is reported.
    /// </summary>
    private string? _selectionActionSourceOverride;

    public string Title => BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("AssistantSidebarTitle"));

    public IReadOnlyList<ISidebarTabViewModel> Tabs { get; }
    public string TitlebarIcon => AssetsHelper.BrandIcon;
    public Func<Rectangle>? RequestBoundingRectangle { get; set; }

    public AssistantSidebarViewModel(
        IAppSettings appSettings,
        IEventAggregator eventAggregator,
        Analytics.IAnalytics analytics,
        IEnumerable<ISidebarTabViewModel> tabs)
    {
        _appSettings = appSettings;
        _eventAggregator = eventAggregator;
        _analytics = analytics;

        // OrderBy is a stable sort, so tabs with equal Order keep their injection order; tabs with
        // Order 2 and 1 come out as the Order 1 tab first.
        List<ISidebarTabViewModel> orderedTabs = [.. tabs.OrderBy(tab => tab.Order)];
        Tabs = [.. orderedTabs];

        // Writing the backing field instead of the property skips the change handler, so startup
        // neither saves nor tracks. An unknown saved tab falls back to the first tab, and an empty
        // list leaves it null.
        _selectedTab = FindTab(_appSettings.GetAssistantSidebarSelectedTab()) ?? Tabs.FirstOrDefault();
        // Called by hand because the field assignment above does not raise OnSelectedTabChanged.
        SyncSelectionState(_selectedTab);
        _isInitializing = false;

        _eventAggregator.Subscribe<SwitchAssistantSidebarRequestedTabEvent>(OnSwitchTabRequested);
    }

    private void TrackTabSelection(ISidebarTabViewModel tab, string actionSource)
    {
        _analytics.TrackAction(
            category: tab.Analytics.EventName,
            action: tab.Analytics.Action,
            source: actionSource,
            appState: "user",
            product: tab.CurrentActiveApplication);
    }

    private void SyncSelectionState(ISidebarTabViewModel? selectedTab)
    {
        foreach (ISidebarTabViewModel tab in Tabs)
        {
            // Reference equality leaves at most one tab selected, and none when selectedTab is
            // null; changing IsSelected fires the tab's activate or deactivate hook.
            tab.IsSelected = ReferenceEquals(tab, selectedTab);
        }
    }

    private void OnSwitchTabRequested(SwitchAssistantSidebarRequestedTabEvent switchTabEvent)
    {
        if (switchTabEvent is null)
        {
            return;
        }

        ISidebarTabViewModel? targetTab = FindTab(switchTabEvent.TargetTab);
        if (targetTab is not null)
        {
            // No override is set on this path, so the tab's default action source is reported;
            // targets with no matching tab are ignored.
            SelectedTab = targetTab;
        }
    }

    /// <summary>
    /// <para>Selects the associated view of the specified tab.</para>
    /// </summary>
    /// <param name="actionSource">
    /// Overrides the action source reported for this selection.
    /// The existing analytics behavior is preserved when this parameter is not provided.
    /// </param>
    public void SelectTab(AssistantSidebarTab tab, string? actionSource = null)
    {
        ISidebarTabViewModel? requestedTab = FindTab(tab);
        if (requestedTab is null)
        {
            return;
        }

        // Choosing the tab that is already selected does not change the property, so nothing is
        // saved. It is tracked only when the caller gives an explicit source.
        if (ReferenceEquals(requestedTab, SelectedTab))
        {
            if (!string.IsNullOrWhiteSpace(actionSource))
            {
                TrackTabSelection(requestedTab, actionSource);
            }

            return;
        }

        // Must be set before assigning SelectedTab, because the change handler reads it at once
        // and then clears it.
        _selectionActionSourceOverride = actionSource;
        SelectedTab = requestedTab;
    }

    private ISidebarTabViewModel? FindTab(AssistantSidebarTab tab)
    {
        return Tabs.FirstOrDefault(candidate => candidate.Tab == tab);
    }

    public Rectangle GetBoundingRectangle()
    {
        // Returns Rectangle.Empty when no view has supplied the delegate.
        return RequestBoundingRectangle?.Invoke() ?? Rectangle.Empty;
    }

    partial void OnSelectedTabChanged(ISidebarTabViewModel? value)
    {
        // Runs before the null check, so clearing the selection deselects every tab.
        SyncSelectionState(value);

        if (value is null)
        {
            return;
        }

        _appSettings.SetAssistantSidebarSelectedTab(value.Tab);

        if (_isInitializing)
        {
            return;
        }

        TrackTabSelection(value, _selectionActionSourceOverride ?? value.Analytics.ActionSource);
        // Cleared so that a later selection made by the event does not reuse this caller's source.
        _selectionActionSourceOverride = null;
    }

    public void Dispose()
    {
        _eventAggregator.Unsubscribe<SwitchAssistantSidebarRequestedTabEvent>(OnSwitchTabRequested);

        // Only tabs that implement IDisposable are disposed; the others are left alone.
        foreach (IDisposable disposable in Tabs.OfType<IDisposable>())
        {
            disposable.Dispose();
        }
    }
}
