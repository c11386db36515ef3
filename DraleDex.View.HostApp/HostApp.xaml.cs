/*
 * Main host window: it binds to its view model, forwards activation and closing to that view
 * model's commands, plays a one-time success animation and restores the side panel whenever it is
 * activated.
 */
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.ViewModels.HostApp;
using GalvaVio.View.AssistantSidebar;
using System.Windows;

namespace DraleDex.View.HostApp
{
    public partial class HostApp : Window
    {
        public HostApp(
            HostAppViewModel hostAppViewModel,
            IAppSettings appSettingsContext,
            ISidePanelService sidePanelService
        )
        {
            InitializeComponent();
            DataContext = hostAppViewModel;
            Activated += (_, _) => hostAppViewModel.ActivatedCommand.Execute(null);
            Closed += (_, _) => hostAppViewModel.ClosedCommand.Execute(null);

            // The animation starts visible only when the Galvavio flag is set and the animation
            // has not been shown yet.
            if (!Flags.IsGalvavio || appSettingsContext.GetSuccessAnimationShown())
            {
                SuccessLottieAnimation.Visibility = Visibility.Collapsed;
            }
            
            // This handler runs after ActivatedCommand because it is added later. The shown flag
            // is saved right after playing, so later activations skip the animation.
            Activated += (s, e) =>
            {
                if (!appSettingsContext.GetSuccessAnimationShown())
                {
                    SuccessLottieAnimation.PlayAnimation();
                    appSettingsContext.SetSuccessAnimationShown();
                }

                sidePanelService.CloseAndRestore();
            };

            SuccessLottieAnimation.OnStop += (s, e) =>
            {
                SuccessLottieAnimation.Visibility = Visibility.Collapsed;
            };
        }
    }
}
