using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
	/// <summary>
	/// Object which stores the models and services shared by <see cref="WebServerConfigurationViewModel"/> and <see cref="CertificatesPageViewModel"/> classes.
	/// </summary>
	public class WebServerConfigurationServiceProvider : CoreServiceProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WebServerConfigurationServiceProvider"/> class.
		/// </summary>
		/// <param name="webServer">Model containing all web server configuration values.</param>
		/// <param name="deviceInformationService">Handles all communication with the device's information.</param>
		/// <param name="applicationReload">Interface to reloading the nibrowser.</param>
		/// <param name="loginService">Interface to communicate with the login service for setting system state.</param>
		/// <param name="javaScriptRuntime">The JavaScript runtime.</param>
		/// <param name="localizer">Interface to localize strings.</param>
		public WebServerConfigurationServiceProvider(
			IWebServerConfiguration webServer,
			IDeviceInformationService deviceInformationService,
			ApplicationReload applicationReload,
			ILoginService loginService,
			IJSRuntime javaScriptRuntime,
			IStringLocalizer<LocalizedStrings> localizer)
			: base(loginService, javaScriptRuntime, localizer)
		{
			// Stored as given; these services are shared by the web server pages, which read them
			// back in their constructors.
			WebServer = webServer;
			DeviceInformation = deviceInformationService;
			// Each page exposes this instance, so the web server pages act on the same reload
			// controller.
			ApplicationReload = applicationReload;
		}

		/// <summary>
		/// Gets the interface to get and set web server configuration.
		/// </summary>
		public IWebServerConfiguration WebServer { get; }

		/// <summary>
		/// Gets the interface to get and set device information.
		/// </summary>
		public IDeviceInformationService DeviceInformation { get; }

		/// <summary>
		/// Controls nibrowser reload functionality.
		/// </summary>
		public ApplicationReload ApplicationReload { get; }
	}
}
