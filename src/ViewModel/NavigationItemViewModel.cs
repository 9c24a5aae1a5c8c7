using Microsoft.AspNetCore.Components;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// A ViewModel for a single navigation menu item.
    /// </summary>
    /// <remarks>
    /// Contains a navigation address to go to, a display name, and an identifier.
    /// </remarks>
    public class NavigationItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Appended to addresses to build identifiers, for example "Users" becomes
        /// "UsersIdentifier".
        /// </summary>
        private const string IdentifierSuffix = "Identifier";
        private readonly PageViewModel _pageViewModel;
        private string _displayName;

        /// <summary>
        /// Contains a navigation address to go to, a name to display, and an identifier.
        /// </summary>
        public NavigationItemViewModel(string displayName, string navigationAddress)
        {
            DisplayName = displayName;
            NavigationAddress = navigationAddress;
            Identifier = CreateIdentifierFromAddress(navigationAddress);
        }

        /// <summary>
        /// Contains a navigation address to go to, a name to display, and an identifier.
        /// </summary>
        public NavigationItemViewModel(PageViewModel pageViewModel)
            : this(pageViewModel.NavigationMenuDisplayName, pageViewModel.PageAddress)
        {
            // Keeps the menu label in step when the page's display name changes.
            pageViewModel.PropertyChanged += PageViewModelChange;
            _pageViewModel = pageViewModel;
        }

        /// <summary>
        /// Contains a name to display and no navigation address.
        /// </summary>
        public NavigationItemViewModel(string displayName)
        {
            // Items built with only a name have no identifier unless a derived class sets one.
            DisplayName = displayName;
            NavigationAddress = null;
        }

        /// <summary>
        /// Gets a string containing the name being displayed.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set => SetValue(ref _displayName, value);
        }

        /// <summary>
        /// Gets a string containing the relative URL navigation address.
        /// </summary>
        public string NavigationAddress { get; }

        /// <summary>
        /// Gets a string containing a unique identifier for this item.
        /// </summary>
        public string Identifier { get; protected set; }

        /// <summary>
        /// Action to take when this navigation item is clicked. 
        /// </summary>
        /// <param name="navigationManager">The navigation manager.</param>
        /// <param name="navigationMenuViewModel">A wrapper that contains this navigation menu item.</param>
        internal virtual void OnClick(NavigationManager navigationManager, NavigationMenuViewModel navigationMenuViewModel)
        {
            // Items without an address, such as groups, do nothing when clicked.
            if (string.IsNullOrEmpty(NavigationAddress))
            {
                return;
            }
            navigationManager.NavigateTo(NavigationAddress);
        }

        /// <summary>
        /// Utility method for creating identifiers by adding a descriptive suffix.
        /// </summary>
        public static string CreateIdentifierFromAddress(string address)
        {
            return address + IdentifierSuffix;
        }

        private void PageViewModelChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PageViewModel.NavigationMenuDisplayName))
            {
                DisplayName = _pageViewModel.NavigationMenuDisplayName;
            }
        }
    }
}
