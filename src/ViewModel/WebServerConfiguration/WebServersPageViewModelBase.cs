using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using NationalInstruments.WebServerConfiguration;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
	/// <summary>
	/// Abstract base class for ServersPageViewModel and CertificatesPageViewModel.
	/// </summary>
	public abstract class WebServersPageViewModelBase : RevertiblePageViewModel
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="WebServersPageViewModelBase"/> class.
		/// </summary>
		/// <param name="serviceProvider">Object containing all model and service objects injected into DI that represent web servers.</param>
		/// <param name="dialogProvider"><see cref="DialogViewModelProvider"/> used to show dialogs from this page.</param>
		protected WebServersPageViewModelBase(WebServerConfigurationServiceProvider serviceProvider, DialogViewModelProvider dialogProvider)
			: base(serviceProvider, dialogProvider)
		{
			WebServerConfiguration = serviceProvider.WebServer;
			DeviceInformation = serviceProvider.DeviceInformation;
			ApplicationReload = serviceProvider.ApplicationReload;
		}

		#endregion
		#region Properties

		/// <inheritdoc/>
		public override bool ShowInNavigationMenu
		{
			// The same flag makes InitializeAsync return early, so hidden pages never load the web
			// server configuration.
			get { return !DeviceInformation.HideWebServerPages; }
		}

		/// <summary>
		/// Gets whether or not login is required to access the page.
		/// </summary>
		public virtual bool LoginRequired { get { return !HasConfigureWebServersPermission; } }

		/// <summary>
		/// Gets whether this user can add, remove, or modify Web Servers.
		/// </summary>
		public virtual bool HasConfigureWebServersPermission
		{
			// Permission names are passed as plain strings and must match the names the server
			// uses.
			get { return HasPermission("WIFConfigureAppServer"); }
		}

		/// <summary>
		/// Gets whether the current user has permission to read certificates.
		/// </summary>
		public virtual bool HasSSLAdminReadCerts
		{
			get { return HasPermission("SSLAdminReadCerts"); }
		}

		/// <summary>
		/// Gets whether the current user has permission to modify certificates.
		/// </summary>
		public virtual bool HasSSLAdminModifyCerts
		{
			get { return HasPermission("SSLAdminModifyCerts"); }
		}

		/// <summary>
		/// Gets the localized string representation of <see cref="LoginRequired"/> indicating
		/// to the user they must login to access this page.
		/// </summary>
		public string LoginRequiredMessage
		{
			get { return Localize("ServersPage_LoginRequired_Message"); }
		}

		/// <summary>
		/// Gets whether or not this instance of WebUI is being accessed through a remote desktop connection.
		/// </summary>
		public virtual bool IsRemoteDesktopConnection { get { return WebServerConfiguration.IsRemoteDesktopConnection; } }

		/// <summary>
		/// Gets the models and services containing and interacting with web servers.
		/// </summary>
		protected NationalInstruments.WebConfiguration.Model.WebServerConfiguration.IWebServerConfiguration WebServerConfiguration { get; }

		/// <summary>
		/// Gets the service for querying and modifying the current device's information.
		/// </summary>
		protected NationalInstruments.WebConfiguration.Model.Core.IDeviceInformationService DeviceInformation { get; }

		/// <summary>
		/// Controls nibrowser reload functionality.
		/// </summary>
		protected ApplicationReload ApplicationReload { get; }

		#endregion
		#region InitializeAsync

		/// <inheritdoc />
		public override async Task InitializeAsync()
		{
			// Returns before any model load, so base initialization is skipped too while the pages
			// are hidden.
			if (DeviceInformation.HideWebServerPages)
				return;

			// The web server model is loaded before base initialization, so base logic sees loaded
			// data.
			await WebServerConfiguration.InitializeAsync();
			await base.InitializeAsync();
		}
		#endregion
		#region OnCheckForChangesAsync

		/// <summary>
		/// Returns true when the update succeeded; on failure it returns false so the caller can
		/// mark the page dirty and bring the model back in line with the UI.
		/// </summary>
		internal async Task<bool> UpdateAndHandleExceptionAsync(Action updateAction)
		{
			try
			{
				// Indirectly propagates NotifyCollectionChangedActions to the view to update the UI if successful
				updateAction.Invoke();
				return true;
			}
			catch (Exception ex)
			{
				// Shows no second dialog while a message box is already open, so only the first
				// error of a burst is reported.
				if (!DialogViewModels.MessageBox.IsOpened)
				{
					// Only seen in Web Server Configuration pages - no handling here for remote filesystem exceptions
					await ShowExceptionMessageAsync(ex);
				}
			}

			// Try to keep UI and model as close in sync as possible by dirtying page to normalize model into UI state
			return false;
		}

		/// <summary>
		/// Maps the exception type to a localized caption key; the dialog body is always the
		/// exception's own message.
		/// </summary>
		private Task ShowExceptionMessageAsync(Exception e)
		{
			string captionForException = "ServersPage_CertificateRequiredError";
			if (e is CertificateRequiredException)
			{
				captionForException = "ServersPage_CertificateRequiredError";
			}
			else if (e is InvalidCharactersException)
			{
				captionForException = "ServersPage_InvalidCharactersError";
			}
			else if (e is InvalidCharactersInVirtualHostException)
			{
				captionForException = "ServersPage_VirtualHost_InvalidCharactersError";
			}
			else if (e is VirtualHostNameAlreadyExistsException)
			{
				captionForException = "ServersPage_VirtualHost_NameExistsError";
			}
			else if (e is VirtualHostPortAlreadyInUseException)
			{
				captionForException = "ServersPage_VirtualHost_PortInUseError";
			}
			else if (e is VirtualHostPortOutOfRangeException)
			{
				captionForException = "ServersPage_VirtualHost_PortOutOfRangeError";
			}
			else if (e is FormatException)
			{
				// FormatException and OverflowException are taken as coming from parsing the typed
				// port text, so they map to port-specific captions.
				captionForException = "ServersPage_InvalidPortCharactersError";
			}
			else if (e is OverflowException)
			{
				captionForException = "ServersPage_VirtualHost_PortOutOfRangeError";
			}
			else if (e is VirtualHostInvalidIpAddressFamilyException)
			{
				captionForException = "ServersPage_VirtualHost_InvalidIpAddressFamily";
			}
			else if (e is VirtualHostInvalidIpFormatException)
			{
				captionForException = "ServersPage_VirtualHost_InvalidIpFormat";
			}
			else
			{
				// Any exception type not listed above gets the generic error caption.
				captionForException = "ErrorDialog_DefaultCaption";
			}

			return ShowErrorDialogAsync(captionForException, e.Message);
		}
		#endregion
	}
}
