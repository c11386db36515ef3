/*
 * Creates the login/sign-up view model from the injected services, binds it as the window's data
 * context, and connects the view model's close action and activation command to this window.
 */
using System.Windows;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common.BrandSpecific;
using DraleDex.EventAggregator;
using DraleDex.ViewModels.LogInSignUpDialog;

namespace DraleDex.View.LogInSignUp
{
    /// <summary>
    /// Interaction logic for LoginSignUp.xaml
    /// </summary>
    public partial class LoginSignUp
    {
        public LoginSignUp(IAppSettings appSettings, IAnalytics analytics, IEventAggregator eventAggregator, IBrandSpecificConstants brandSpecificConstants)
        {
            var viewModel = new LoginSignUpViewModel(appSettings, analytics, eventAggregator, brandSpecificConstants);
            DataContext = viewModel;
            InitializeComponent();
            // The window's Close is assigned only when the view model has no close action, so an
            // existing one is kept.
            if (viewModel.CloseAction == null) viewModel.CloseAction = Close;
            // Every activation of the window runs ActivatedCommand with a null parameter.
            Activated += (_, _) => viewModel.ActivatedCommand.Execute(null);
        }
    }
}
