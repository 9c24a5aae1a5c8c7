using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
	/// <summary>
	/// An implementation of <see cref="NavigationGroupViewModel"/> representing the Web Server Configuration navigation group.
	/// </summary>
	public class WebServerConfigurationNavigationGroupViewModel : NavigationGroupViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WebServerConfigurationNavigationGroupViewModel"/> class.
		/// </summary>
		/// <param name="serversPageViewModel">The Servers page which represents this group.</param>
		/// <param name="certificatesPageViewModel">The Certificates page in the group.</param>
		/// <param name="apiKeysPageViewModel">The API Keys page in the group.</param>
		/// <param name="localizer">The localizer for string values.</param>
		public WebServerConfigurationNavigationGroupViewModel(
			ServersPageViewModel serversPageViewModel,
			CertificatesPageViewModel certificatesPageViewModel,
			ApiKeysPageViewModel apiKeysPageViewModel,
			IStringLocalizer<LocalizedStrings> localizer)
			: base(localizer, new PageViewModel[] { serversPageViewModel, certificatesPageViewModel, apiKeysPageViewModel })
		{
		}

		/// <summary>
		/// Gets the identifier for this group.
		/// </summary>
		public override string Identifier
		{
			// Fixed, non-localized key for the group; the display name is localized separately, so
			// changing this string changes the identity rather than the label.
			get { return "WebServerConfiguration"; }
		}

		/// <summary>
		/// Gets the display name of the group.
		/// </summary>
		public override string DisplayName
		{
			// Resource key in the LocalizedStrings resources; renaming it needs a matching
			// resource entry.
			get { return Localize("NavigationMenuGroup_WebServerConfiguration"); }
		}
	}
}
