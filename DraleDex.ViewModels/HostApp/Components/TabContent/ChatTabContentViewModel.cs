/*
 * Pairs the AI chat view model with a login wall for the chat tab. The login wall's callback
 * publishes a SwitchHostAppRequestedTabEvent that targets the CheckText tab, so the host app can
 * move away from chat.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.ViewModels.AiChat;
using DraleDex.ViewModels.Common.Helpers;
using DraleDex.ViewModels.Common.ViewModels;

namespace DraleDex.ViewModels.HostApp.Components.TabContent
{
    public partial class ChatTabContentViewModel : ObservableObject
    {
        /// <summary>
        /// This holds whether the chat tab is currently selected.
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;

        public AiChatViewModel AiChat { get; }

        public AIChatLoginWallViewModel LoginWall { get; }

        public ChatTabContentViewModel(
            IAppSettings appSettings,
            IEventAggregator eventAggregator,
            IBrandSpecificConstants brandSpecificConstants,
            AiChatViewModel aiChatViewModel,
            OpenLoginPage openLoginPage,
            AIChatLoginWallViewModelFactory loginWallFactory)
        {
            AiChat = aiChatViewModel;

            // The factory receives only the tab-switch callback; publishing the event is left to
            // whoever handles SwitchHostAppRequestedTabEvent.
            LoginWall = loginWallFactory.Create(() =>
            {
                eventAggregator.Publish(new SwitchHostAppRequestedTabEvent { TargetTab = HostAppTab.CheckText });
            });
        }
    }
}
