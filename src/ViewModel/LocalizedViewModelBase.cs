using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// Extends <see cref="ViewModelBase"/> by providing localization methods for view models that need these features.
    /// </summary>
    public abstract class LocalizedViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedViewModelBase"/> class.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        protected LocalizedViewModelBase(IStringLocalizer<LocalizedStrings> localizer)
        {
            // The localizer may be null, as test constructors pass null; Localize then returns an
            // empty string.
            Localizer = localizer;
        }

        /// <summary>
        /// Gets the instance of the localization service.
        /// </summary>
        protected IStringLocalizer<LocalizedStrings> Localizer { get; }

        /// <summary>
        /// Get an asset from the resources using the resource name.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns> String of the corresponding resource in the culture chosen.</returns>
        public string Localize(string resourceName)
        {
            // With no localizer every lookup returns an empty string instead of throwing.
            if (Localizer == null)
            {
                return string.Empty;
            }
            // The LocalizedString converts implicitly to its value string.
            return Localizer[resourceName];
        }

        /// <summary>
        /// Get an asset from the resources using the resource name with extra arguments
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="arguments">Any arguments to add to the cultured resource.</param>
        /// <returns> String of the corresponding resource in the culture chosen.</returns>
        public string Localize(string resourceName, params object[] arguments)
        {
            if (Localizer == null)
            {
                return string.Empty;
            }
            // Arguments are formatted into the resource string by the localizer.
            return Localizer[resourceName, arguments];
        }
    }
}
