using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;
using System.Windows;

namespace DraleDex.ViewModels.PrivacyPolicyUpdate
{
    /// <summary>
    /// Provides data and actions for the Privacy Policy Update dialog.
    /// </summary>
    public partial class PrivacyPolicyUpdateViewModel : ObservableObject
    {
        private readonly IBrandSpecificConstants _brandSpecificConstants;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivacyPolicyUpdateViewModel"/> class.
        /// </summary>
        /// <param name="brandSpecificConstants">Brand-specific constants such as policy urls.</param>
        public PrivacyPolicyUpdateViewModel(IBrandSpecificConstants brandSpecificConstants)
        {
            _brandSpecificConstants = brandSpecificConstants;
            LaterButtonVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gets the application's icon path.
        /// </summary>
        public string AppLogo => AssetsHelper.ApplicationIcon;

        /// <summary>
        /// Gets the localized text for the Privacy Policy link.
        /// </summary>
        public string PrivacyPolicyUrlText => LocalizationProvider.GetLocalizedString("PrivacyPolicy");

        /// <summary>
        /// Gets the localized text for the Service Terms link.
        /// </summary>
        public string ServiceTermsUrlText => LocalizationProvider.GetLocalizedString("ServiceTerms");

        /// <summary>
        /// Gets the first localized paragraph shown in the prompt.
        /// </summary>
        public string PrivacyPolicyUpdateText1 => LocalizationProvider.GetLocalizedString("PrivacyPolicyUpdateText1");

        /// <summary>
        /// Gets the second localized paragraph shown in the prompt.
        /// </summary>
        public string PrivacyPolicyUpdateText2 => LocalizationProvider.GetLocalizedString("PrivacyPolicyUpdateText2");

        /// <summary>
        /// Gets the third localized paragraph shown in the prompt.
        /// </summary>
        public string PrivacyPolicyUpdateText3 => LocalizationProvider.GetLocalizedString("PrivacyPolicyUpdateText3");

        /// <summary>
        /// Gets the fourth localized paragraph shown in the prompt.
        /// </summary>
        public string PrivacyPolicyUpdateText4 => LocalizationProvider.GetLocalizedString("PrivacyPolicyUpdateText4");

        /// <summary>
        /// Gets the localized 'And' text that connects the policy links.
        /// </summary>
        public string PrivacyPolicyUpdateTextAnd => LocalizationProvider.GetLocalizedString("And");

        /// <summary>
        /// Gets the localized title shown on the dialog.
        /// </summary>
        public string PrivacyPolicyUpdateTitle => LocalizationProvider.GetLocalizedString("PrivacyPolicyUpdateTitle");

        /// <summary>
        /// Gets the Privacy Policy URL for the current brand.
        /// </summary>
        public string PrivacyPolicyUrl => _brandSpecificConstants.PrivacyPolicyUrl;

        /// <summary>
        /// Gets the Service Terms URL for the current brand.
        /// </summary>
        public string ServiceTermsUrl => _brandSpecificConstants.ServiceTermsUrl;

        /// <summary>
        /// Gets the localized accept action label for the primary button.
        /// </summary>
        public string AcceptButtonText => LocalizationProvider.GetLocalizedString("Accept");

        /// <summary>
        /// Gets the localized text shown for the "got it" action.
        /// </summary>
        public string GotItButtonText => LocalizationProvider.GetLocalizedString("GotIt");

        /// <summary>
        /// Gets the localized text for the later/postpone action.
        /// </summary>
        public string LaterButtonText => LocalizationProvider.GetLocalizedString("Later");

        /// <summary>
        /// Gets or sets the visibility of the "Later" button.
        /// </summary>
        [ObservableProperty]
        private Visibility _laterButtonVisibility;
    }
}
