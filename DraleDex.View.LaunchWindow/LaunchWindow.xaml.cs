/*
 * Builds the launch window from injected view models and a settings store, giving the window and
 * three child areas separate data contexts and forwarding activation and closing to window
 * view-model commands. A success animation plays on the first activation while the stored flag is
 * unset, and it hides once it stops.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DraleDex.Common;
using DraleDex.View.LaunchWindow.Components;
using DraleDex.ViewModels.LaunchWindow;
using DraleDex.ViewModels.LaunchWindow.Components;
using LottieSharp.WPF;

namespace DraleDex.View.LaunchWindow
{
    /// <summary>
    /// Interaction logic for LaunchWindow.xaml
    /// </summary>
    public partial class LaunchWindow : Window
    {
        public LaunchWindow(
            LaunchWindowViewModel launchWindowViewModel,
            AppEnablementAreaViewModel appEnablementAreaViewModel,
            UserInteractionAreaViewModel userInteractionAreaViewModel,
            MotivationAreaViewModel motivationAreaViewModel,
            AppSettings.IAppSettings appSettingsContext)
        {
            InitializeComponent();
            DataContext = launchWindowViewModel;
            // Each area gets its own view model rather than inheriting the window's, so bindings
            // inside it resolve against that model.
            EnablementArea.DataContext = appEnablementAreaViewModel;
            UserInteractionArea.DataContext = userInteractionAreaViewModel;
            MotivationArea.DataContext = motivationAreaViewModel;
            Activated += (_, _) => launchWindowViewModel.ActivatedCommand.Execute(null);
            Closed += (_, _) => launchWindowViewModel.ClosedCommand.Execute(null);

            // Hidden, not Collapsed, so the animation keeps its layout space; the Activated
            // handler below checks the stored flag separately.
            if (!Flags.IsGalvavio || appSettingsContext.GetSuccessAnimationShown())
            {
                SuccessLottieAnimation.Visibility = Visibility.Hidden;
            }

            Activated += (s, e) =>
            {
                // The flag is set right after playing, so later activations skip the animation.
                if (!appSettingsContext.GetSuccessAnimationShown())
                {
                    SuccessLottieAnimation.PlayAnimation();
                    appSettingsContext.SetSuccessAnimationShown();
                }
            };

            SuccessLottieAnimation.OnStop += (s, e) =>
            {
                SuccessLottieAnimation.Visibility = Visibility.Hidden;
            };
        }
    }
}
