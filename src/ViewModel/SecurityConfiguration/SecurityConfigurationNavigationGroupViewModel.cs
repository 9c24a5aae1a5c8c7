using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using static NationalInstruments.WebConfiguration.Resources.LocalizedStrings;

namespace NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration
{
    /// <summary>
    /// Creates individual pages for the security config for the web application to use
    /// </summary>
    public class SecurityConfigurationNavigationGroupViewModel : NavigationGroupViewModel
    {
        /// <inheritdoc/>
        public SecurityConfigurationNavigationGroupViewModel(UsersPageViewModel usersPageViewModel, GroupsPageViewModel groupsPageViewModel,
            PermissionsPageViewModel permissionsPageViewModel, IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer, usersPageViewModel, groupsPageViewModel, permissionsPageViewModel)
        {
        }

        /// <inheritdoc/>
        public override string Identifier => nameof(SecurityConfiguration);

        /// <inheritdoc/>
        public override string DisplayName => Localize(nameof(NavigationMenuGroup_SecurityConfiguration));
    }
}
