using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.View
{
    /// <summary>
    /// Class that adds localization to the OwningComponentBase class.
    /// Should be inherited from when pages and components need to leverage localized resources.
    /// </summary>
    public abstract class LocalizedComponentBase : OwningComponentBase
    {
        /// <summary>
        /// Resolved from the container that AddLocalization fills in Program.
        /// </summary>
        [Inject]
        IStringLocalizer<LocalizedStrings> Localizer { get; set; }

        /// <summary>
        /// Localized string
        /// </summary>
        /// <param name="resourceName">The string that is to be localized</param>
        /// <returns>Returns the localized string or the resource name if the localized string could not be found</returns>
        public string Localize(string resourceName)
        {
            // A missing key gives back the resource name itself, so text never renders empty.
            return Localizer[resourceName];
        }

        /// <summary>
        /// Localized string
        /// </summary>
        /// <param name="resourceName">The string that is to be localized</param>
        /// <param name="arguments">String format arguments for the localized string</param>
        /// <returns>Returns the localized string with the string format arguments or the resource name
        /// with the string format arguments if the localized string could not be found</returns>
        public string Localize(string resourceName, params object[] arguments)
        {
            // Arguments are formatted into the found string, or into the resource name when the
            // key is missing.
            return Localizer[resourceName, arguments];
        }
    }
}
