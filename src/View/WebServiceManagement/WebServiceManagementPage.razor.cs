using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel.WebServicesManagement;

namespace NationalInstruments.WebConfiguration.View.WebServiceManagement
{
    [Route("web-services")]
    public partial class WebServiceManagementPage : ViewBase<WebServiceManagementPageViewModel>
    {
        /// <summary>
        /// Refresh button id.
        /// </summary>
        internal const string RefreshButtonId = "web-service-refresh-button";

        /// <summary>
        /// Methods table id
        /// </summary>
        internal const string MethodsTableId = "methods-table";

        /// <summary>
        /// Services table id
        /// </summary>
        internal const string ServicesTableId = "services-table";

        /// <summary>
        /// Pause button id
        /// </summary>
        internal const string PauseButtonId = "web-service-pause-button";
        
        /// <summary>
        /// Resume button id
        /// </summary>
        internal const string ResumeButtonId = "web-service-resume-button";

        /// <summary>
        /// Restart button id
        /// </summary>
        internal const string RestartButtonId = "web-service-restart-button";

        /// <summary>
        /// Unpublish button id
        /// </summary>
        internal const string UnpublishButtonId = "web-service-unpublish-button";

        /// <summary>
        /// Title of web services management page
        /// </summary>
        public string PageTitle => Localize("WebServicesManagementPage_Title");

        /// <summary>
        /// Title of refresh button
        /// </summary>
        public string RefreshButtonLabel => Localize("WebServicesManagementPage_RefreshButton");

        /// <summary>
        /// Label of column for web service name 
        /// </summary>
        public string WebServiceGridNameColumn => Localize("WebServicesManagementPage_ServicesTable_NameColumn");

        /// <summary>
        /// Label of column for web service status
        /// </summary>
        public string WebServiceGridStatusColumn => Localize("WebServicesManagementPage_ServicesTable_StatusColumn");

        /// <summary>
        /// Label of column for web method mapping name
        /// </summary>
        public string WebServiceMethodGridMappingColumn => Localize("WebServicesManagementPage_MethodsTable_MappingColumn");

        /// <summary>
        /// Label of column for web method http method
        /// </summary>
        public string WebServiceMethodGridMethodColumn => Localize("WebServicesManagementPage_MethodsTable_HttpMethodColumn");

        /// <summary>
        /// Label of column for web method permissions
        /// </summary>
        public string WebServiceMethodGridPermissionsColumn => Localize("WebServicesManagementPage_MethodsTable_PermissionsColumn");

        /// <summary>
        /// Web methods table header
        /// </summary>
        public string MethodsTableHeader => Localize("WebServicesManagementPage_MethodsTable_Header");

        /// <summary>
        /// Web services table header
        /// </summary>
        public string ServicesTableHeader => Localize("WebServicesManagementPage_ServicesTable_Header");

        /// <summary>
        /// Label of pause button
        /// </summary>
        public string PauseButtonLabel => Localize("WebServicesManagementPage_PauseButton");

        /// <summary>
        /// Label of resume button
        /// </summary>
        public string ResumeButtonLabel => Localize("WebServicesManagementPage_ResumeButton");

        /// <summary>
        /// Label of restart button
        /// </summary>
        public string RestartButtonLabel => Localize("WebServicesManagementPage_RestartButton");

        /// <summary>
        /// Label of unpublish button
        /// </summary>
        public string UnpublishButtonLabel => Localize("WebServicesManagementPage_UnpublishButton");

        /// <summary>
        /// Message if page is displayed over SSL
        /// </summary>
        public string SslErrorMessage => Localize("WebServicesManagementPage_HttpsMessage");

        /// <summary>
        /// Header shown when the page cannot connect to the web services
        /// </summary>
        public string FailedToConnectHeader => Localize("FailedToConnectHeader");

        /// <summary>
        /// Message if the web server is not installed
        /// </summary>
        public string AppWebServerNotInstalledMessage => Localize("WebServicesManagementPage_NotInstalledMessage");

        /// <summary>
        /// Message if viewing through remote desktop
        /// </summary>
        public string RemoteDesktopMessage => Localize("WebServicesManagementPage_RemoteDesktopConnection_Message");

        /// <summary>
        /// Message displayed in the services table if there aren't any services to display 
        /// </summary>
        public string ServicesTablePlaceHolderText => Localize("WebServicesManagementPage_ServicesTable_NoServices");

        /// <summary>
        /// Assigned in OnInitializedAsync rather than at construction because the localized labels
        /// go through Localize, which is used only once the component is initialized.
        /// </summary>
        private IReadOnlyList<string> ServicesColumnHeaders { get; set; }
        private IReadOnlyList<string> MethodsColumnHeaders { get; set; }

        /// <summary>
        /// Prepare column headers.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            // Headers are built once here from localized strings, so a change of culture after
            // initialization is not reflected in the column headers. The order must match
            // ServicesColumnPropertyNames.
            ServicesColumnHeaders = new[] {WebServiceGridNameColumn, WebServiceGridStatusColumn};
            // Three headers for the three methods columns; the count and order must match
            // MethodsColumnPropertyNames.
            MethodsColumnHeaders = new []
            {
                WebServiceMethodGridMappingColumn,
                WebServiceMethodGridMethodColumn,
                WebServiceMethodGridPermissionsColumn
            };
            // Delegates to the base so ViewBase can run its own initialization after the headers
            // exist, before the first render reads them.
            return base.OnInitializedAsync();
        }

        // method table placeholder
        private string MethodsTablePlaceholderText =>
            ViewModel.SelectedWebServices.Any()
                ? Localize("WebServicesManagementPage_MethodsTable_MultipleServicesSelected")
                : Localize("WebServicesManagementPage_MethodsTable_NoServiceSelected");

        /// <summary>
        /// Each name must match a property on WebServiceViewModel and line up by index with
        /// ServicesColumnHeaders: entry 0 (DisplayName) fills the "name" column and entry 1
        /// (DisplayStatus) the "status" column. Reordering one list without the other mislabels the
        /// columns.
        /// </summary>
        IReadOnlyList<string> ServicesColumnPropertyNames { get; } = new[] { nameof(WebServiceViewModel.DisplayName), nameof(WebServiceViewModel.DisplayStatus) };
        /// <summary>
        /// Parallel to MethodsColumnHeaders by position: Mapping, HttpMethod and PermissionsString
        /// fill the three method columns in that order. nameof keeps a rename of a view model
        /// property from silently breaking the binding.
        /// </summary>
        IReadOnlyList<string> MethodsColumnPropertyNames { get; } = new[] { nameof(WebMethodViewModel.Mapping), nameof(WebMethodViewModel.HttpMethod), nameof(WebMethodViewModel.PermissionsString) };
    }
}
