using NationalInstruments.WebConfiguration.Model.WebServiceManagement;
using NationalInstruments.WebConfiguration.Resources;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServicesManagement
{
    /// <summary>
    /// ViewModel class that represents a web service in the web app
    /// </summary>
    public class WebServiceViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Default WebServiceViewModel
        /// </summary>
        public static readonly WebServiceViewModel Empty = new WebServiceViewModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceViewModel"/> class.
        /// </summary>
        public WebServiceViewModel(WebService webService, IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer)
        {
            // WebService may be null here; the null checks below leave DisplayName unset and
            // WebMethods empty in that case.
            WebService = webService;

            if (WebService != null)
            {
                // 64-bit services get a localized name built around the raw service name so they
                // can be told apart from a 32-bit service of the same name.
                DisplayName = WebService.Is64Bit
                    ? Localize("WebServicesManagementPage_ServicesTable_64BitServiceName", WebService.Name)
                    : WebService.Name;
            }

            // An empty array instead of null lets callers enumerate WebMethods without a null
            // check, both for a null service and a null method list.
            WebMethods = WebService?.WebMethods == null
                ? System.Array.Empty<WebMethodViewModel>()
                : WebService.WebMethods.Select(m => new WebMethodViewModel(m, Localizer)).ToList();
        }

        /// <summary>
        /// Used only for the Empty instance; it passes a null localizer, so Localize must not be
        /// called on that instance.
        /// </summary>
        private WebServiceViewModel()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the web service.
        /// </summary>
        /// <value>
        /// The web service.
        /// </value>
        public WebService WebService { get; }

        /// <summary>
        /// Gets the name of the web service to display in the application.
        /// </summary>
        public virtual string DisplayName { get; }

        /// <summary>
        /// Gets the status of the web service.
        /// </summary>
        /// <value>
        /// The status of the web service.
        /// </value>
        public string DisplayStatus
        {
            // The switch returns a resource key, not text; an unknown status yields an empty key.
            get { return Localize(WebServiceStatusToString(Status)); }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public virtual WebServiceStatus Status => WebService?.Status ?? WebServiceStatus.Running;

        /// <summary>
        /// Gets the web methods of the web service.
        /// </summary>
        public virtual IReadOnlyList<WebMethodViewModel> WebMethods { get; }

        /// <summary>
        /// Changes the status of the web service.
        /// </summary>
        public virtual Task ChangeStatusAsync(StatusChangeAction action)
        {
            // Throws NullReferenceException when WebService is null, as it is for Empty.
            return WebService.ChangeStatusAsync(action);
        }

        /// <summary>
        /// Maps each status to the name of its resource entry so renaming a resource breaks the
        /// build rather than the lookup.
        /// </summary>
        private static string WebServiceStatusToString(WebServiceStatus webServiceStatus)
        {
            switch (webServiceStatus)
            {
                case WebServiceStatus.Running:
                    return nameof(LocalizedStrings.WebServicesManagementPage_ServicesTable_RunningStatus);
                case WebServiceStatus.Paused:
                    return nameof(LocalizedStrings.WebServicesManagementPage_ServicesTable_PausedStatus);
                case WebServiceStatus.Crashed:
                    return nameof(LocalizedStrings.WebServicesManagementPage_ServicesTable_CrashedStatus);
                default:
                    // We should never reach this case, but we default to an empty status potentially
                    return string.Empty;
            }
        }
    }
}
