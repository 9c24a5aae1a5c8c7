using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.WebServiceManagement;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServicesManagement
{
    /// <summary>
    /// View model representing a single selected web method.
    /// </summary>
    public class WebMethodViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebMethodViewModel"/> class
        /// with the provided <see cref="WebMethod"/> data.
        /// </summary>
        /// <param name="webMethod">Web method used to initialize the properties of this view model.</param>
        /// <param name="localizer"><see cref="LocalizedStrings"/> to localize the UI.</param>
        public WebMethodViewModel(WebMethod webMethod, IStringLocalizer<LocalizedStrings> localizer)
         : base(localizer)
        {
            // Values are copied once at construction. Later changes to the WebMethod are not
            // reflected.
            Mapping = webMethod.Mapping;
            HttpMethod = webMethod.HttpMethod;
            // Uses the localized list separator, for example permissions A and B become "A, B" if
            // the separator is ", ". An empty permission list gives an empty string.
            PermissionsString = string.Join(Localize("ListSeparator"), webMethod.Permissions);
        }

        /// <summary>
        /// Gets or sets the mapping or the web method.
        /// </summary>
        public string Mapping { get; protected set; }

        /// <summary>
        /// Gets or sets the http method of the web method.
        /// </summary>
        public string HttpMethod { get; protected set; }

        /// <summary>
        /// Gets or sets a concatentation of the permissions required to execute the web method.
        /// </summary>
        public string PermissionsString { get; protected set; }
    }
}
