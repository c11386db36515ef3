/*
 * Shows a privacy policy update notice whose text and links all come from the view model, and
 * reports the user's choice through DialogResult. The constructor builds the body text with links
 * to the service terms and the privacy policy, each opened in the system's default handler. The
 * window type picks the closing sentence, the accept button label and whether the Later button is
 * shown.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Documents;
using System.Windows.Navigation;
using static DraleDex.Common.Constants;
using DraleDex.ViewModels.PrivacyPolicyUpdate;

namespace DraleDex.View.PrivacyPolicyUpdate
{
    /// <summary>
    /// PrivacyPolicyUpdateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PrivacyPolicyUpdateWindow : Window
    {
        public PrivacyPolicyUpdateWindow(PrivacyPolicyUpdateViewModel privacyPolicyUpdateViewModel, PrivacyPolicyUpdateType windowType)
        {
            Title = "DraleDex";
            AutomationProperties.SetHelpText(this, "PrivacyPolicyUpdate");

            // TextBody and AcceptButton are only assigned inside InitializeComponent, so it must
            // run before the code below uses them.
            InitializeComponent();

            // Only a Toast window shows the Later button; otherwise its visibility is left as the
            // view model already has it.
            if (windowType == PrivacyPolicyUpdateType.Toast)
            {
                privacyPolicyUpdateViewModel.LaterButtonVisibility = Visibility.Visible;
            }
            this.DataContext = privacyPolicyUpdateViewModel;

            // new Uri throws if the URL string is not an absolute URI.
            var textPP = new Hyperlink(new Run(privacyPolicyUpdateViewModel.PrivacyPolicyUrlText))
            { NavigateUri = new Uri(privacyPolicyUpdateViewModel.PrivacyPolicyUrl) };
            textPP.RequestNavigate += Hyperlink_RequestNavigate;

            var textST = new Hyperlink(new Run(privacyPolicyUpdateViewModel.ServiceTermsUrlText))
            { NavigateUri = new Uri(privacyPolicyUpdateViewModel.ServiceTermsUrl) };
            textST.RequestNavigate += Hyperlink_RequestNavigate;

            // The resulting order is Text1, the service terms link, the "and" text, the privacy
            // policy link, then Text2.
            TextBody.Inlines.Add(new Run(privacyPolicyUpdateViewModel.PrivacyPolicyUpdateText1 + " "));
            TextBody.Inlines.Add(textST);
            TextBody.Inlines.Add(new Run(" " + privacyPolicyUpdateViewModel.PrivacyPolicyUpdateTextAnd + " "));
            TextBody.Inlines.Add(textPP);
            TextBody.Inlines.Add(new Run(privacyPolicyUpdateViewModel.PrivacyPolicyUpdateText2 + " "));

            // This is the label for App and any other type; only Toast replaces it below.
            AcceptButton.Content = privacyPolicyUpdateViewModel.GotItButtonText;
            switch (windowType)
            {
                case PrivacyPolicyUpdateType.Toast:
                    TextBody.Inlines.Add(new Run(privacyPolicyUpdateViewModel.PrivacyPolicyUpdateText3));
                    AcceptButton.Content = privacyPolicyUpdateViewModel.AcceptButtonText;
                    break;
                case PrivacyPolicyUpdateType.App:
                    // Started from inside the app. Confirm Privacy Policy
                    TextBody.Inlines.Add(new Run(privacyPolicyUpdateViewModel.PrivacyPolicyUpdateText4));
                    break;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Shell execute is needed so the operating system opens the URL in the default browser
            // instead of treating it as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true
            });
            e.Handled = true;
        }

        private void Accept_Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true; this only
            // works when the window was opened with ShowDialog.
            base.DialogResult = true;
        }

        private void Later_Button_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
        }
    }
}
