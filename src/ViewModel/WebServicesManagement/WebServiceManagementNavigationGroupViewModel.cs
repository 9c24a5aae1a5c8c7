using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServicesManagement
{
    /// <summary>
    /// Provides a view model for the navigation item for the Web Service Management page.
    /// </summary>
    public class WebServiceManagementNavigationGroupViewModel : NavigationGroupViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceManagementNavigationGroupViewModel"/> class.
        /// </summary>
        /// <param name="webServiceManagementPageViewModel">
        /// The <see cref="WebServiceManagementPageViewModel"/>.
        /// </param>
        /// <param name="localizer">The <see cref="LocalizedStrings"/> used for localizing the UI.</param>
        public WebServiceManagementNavigationGroupViewModel(
            WebServiceManagementPageViewModel webServiceManagementPageViewModel,
            IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer, new PageViewModel[] { webServiceManagementPageViewModel })
        {
        }

        /// <inheritdoc />
        public override string Identifier
        {
            // Fixed identifier used for navigation. It must stay stable and is not localized,
            // unlike DisplayName.
            get
            {
                // The group always holds exactly the single management page passed to the
                // constructor.
                return "WebServicesManagement";
            }
        }

        /// <inheritdoc />
        public override string DisplayName
        {
            get
            {
                return Localize(nameof(LocalizedStrings.NavigationMenuGroup_WebServicesManagement));
            }
        }
    }
}
