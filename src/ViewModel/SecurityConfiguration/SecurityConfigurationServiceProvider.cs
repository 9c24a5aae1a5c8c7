using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration
{
    /// <summary>
    /// Class for the Services shared by the Security Pages.
    /// </summary>
    public class SecurityConfigurationServiceProvider : CoreServiceProvider
    {
        #region Construction

        /// <summary>
        /// Sets required services.
        /// </summary>
        /// <param name="databaseService"><see cref="IAuthenticatorDatabaseService"/> handling authentication database.</param>
        /// <param name="loginService"><see cref="ILoginService"/> handling login.</param>
        /// <param name="javaScriptRuntime"><see cref="IJSRuntime"/> handling JavaScript interop.</param>
        /// <param name="localizer"><see cref="IStringLocalizer"/> handling UI text localization.</param>
        /// <param name="deviceInformationService">A <see cref="IDeviceInformationService"/> for getting device information.</param>
        public SecurityConfigurationServiceProvider(IAuthenticatorDatabaseService databaseService, ILoginService loginService, IJSRuntime javaScriptRuntime, IStringLocalizer<LocalizedStrings> localizer, IDeviceInformationService deviceInformationService)
            : base(loginService, javaScriptRuntime, localizer)
        {
            // These references are passed as given. Null is not checked here, and a null service
            // would fail only when a page first uses it.
            Database = databaseService;
            DeviceInformation = deviceInformationService;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="IAuthenticatorDatabaseService"/> handling authentication database.
        /// </summary>
        public IAuthenticatorDatabaseService Database { get; }
        /// <summary>
        /// Gets the <see cref="IDeviceInformationService"/> handling retrieving the device information.
        /// </summary>
        public IDeviceInformationService DeviceInformation { get; }

        #endregion
    }
}
