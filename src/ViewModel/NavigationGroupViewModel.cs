using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using System.Collections.Generic;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// A ViewModel for a group of navigation items.
    /// </summary>
    /// <remarks>
    /// Contains its own identifier to help NavigationMenuViewModel determine view, as well as
    /// a list of navigation pages. It's important to have this in a separate, abstract class since the
    /// development for these pages can be easily encapsulated.
    /// </remarks>
    public abstract class NavigationGroupViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Gets the unique ID of this group.
        /// </summary>
        public abstract string Identifier { get; }
        
        /// <summary>
        /// Gets the name to display whenever a navigation group has this name.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Holds the array exactly as passed; its entries may be null.
        /// </summary>
        private readonly PageViewModel[] _pageViewModels;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationGroupViewModel"/> class.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="pageViewModels">Any number of children for the current page.</param>
        protected NavigationGroupViewModel(IStringLocalizer<LocalizedStrings> localizer, params PageViewModel[] pageViewModels)
            : base(localizer)
        {
            // The params array is stored, not copied; entries may be null and are filtered out
            // later.
            _pageViewModels = pageViewModels;
        }

        /// <summary>
        /// Gets a list of every page view model contained within this nav group.
        /// </summary>
        public IReadOnlyList<PageViewModel> PageViewModels
        {
            get { return _pageViewModels; }
        }
    }
}
