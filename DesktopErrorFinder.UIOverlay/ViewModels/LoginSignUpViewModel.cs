/*
 * Backs a login/sign-up dialog in which each button records an analytics event, opens the matching
 * web page with the system's default handler, and then closes the dialog through CloseAction,
 * which the view must supply. It also reports whether the user is already logged in, as read from
 * app settings.
 */
using DesktopErrorFinder.UIOverlay.Commands;
using System.Windows.Input;
using System;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Analysis;
using System.Diagnostics;
using DraleDex.Analytics;

namespace DesktopErrorFinder.UIOverlay.ViewModels
{
    public class LoginSignUpViewModel
    {
#region Objects

        private readonly IAppSettings _appSettingsContext;
        private readonly IAnalyzer _analyzer;
        private readonly IAnalytics _analytics;

        private ICommand _loginClk;
        private ICommand _signOutClk;
        private ICommand _cancelClk;

#endregion

#region Commands

        public ICommand LoginClk => _loginClk ?? (_loginClk = new CommandHandler(Login, true));

        public ICommand SignupClk => _signOutClk ?? (_signOutClk = new CommandHandler(Signup, true));

        public ICommand CancelClk => _cancelClk ?? (_cancelClk = new CommandHandler(Cancel, true));

        /// <summary>
        /// Called by Cancel and after either page opens, with no null check, so running any command
        /// before this is assigned throws.
        /// </summary>
        public Action CloseAction { get; set; }       

#endregion

        public LoginSignUpViewModel(IAppSettings appSettingsContext, IAnalyzer analyzer,
                                    IAnalytics analytics)
        {
            _appSettingsContext = appSettingsContext;
            _analyzer = analyzer;
            _analytics = analytics;
        }

        

        #region Private methods

        private void Login()
        {
            _analytics.TrackEvent("login_page_opened", "login_signup", "action", "", "", null);
            OpenUrlAndCloseDialog(Constants.LoginUrl);
        }

        private void Signup()
        {
            _analytics.TrackEvent("sign_up_page_opened", "login_signup", "action", "", "", null);
            // A sign-up is recorded twice: once through the analytics service and once as a
            // start_signup event on the analyzer.
            _analyzer.TrackEvent("start_signup", "", "", "", "");
            OpenUrlAndCloseDialog(Constants.SignUpUrl);
        }

        private void OpenUrlAndCloseDialog(string url)
        {
            // UseShellExecute lets the operating system choose the handler for the URL.
            // Process.Start can return null when no new process is started, and disposing releases
            // only the process handle, not the opened page.
            Process.Start(new ProcessStartInfo()
            {

                FileName = new UriBuilder(url).ToString(),
                UseShellExecute = true
            })?.Dispose();
            // The dialog closes only after Process.Start returns, so if it throws, CloseAction is
            // never reached and the dialog stays open.
            Cancel();
        }

        private void Cancel()
        {
            CloseAction();
        }
        #endregion

        /// <summary>
        /// Reads the login state from the settings context on every call, with nothing cached here.
        /// </summary>
        public bool IsUserLogin()
        {
            return _appSettingsContext.IsUserLoggedIn();
        }
    }
}
