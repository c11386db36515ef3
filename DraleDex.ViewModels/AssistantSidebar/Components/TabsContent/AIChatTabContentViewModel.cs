/*
 * Defines the AI chat tab of the assistant sidebar, sorted by Order 1, with its own accent brushes
 * and analytics metadata. It exposes the injected chat view model and a login wall built from a
 * factory. The login wall gets a callback that publishes a request to switch to the chat history
 * tab. AssistantSidebarViewModel handles that event by selecting the matching tab.
 */
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.ViewModels.AiChat;
using DraleDex.ViewModels.Common.Helpers;
using DraleDex.ViewModels.Common.ViewModels;

namespace DraleDex.ViewModels.AssistantSidebar.Components.TabsContent;

public class AIChatTabContentViewModel : SidebarTabViewModelBase
{
    public override AssistantSidebarTab Tab => AssistantSidebarTab.AIChat;
    public override int Order => 1;
    public override string AutomationId { get; } = "AI Chat";
    protected override string DisplayNameKey => "SidebarTabAIChat";
    public override string IconPath => AssetsHelper.IconAIChat;
    public AiChatViewModel AiChat { get; }
    public AIChatLoginWallViewModel LoginWall { get; }

    /// <summary>
    /// Three tile brush keys paired with three icon brush keys, listed in the same order.
    /// </summary>
    public override SidebarTabAccent Accent { get; } = new(
        TileBrushKeys:
        [
            "BrandSubtle",
            "AccentsAccent4Subtle",
            "AccentsAccent3Subtle"
        ],
        IconBrushKeys:
        [
            "BrandDefault",
            "AccentsAccent4Default",
            "AccentsAccent3Default"
        ]);

    /// <summary>
    /// AssistantSidebarViewModel reports these as the category, the action and the default source
    /// when this tab is selected.
    /// </summary>
    public override SidebarTabAnalytics Analytics { get; } = new(
        EventName: "assistant_interaction",
        Action: "opened-chat-assistant",
        ActionSource: "clicked-ai-chat");

    public AIChatTabContentViewModel(
        IEventAggregator eventAggregator,
        AiChatViewModel aiChatViewModel,
        AIChatLoginWallViewModelFactory loginWallFactory)
    {
        AiChat = aiChatViewModel;
        // The event aggregator is only captured by this lambda, not stored. Each time the callback
        // runs, it publishes a switch to AiChatHistory, which is ignored if no tab with that value
        // exists.
        LoginWall = loginWallFactory.Create(() => eventAggregator.Publish(new SwitchAssistantSidebarRequestedTabEvent
        {
            TargetTab = AssistantSidebarTab.AiChatHistory
        }));
    }
}
