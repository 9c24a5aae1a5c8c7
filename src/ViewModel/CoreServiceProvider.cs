using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// Exposes core services that do not need to be injected through dependency injection
    /// </summary>
    public class CoreServiceProvider
    {
        /// <summary>
        /// CoreServiceProvider constructor
        /// </summary>
        /// <param name="loginService">Service for handling login and password</param>
        /// <param name="javaScriptRuntime">JavaScript runtime</param>
        /// <param name="localizer">Service for getting localized assets</param>
        public CoreServiceProvider(
            ILoginService loginService,
            IJSRuntime javaScriptRuntime,
            IStringLocalizer<LocalizedStrings> localizer)
        {
            // Holds the services unchanged; no null checks are made, so callers must pass usable
            // instances.
            LoginService = loginService;
            JavaScriptRuntime = javaScriptRuntime;
            Localizer = localizer;
        }

        /// <summary>
        /// Service for handling login and password
        /// </summary>
        public ILoginService LoginService { get; }

        /// <summary>
        /// JavaScript runtime
        /// </summary>
        public IJSRuntime JavaScriptRuntime { get; }

        /// <summary>
        /// Service for getting localized assets
        /// </summary>
        public IStringLocalizer<LocalizedStrings> Localizer { get; }
    }
}
