using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Resources;
using NationalInstruments.WebConfiguration.ViewModel.CompileFarm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// The View Model for the header and navigation bars at the top of each web page.
    /// </summary>
    public class TopBarViewModel : LocalizedViewModelBase
    {
        #region Help topic constants

        /// <summary>
        /// The ID that help menu items for Web Server Configuration use to indicate that the topic corresponds to that page.
        /// </summary>
        public const string WebServerConfigurationHelpItemId = "webserver-configuration-help-menu-item";

        /// <summary>
        /// Name of the HTML file with the Web Server Configuration help content.
        /// </summary>
        public const string WebServerConfigurationHelpFileName = "webserver-configuration.html";

        /// <summary>
        /// The ID that help menu items for Web Services Management use to indicate that the topic corresponds to that page.
        /// </summary>
        public const string WebServicesManagementHelpItemId = "webservices-management-help-menu-item";

        /// <summary>
        /// Name of the HTML file with the Web Services Management help content.
        /// </summary>
        public const string WebServicesManagementHelpFileName = "webservices-management.html";

        /// <summary>
        /// The ID that help menu items for Security Configuration use to indicate that the topic corresponds to that page.
        /// </summary>
        public const string SecurityConfigurationHelpItemId = "security-configuration-help-menu-item";

        /// <summary>
        /// Name of the HTML file with the Security Configuration help content.
        /// </summary>
        public const string SecurityConfigurationHelpFileName = "security-configuration.html";

        /// <summary>
        /// The ID that help menu items for FPGA Compile Farm Console use to indicate that the topic corresponds to that page.
        /// </summary>
        public const string FpgaCompileFarmConsoleHelpItemId = "fpga-compilefarm-console-help-menu-item";

        /// <summary>
        /// Name of the HTML file with the FPGA Compile Farm Console help content.
        /// </summary>
        public const string FpgaCompileFarmConsoleHelpFileName = "fpga-compilefarm-console.html";

        /// <summary>
        /// The ID that help menu items for RT File Transfer use to indicate that the topic corresponds to that page.
        /// </summary>
        public const string RTFileTransferHelpItemId = "rt-file-transfer-help-menu-item";

        /// <summary>
        /// Name of the HTML file with the RT File Transfer help content.
        /// </summary>
        public const string RTFileTransferHelpFileName = "rt-file-transfer.html#FileTransfer";

        /// <summary>
        /// The ID that help menu items for RT Logs use to indicate that the topic corresponds to that page.
        /// </summary>
        public const string RTLogsHelpItemId = "rt-logs-help-menu-item";

        /// <summary>
        /// Name of the HTML file with the RT Logs help content.
        /// </summary>
        public const string RTLogsHelpFileName = "rt-file-transfer.html#Logs";

        /// <summary>
        /// The ID that help menu items for Date Settings use to indicate that the topic corresponds to that page.
        /// </summary>
        public const string DateTimeHelpItemId = "date-time-help-menu-item";

        /// <summary>
        /// Name of the HTML file with the Date Settings help content.
        /// </summary>
        public const string DateTimeHelpFileName = "target-settings.html#datetime";

        /// <summary>
        /// The ID that help menu items for Network Settings use to indicate that the topic corresponds to that page.
        /// </summary>
        public const string NetworkSettingsHelpItemId = "network-settings-help-menu-item";

        /// <summary>
        /// Name of the HTML file with the Network Settings help content.
        /// </summary>
        public const string NetworkSettingsHelpFileName = "target-settings.html#network";

        #endregion Help topic constants

        /// <summary>
        /// Built on first access, so the localized labels and service flags are read only once the
        /// list is needed. Later changes to those flags are not reflected.
        /// </summary>
        private Lazy<IReadOnlyList<HelpTopicViewModel>> _helpTopics;
        /// <summary>
        /// A device reporting a non-Windows OS is treated as an RT target. With no device
        /// information service it counts as not RT.
        /// </summary>
        private bool _isRTTarget;

        private string SecurityConfigurationHelpLabel => Localize(nameof(LocalizedStrings.HelpTopics_SecurityConfiguration));

        private string WebServerConfigurationHelpLabel => Localize(nameof(LocalizedStrings.HelpTopics_WebServerConfiguration));

        private string WebServicesManagementHelpLabel => Localize(nameof(LocalizedStrings.HelpTopics_WebServicesManagement));

        private string FpgaCompileFarmConsoleHelpLabel => Localize(nameof(LocalizedStrings.HelpTopics_FpgaCompileFarmConsole));

        private string RTFileTransferHelpLabel => Localize(nameof(LocalizedStrings.HelpTopics_RTFileTransfer));

        private string RTLogsHelpLabel => Localize(nameof(LocalizedStrings.HelpTopics_RTLogs));

        private string DateTimeHelpLabel => Localize(nameof(LocalizedStrings.HelpTopics_DateSettings));

        private string NetworkSettingsHelpLabel => Localize(nameof(LocalizedStrings.HelpTopics_NetworkSettings));

        /// <summary>
        /// Initializes a new instance of the <see cref="TopBarViewModel"/> class.
        /// </summary>
        /// <param name="loginService">Login Service that manages the active connection of the browser to the server.</param>
        /// <param name="deviceInformationService">The device information service.</param>
        /// <param name="localizer">The <see cref="LocalizedStrings"/> used for localizing the UI.</param>
        /// <param name="errorDialogViewModel">The <see cref="ErrorDialogViewModel"/> used to show error messages.</param>
        /// <param name="compileFarmConsole"> FPGA compile farm console.</param>
        public TopBarViewModel(
            ILoginService loginService,
            IDeviceInformationService deviceInformationService,
            ErrorDialogViewModel errorDialogViewModel,
            CompileFarmConsoleViewModel compileFarmConsole,
            IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer)
        {
            // Null entries are filtered out defensively. GetHelpTopics itself only yields non-null
            // items.
            _helpTopics = new Lazy<IReadOnlyList<HelpTopicViewModel>>(() => GetHelpTopics(compileFarmConsole, localizer).Where(p => p != null).ToList());
            LoginService = loginService;
            DeviceInformationService = deviceInformationService;
            ErrorDialogViewModel = errorDialogViewModel;
            // Captured once at construction, because the lazy help list depends on it.
            _isRTTarget = DeviceInformationService != null && !DeviceInformationService.IsOperatingSystemWindows;

            RegisterHandlers();
        }

        /// <summary>Gets the name of the current device.</summary>
        public virtual string TargetName
        {
            get
            {
                // Throws if the device information service is null. Callers must supply it for the
                // top bar to show a name.
                switch (DeviceInformationService.ServiceState)
                {
                    case InitializationStatus.Initialized:
                        return DeviceInformationService.Hostname;
                    case InitializationStatus.InitializationFailed:
                        // Falls back to the raw address when the hostname could not be resolved.
                        // While the service is still initializing, the name is empty.
                        return DeviceInformationService.TargetAddress;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>Gets the collection of help topics available for this system.</summary>
        public IReadOnlyList<HelpTopicViewModel> HelpTopics
        {
            get
            {
                return _helpTopics.Value;
            }
        }

        /// <summary>Gets a value indicating whether the user is logged in or not.</summary>
        public virtual bool IsUserLoggedIn
        {
            get
            {
                return LoginService?.LoggedIn ?? false;
            }
        }

        /// <summary>Gets the login service.</summary>
        public ILoginService LoginService { get; }

        /// <summary>Gets the device information service.</summary>
        public IDeviceInformationService DeviceInformationService { get; }

        /// <summary>Gets the error dialog view model.</summary>
        private ErrorDialogViewModel ErrorDialogViewModel { get; }

        /// <summary>Handles a user logout request from the UI.</summary>
        public Task LogOutAsync()
        {
            try
            {
                // Only synchronous throws are caught here. A fault inside the returned task
                // propagates to the awaiting caller without the error dialog.
                return LoginService.LogOutAsync();
            }
            catch (Exception ex)
            {
                ErrorDialogViewModel.Show(ex);
                return Task.CompletedTask;
            }
        }

        private void RegisterHandlers()
        {
            if (LoginService != null)
            {
                LoginService.SessionStateChanged += LoginService_SessionStateChanged;
            }

            if (DeviceInformationService != null)
            {
                DeviceInformationService.ServiceStateChanged += DeviceInformationService_ServiceStateChanged;
            }
        }

        private void LoginService_SessionStateChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsUserLoggedIn));
        }

        private void DeviceInformationService_ServiceStateChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(TargetName));
        }

        private IEnumerable<HelpTopicViewModel> GetHelpTopics(CompileFarmConsoleViewModel compileFarmConsoleViewModel, IStringLocalizer<LocalizedStrings> localizer)
        {
            // Security help is always listed. Web server and web service topics depend on the
            // device's hide flags and are left out when there is no device service.
            yield return new HelpTopicViewModel(SecurityConfigurationHelpLabel, SecurityConfigurationHelpItemId, SecurityConfigurationHelpFileName, localizer, false);
            if (DeviceInformationService != null && !DeviceInformationService.HideWebServerPages)
            {
                yield return new HelpTopicViewModel(WebServerConfigurationHelpLabel, WebServerConfigurationHelpItemId, WebServerConfigurationHelpFileName, localizer, false);
            }

            if (DeviceInformationService != null && !DeviceInformationService.HideWebServicesPages)
            {
                yield return new HelpTopicViewModel(WebServicesManagementHelpLabel, WebServicesManagementHelpItemId, WebServicesManagementHelpFileName, localizer, false);
            }

            if (compileFarmConsoleViewModel != null && compileFarmConsoleViewModel.ShowHelpTopic)
            {
                yield return new HelpTopicViewModel(FpgaCompileFarmConsoleHelpLabel, FpgaCompileFarmConsoleHelpItemId, FpgaCompileFarmConsoleHelpFileName, localizer, false);
            }

            // RT-only topics are flagged true in the last argument, unlike the general topics.
            if (_isRTTarget)
            {
                yield return new HelpTopicViewModel(DateTimeHelpLabel, DateTimeHelpItemId, DateTimeHelpFileName, localizer, true);
                yield return new HelpTopicViewModel(NetworkSettingsHelpLabel, NetworkSettingsHelpItemId, NetworkSettingsHelpFileName, localizer, true);
                yield return new HelpTopicViewModel(RTLogsHelpLabel, RTLogsHelpItemId, RTLogsHelpFileName, localizer, true);
                yield return new HelpTopicViewModel(RTFileTransferHelpLabel, RTFileTransferHelpItemId, RTFileTransferHelpFileName, localizer, true);
            }
        }
    }
}
