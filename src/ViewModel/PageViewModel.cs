using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using System;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// A ViewModel that contains data relating to a single page.
    /// </summary>
    /// <remarks>
    /// Contains a display name, a navigation address, and logic for whether the page
    /// should be rendered. Also handles errors for the page, allowing errors to be
    /// handled through a policy within any page.
    /// </remarks>
    public abstract class PageViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageViewModel"/> class.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="dialogProvider">A class containing all the dialog viewmodels.</param>
        protected PageViewModel(
            IStringLocalizer<LocalizedStrings> localizer,
            DialogViewModelProvider dialogProvider)
            : base(localizer)
        {
            DialogViewModels = dialogProvider;
        }

        /// <summary>
        /// Gets a value indicating whether this page should be shown in the navigation menu.
        /// </summary>
        public virtual bool ShowInNavigationMenu
        {
            // Derived pages override this to hide themselves from the menu.
            get { return true; }
        }

        /// <summary>
        /// Gets a string defining the identifier and portion of the address that
        /// will return this page.
        /// </summary>
        public abstract string PageAddress { get; }

        /// <summary>
        /// Gets a string defining the display name that will appear in the navigation
        /// menu.
        /// </summary>
        public abstract string NavigationMenuDisplayName { get; }

        /// <summary>
        /// Gets a class containing all the dialog viewmodels.
        /// </summary>
        public DialogViewModelProvider DialogViewModels { get; }

        /// <summary>
        /// Handle any exceptions that occur within a page.
        /// </summary>
        /// <param name="e">Thrown exception.</param>
        public override async Task HandleExceptionAsync(Exception e)
        {
            // Waits for the user to close the error dialog before the base handling runs.
            await DialogViewModels.Error.ShowAsync(
                Localize("ErrorDialog_DefaultCaption", e.Message),
                Localize("ErrorDialog_Title"));
            await base.HandleExceptionAsync(e);
        }
    }
}
