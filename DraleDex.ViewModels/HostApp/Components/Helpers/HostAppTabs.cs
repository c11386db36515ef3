/*
 * Groups the view models of the five host app tabs into one object. It takes them through the
 * constructor and exposes them as get-only properties, so the set is fixed once built and
 * consumers reach each tab through a single dependency.
 */
using DraleDex.ViewModels.HostApp.Components.TabContent;

namespace DraleDex.ViewModels.HostApp.Components.Helpers;

public class HostAppTabs
{
    public HostAppTabs(
        HomeTabContentViewModel   home,
        ChatTabContentViewModel   chat,
        InsiderTabContentViewModel insider,
        SettingsTabContentViewModel settings,
        WritingStudioTabContentViewModel writingStudio)
    {
        this.Home           = home;
        this.Chat           = chat;
        this.Insider        = insider;
        this.Settings       = settings;
        this.WritingStudio  = writingStudio;
    }

    public HomeTabContentViewModel    Home          { get; }
    public ChatTabContentViewModel    Chat          { get; }
    public InsiderTabContentViewModel Insider       { get; }
    public SettingsTabContentViewModel Settings     { get; }
    public WritingStudioTabContentViewModel WritingStudio { get; }

}
