using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// A ViewModel that exposes the groups contained in the navigation menu along with
    /// their child navigation items.
    /// </summary>
    public class NavigationMenuViewModel : LocalizedViewModelBase
    {
        private Lazy<IReadOnlyList<NavigationItemGroupViewModel>> _groups;
        private MessageBoxDialogViewModel _messageBox;

        private readonly CompileFarm.CompileFarmConsoleViewModel _farmConsoleViewModel;
        private readonly SecurityConfiguration.SecurityConfigurationNavigationGroupViewModel _securityConfigurationViewModel;
        private readonly WebServerConfiguration.WebServerConfigurationNavigationGroupViewModel _webServerConfigurationViewModel;
        private readonly WebServicesManagement.WebServiceManagementNavigationGroupViewModel _webServiceManagementViewModel;

        /// <summary>
        /// A ViewModel that offers methods for determining navigation
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="messageBox">MessageBox Dialog</param>
        /// <param name="securityConfigurationViewModel">ViewModel for the security configuration navigation group.</param>
        /// <param name="webServerConfigurationViewModel">ViewModel for the web server configuration navigation group.</param>
        /// <param name="webServiceManagementViewModel">ViewModel for the web services management navigation group.</param>
        /// <param name="farmConsoleViewModel">ViewModel for the compile farm console navigation group.</param>
        public NavigationMenuViewModel(
            IStringLocalizer<LocalizedStrings> localizer,
            MessageBoxDialogViewModel messageBox,
            SecurityConfiguration.SecurityConfigurationNavigationGroupViewModel securityConfigurationViewModel,
            WebServerConfiguration.WebServerConfigurationNavigationGroupViewModel webServerConfigurationViewModel,
            WebServicesManagement.WebServiceManagementNavigationGroupViewModel webServiceManagementViewModel,
            CompileFarm.CompileFarmConsoleViewModel farmConsoleViewModel)
            : base(localizer)
        {
            // Groups are built on first access, so the group view models only need to be ready by
            // then; empty groups are dropped.
            _groups = new Lazy<IReadOnlyList<NavigationItemGroupViewModel>>(
                () => CreateItemGroups().Where(g => g != null).ToList());
            _messageBox = messageBox;
            _securityConfigurationViewModel = securityConfigurationViewModel;
            _webServerConfigurationViewModel = webServerConfigurationViewModel;
            _webServiceManagementViewModel = webServiceManagementViewModel;
            _farmConsoleViewModel = farmConsoleViewModel;
        }

        /// <summary>
        /// Passes null for every dependency; Groups then throws on first access.
        /// </summary>
        internal NavigationMenuViewModel()
            : this(null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Gets a list of all the groups in the side navigation menu.
        /// </summary>
        public IReadOnlyList<NavigationItemGroupViewModel> Groups => _groups.Value;

        /// <summary>
        /// Click handler to ensure a page does not have unsaved changes before navigating elsewhere.
        /// </summary>
        /// <param name="pageViewModel">ViewModel containing the save and revert methods</param>
        /// <returns>True if the page can be navigated away from.</returns>
        public virtual async Task<bool> PromptForUnsavedChangesAsync(RevertiblePageViewModel pageViewModel)
        {
            // Clean pages and a null page allow navigation without prompting.
            if (pageViewModel == null || !pageViewModel.IsDirty)
            {
                return true;
            }

            var result = await _messageBox.ShowAsync(
                Localize("UnsavedChangesMessageBox_Title"),
                Localize("UnsavedChangesMessageBox_Message"),
                Localize("UnsavedChangesMessageBox_YesButtonText"),
                Localize("UnsavedChangesMessageBox_NoButtonText"));

            switch (result)
            {
                case MessageBoxResult.Yes:
                    // A failed save keeps the user on the page so changes are not lost.
                    if (!await pageViewModel.SaveAsync())
                    {
                        return false;
                    }
                    break;
                case MessageBoxResult.No:
                    // Choosing No discards the changes by reverting, then navigation proceeds.
                    await pageViewModel.RevertAsync();
                    break;
                case MessageBoxResult.Cancel:
                    // Cancel, including closing the dialog, blocks navigation.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Creates all the items used to build the webpage navigation.
        /// </summary>
        protected virtual IEnumerable<NavigationItemGroupViewModel> CreateItemGroups()
        {
            // The order of these yields sets the order of groups in the menu.
            yield return CreateNavigationItemGroupViewModel(_securityConfigurationViewModel);
            yield return CreateNavigationItemGroupViewModel(_webServerConfigurationViewModel);
            yield return CreateNavigationItemGroupViewModel(_webServiceManagementViewModel);
            yield return CreateNavigationItemGroupViewModel(_farmConsoleViewModel);
        }

        private NavigationItemGroupViewModel CreateNavigationItemGroupViewModel(NavigationGroupViewModel navigationGroupViewModel)
        {
            var items = navigationGroupViewModel.PageViewModels
                .Select(x => GenerateItemForPage(x))
                .Where(x => x != null)
                .ToList();

            // A group whose pages are all hidden or null yields null and is left out of the menu.
            if (!items.Any())
                return null;

            return new NavigationItemGroupViewModel(
                navigationGroupViewModel.DisplayName,
                navigationGroupViewModel.Identifier,
                items);
        }

        private NavigationItemViewModel GenerateItemForPage(PageViewModel pageViewModel)
        {
            // Pages that opt out via ShowInNavigationMenu get no menu item.
            if (pageViewModel == null || !pageViewModel.ShowInNavigationMenu)
            {
                return null;
            }

            return new NavigationItemViewModel(pageViewModel);
        }
    }
}
