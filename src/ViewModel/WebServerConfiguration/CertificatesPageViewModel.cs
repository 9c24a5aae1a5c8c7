/*
 * Loads the system's certificates and signing requests into display lists, tracks which one the
 * user has picked by display name, and runs add, remove and install actions against the web server
 * configuration. Each list has an identifier sequence, a selected identifier and a set of detail
 * view models, matched to the selection by handle number. Each action returns early if its check
 * fails, reports any exception through HandleException, then calls RevertAsync. The
 * RevertCoreAsync override rebuilds both lists from the configuration and clears both selections.
 */
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using NationalInstruments.Security.Authentication.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.WebServerConfiguration;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    /// <summary>
    /// View model for the Manage Certificates page.
    /// </summary>
    public class CertificatesPageViewModel : WebServersPageViewModelBase
    {
        /// <summary>
        /// The page's address in the URL.
        /// </summary>
        public const string Address = "manage-ssl";

        /// <summary>
        /// These start empty so the name lists and lookups return nothing before the first load.
        /// Each identifier sequence is replaced together with its matching view model list.
        /// </summary>
        private IEnumerable<CertificateIdentifier> _certificateIdentifiers = Enumerable.Empty<CertificateIdentifier>();
        private CertificateIdentifier _selectedCertificateIdentifier;
        private IEnumerable<CertificateViewModel> _certificateViewModels = Enumerable.Empty<CertificateViewModel>();
        private IEnumerable<CertificateIdentifier> _certificateRequestIdentifiers = Enumerable.Empty<CertificateIdentifier>();
        private CertificateIdentifier _selectedCertificateRequestIdentifier;
        private IEnumerable<CertificateRequestViewModel> _certificateRequestViewModels = Enumerable.Empty<CertificateRequestViewModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificatesPageViewModel"/> class.
        /// </summary>
        public CertificatesPageViewModel(WebServerConfigurationServiceProvider serviceProvider, DialogViewModelProvider dialogProvider)
            : base(serviceProvider, dialogProvider)
        {
        }

        /// <inheritdoc/>
        public override bool LoginRequired => !HasConfigureWebServersPermission || !HasSSLAdminReadCerts;

        /// <summary>
        /// Determines whether SSL is supported on this system.
        /// </summary>
        public virtual bool IsSslSupported => WebServerConfiguration.SystemWebServerIsSslSupported;

        /// <inheritdoc/>
        public override string PageAddress => Address;

        /// <inheritdoc/>
        public override string NavigationMenuDisplayName => Localize("CertificatesPage_Title");

        /// <summary>
        /// Gets a list of all the certificate names
        /// </summary>
        public virtual IEnumerable<string> CertificateNames => _certificateIdentifiers.Select(i => i.DisplayName);

        /// <summary>
        /// Gets the selected certificate name
        /// </summary>
        public virtual string SelectedCertificateName => SelectedCertificateIdentifier?.DisplayName ?? string.Empty;

        /// <summary>
        /// Selects a certificate by its display name
        /// </summary>
        /// <param name="displayName">The display name of the certificate</param>
        public virtual void SelectCertificateByName(string displayName)
        {
            // When names repeat, the first identifier with a matching display name wins. An
            // unknown name selects null, so SelectedCertificate falls back to
            // CertificateViewModel.Empty.
            SelectedCertificateIdentifier = _certificateIdentifiers.FirstOrDefault(x => x.DisplayName == displayName);
        }

        /// <summary>
        /// Gets the selected certificate
        /// </summary>
        public virtual CertificateViewModel SelectedCertificate => _certificateViewModels.FirstOrDefault(c => c.Id == SelectedCertificateIdNumber) ?? CertificateViewModel.Empty;
        
        /// <summary>
        /// Determines if certificates can be added
        /// </summary>
        public virtual bool CanAddCertificates => HasSSLAdminModifyCerts;

        /// <summary>
        /// Determines if the selected certificate can be removed
        /// </summary>
        public virtual bool CanRemoveSelectedCertificate => SelectedCertificateIdentifier != null && SelectedCertificateIdentifier.Id != WebServerConfiguration.SelectedCertificateIdentifier?.Id && !IsAnyVirtualHostUsingCertificate(SelectedCertificateIdentifier.Id) && HasSSLAdminModifyCerts;

        /// <summary>
        /// Determines if the selected certificate signing request can be installed
        /// </summary>
        public virtual bool CanInstallCertificate => SelectedCertificateRequestIdentifier != null && HasSSLAdminModifyCerts;

        /// <summary>
        /// Removes the selected certificate asynchronously
        /// </summary>
        public virtual async Task RemoveSelectedCertificateAsync()
        {
            // Re-checks the removal rules at call time, so a certificate used by the server or by
            // an SSL-enabled virtual host is not sent for removal, and nothing is reloaded.
            if (!CanRemoveSelectedCertificate)
            {
                return;
            }

            try
            {
                await WebServerConfiguration.RemoveCertificateAsync(SelectedCertificateIdentifier?.Id ?? -1);
            }
            catch (Exception e)
            {
                // Errors are reported but not rethrown, so the refresh below runs whether or not
                // the removal succeeded.
                HandleException(e);
            }

            // The page is refreshed through the revert path even when the removal failed.
            await RevertAsync();
        }

        /// <summary>
        /// Gets the names of the certificate requests
        /// </summary>
        public virtual IEnumerable<string> CertificateRequestNames => _certificateRequestIdentifiers.Select(i => i.DisplayName);

        /// <summary>
        /// Gets the selected certificate request name
        /// </summary>
        public virtual string SelectedCertificateRequestName => _selectedCertificateRequestIdentifier?.DisplayName ?? string.Empty;

        /// <summary>
        /// Selects a certificate request by its display name
        /// </summary>
        public virtual void SelectCertificateRequestByName(string displayName)
        {
            SelectedCertificateRequestIdentifier = _certificateRequestIdentifiers.FirstOrDefault(x => x.DisplayName == displayName);
        }

        /// <summary>
        /// Gets the selected certificate request
        /// </summary>
        public virtual CertificateRequestViewModel SelectedCertificateRequest => _certificateRequestViewModels.FirstOrDefault(c => c.Id == SelectedCertificateRequestIdNumber) ?? CertificateRequestViewModel.Empty;

        /// <summary>
        /// Determines if certificate requests can be added
        /// </summary>
        public virtual bool CanAddCertificateRequests => HasSSLAdminModifyCerts;

        /// <summary>
        /// Determines if the selected certificate request can be removed
        /// </summary>
        public virtual bool CanRemoveSelectedCertificateRequest => SelectedCertificateRequestIdentifier != null && HasSSLAdminModifyCerts;

        /// <summary>
        /// Removes the selected certificate asynchronously
        /// </summary>
        public virtual async Task RemoveSelectedCertificateRequestAsync()
        {
            // Removing a request needs only a selection and the modify permission; unlike
            // certificates, no in-use check is made.
            if (!CanRemoveSelectedCertificateRequest)
            {
                return;
            }

            try
            {
                await WebServerConfiguration.RemoveCertificateRequestAsync(SelectedCertificateRequestIdentifier?.Id ?? -1);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            await RevertAsync();
        }

        /// <summary>
        /// Installs a certificate asynchronously
        /// </summary>
        public virtual async Task InstallCertificateAsync(string contents)
        {
            // Only a selected signing request is needed here; the certificate contents are
            // installed against that request's handle number.
            if (SelectedCertificateRequestIdentifier == null)
            {
                return;
            }

            try
            {
                await WebServerConfiguration.InstallCertificateAsync(SelectedCertificateRequestIdentifier.Id, contents);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            // Refreshes so the installed certificate and the rebuilt request list are shown.
            await RevertAsync();
        }

        /// <summary>
        /// Adds a new certificate or signing request to the system
        /// </summary>
        /// <param name="certificateType"></param>
        public virtual async Task AddNewCertificateAsync(CertificateType certificateType)
        {

            // Self-signed certificates and signing requests use separate permission properties,
            // though both return HasSSLAdminModifyCerts.
            var canAdd = certificateType == CertificateType.SelfSigned
                ? CanAddCertificates
                : CanAddCertificateRequests;
            if (!canAdd)
            {
                return;
            }

            // The dialog prepares its fields for the chosen type, and its Yes only completes with
            // a non-empty common name. Any other answer cancels without touching the configuration
            // or refreshing.
            var answer = await DialogViewModels.AddCertificate.ShowAsync(certificateType);
            if (answer != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                // The dialog view model itself carries the entered subject fields and validity
                // dates to the configuration.
                await WebServerConfiguration.CreateCertificateAsync(DialogViewModels.AddCertificate);
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            await RevertAsync();
        }

        /// <inheritdoc/>
        protected override async Task RevertCoreAsync()
        {

            // Over a remote desktop connection, the revert stops before the base revert and leaves
            // the current lists and selections unchanged.
            if (IsRemoteDesktopConnection)
            {
                return;
            }

            await base.RevertCoreAsync();
            _certificateIdentifiers = WebServerConfiguration.CertificateIdentifiers;
            // ToList builds each detail view model once per load, so later selection lookups don't
            // call GetCertificate again.
            _certificateViewModels = _certificateIdentifiers.Select(i => new CertificateViewModel(WebServerConfiguration.GetCertificate(i.Id))).ToList();
            // Clearing the selection after each load drops any stale identifier; the setter raises
            // SelectedCertificate and CanRemoveSelectedCertificate changes only when the value
            // actually changed.
            SelectedCertificateIdentifier = null;

            _certificateRequestIdentifiers = WebServerConfiguration.CertificateRequestIdentifiers;
            _certificateRequestViewModels = _certificateRequestIdentifiers.Select(i => new CertificateRequestViewModel(WebServerConfiguration.GetCertificateRequest(i.Id))).ToList();
            SelectedCertificateRequestIdentifier = null;

            // The name lists are computed over the replaced fields, so bindings are told to
            // re-read them.
            OnPropertyChanged(nameof(CertificateNames));
            OnPropertyChanged(nameof(CertificateRequestNames));
        }

        /// <inheritdoc/>
        protected override void HandleException(Exception e)
        {
            // Only HTTP auth errors with a reason phrase get the combined message. For example,
            // message "Request failed" with reason "Forbidden" becomes "Request failed Forbidden",
            // which is formatted into the default error caption.
            if (e is NIAuthHttpRequestException exception && !string.IsNullOrEmpty(exception.ReasonPhrase))
            {
                var message = e.Message + " " + exception.ReasonPhrase;
                var text = Localize("ErrorDialog_DefaultCaption", message);
                DialogViewModels.Error.Show(text);
            }
            else
            {
                base.HandleException(e);
            }
        }

        private CertificateIdentifier? SelectedCertificateIdentifier
        {
            get { return _selectedCertificateIdentifier; }
            set
            {
                // Change notifications for the dependent properties fire only when SetValue
                // reports a new value.
                if (SetValue(ref _selectedCertificateIdentifier, value))
                {
                    OnPropertyChanged(nameof(SelectedCertificate));
                    OnPropertyChanged(nameof(CanRemoveSelectedCertificate));
                }
            }
        }

        /// <summary>
        /// -1 stands for no selection, matching the Id given to the Empty view models.
        /// </summary>
        private int SelectedCertificateIdNumber
        {
            get { return SelectedCertificateIdentifier?.Id ?? -1; }
        }

        private CertificateIdentifier? SelectedCertificateRequestIdentifier
        {
            get { return _selectedCertificateRequestIdentifier; }
            set
            {
                if (SetValue(ref _selectedCertificateRequestIdentifier, value))
                {
                    OnPropertyChanged(nameof(SelectedCertificateRequest));
                    OnPropertyChanged(nameof(CanRemoveSelectedCertificateRequest));
                }
            }
        }

        private int SelectedCertificateRequestIdNumber
        {
            get { return SelectedCertificateRequestIdentifier?.Id ?? -1; }
        }

        private bool IsAnyVirtualHostUsingCertificate(int id)
        {
            // Only SSL-enabled hosts count. A host with SSL off that still holds handle 3 does not
            // block removing certificate 3, and a host with no certificate never matches.
            return WebServerConfiguration.ApplicationWebServerVirtualHosts
                .Any(h => h.SSLEnabled && h.Certificate?.HandleNumber == id);
        }
    }
}
