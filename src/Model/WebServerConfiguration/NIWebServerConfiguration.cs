/*
 * Presents the WebServers model to the UI as flat properties for the system and application web
 * servers, certificates, signing requests and virtual hosts. Initialization loads the model for
 * the device's operating-system architecture, and save, revert and restart calls go straight to
 * the model. Certificates and signing requests cross this boundary as handle numbers, wrapped in
 * CertificateIdentifier for display and selection.
 */
using Microsoft.Extensions.Localization;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using NationalInstruments.WebConfiguration.Resources;
using NationalInstruments.WebServerConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.WebServerConfiguration
{
    public class NIWebServerConfiguration : IWebServerConfiguration
    {
        private readonly WebServers _model;
        private readonly IStringLocalizer<LocalizedStrings> _localizer;
        private readonly IDeviceInformationService _deviceInformation;

        public NIWebServerConfiguration(
            HttpClient httpClient,
            IStringLocalizer<LocalizedStrings> localizer,
            IDeviceInformationService deviceInformationService)
        {
            _model = new WebServers(httpClient);
            _localizer = localizer;
            _deviceInformation = deviceInformationService;
        }

        public async Task InitializeAsync()
        {
            // When the model already targets this architecture, nothing is reloaded. Repeated
            // calls are therefore cheap, but they do not discard unsaved edits; RevertAsync does
            // that.
            if (_model.TargetOS == _deviceInformation?.OperatingSystemArchitecture)
                return;

            try
            {
                await _model.InitAsync(_deviceInformation?.OperatingSystemArchitecture);
            }
            catch (NIAuthNotFoundException)
            {
                // A missing authentication component is recorded as a remote desktop session
                // instead of failing. Any other exception propagates to the caller.
                IsRemoteDesktopConnection = true;
            }
        }

        public bool IsRemoteDesktopConnection { get; private set; }

        public Task<bool> SaveSystemWebServerAsync()
        {
            return _model.ApplySystemServerChanges();
        }

        public Task<bool> SaveApplicationWebServerAsync(ApplicationWebServerBitness bitness)
        {
            return _model.ApplyApplicationServerChangesAsync(bitness);
        }

        public Task RevertAsync()
        {
            // Unlike InitializeAsync, this always reloads and does not catch
            // NIAuthNotFoundException.
            return _model.InitAsync(_deviceInformation?.OperatingSystemArchitecture);
        }

        public Task RestartAsync()
        {
            return _model.RestartAsync();
        }



        public bool SystemWebServerCanUpdateHttpEnabled => _model.SystemWebServerSettings.CanToggleHTTPEnabled;
        /// <summary>
        /// The HTTP port is editable only while HTTP is enabled, so this reads the enabled flag.
        /// </summary>
        public bool SystemWebServerCanUpdateHttpPort => _model.SystemWebServerSettings.IsHTTPEnabled;
        public bool SystemWebServerIsHttpEnabled
        {
            get => _model.SystemWebServerSettings.IsHTTPEnabled;
            set => _model.SystemWebServerSettings.IsHTTPEnabled = value;
        }
        public int SystemWebServerHttpPort
        {
            get => _model.SystemWebServerSettings.Port;
            set => _model.SystemWebServerSettings.Port = value;
        }
        public bool SystemWebServerCanUpdateSslEnabled => _model.SystemWebServerSettings.CanToggleSSLEnabled;
        /// <summary>
        /// SSL settings are editable only while SSL is enabled on the system server.
        /// </summary>
        public bool SystemWebServerCanUpdateSslSettings => _model.SystemWebServerSettings.SSLEnabled;
        public bool SystemWebServerIsSslEnabled
        {
            get => _model.SystemWebServerSettings.SSLEnabled;
            set => _model.SystemWebServerSettings.SSLEnabled = value;
        }
        public bool SystemWebServerIsSslSupported => _model.SystemWebServerSettings.SSLServiceEnabled;
        public int SystemWebServerSslPort
        {
            // The SSL port property is backed by the model's DefaultSslPort.
            get => _model.SystemWebServerSettings.DefaultSslPort;
            set => _model.SystemWebServerSettings.DefaultSslPort = value;
        }



        public bool ApplicationWebServerCanUpdateHttpEnabled => _model.ApplicationWebServerSettings.CanToggleHTTPEnabled;
        public bool ApplicationWebServerIsHttpEnabled
        {
            get => _model.ApplicationWebServerSettings.IsHTTPEnabled;
            set => _model.ApplicationWebServerSettings.IsHTTPEnabled = value;
        }
        public bool Is64BitApplicationWebServerManualOrAutoStart => _model.Is64BitApplicationWebServerEnabled;
        public bool IsApplicationWebServerInstalled => _model.IsApplicationWebServerInstalled;
        public bool HasBothApplicationWebServers => _model.AreBothApplicationWebServersInstalled;
        public bool IsApplicationWebServerEnabled
        {
            get => _model.ApplicationWebServerSettings.IsEnabled;
            set => _model.ApplicationWebServerSettings.IsEnabled = value;
        }
        public int ApplicationWebServerHttpPort
        {
            get => _model.ApplicationWebServerSettings.Port;
            set => _model.ApplicationWebServerSettings.Port = value;
        }
        public IEnumerable<VirtualHost> ApplicationWebServerVirtualHosts => _model.ApplicationWebServerSettings.VirtualHosts;



        /// <summary>
        /// Select is lazy, so every enumeration builds new wrappers. They still compare equal to
        /// SelectedCertificateIdentifier because equality is by Id.
        /// </summary>
        public IEnumerable<CertificateIdentifier> CertificateIdentifiers => _model.SystemWebServerSettings.CertificateList.Select(c => new CertificateIdentifier(c, _localizer));
        public IEnumerable<CertificateIdentifier> CertificateRequestIdentifiers => _model.OpenCsrList.Select(c => new CertificateIdentifier(c, _localizer));
        public CertificateIdentifier SelectedCertificateIdentifier
        {
            // Each read builds a new wrapper; with no certificate selected it has Id -1.
            get => new CertificateIdentifier(_model.SystemWebServerSettings.Certificate, _localizer);
            // The setter looks up the certificate by handle. A null value or an unknown Id matches
            // nothing, so FirstOrDefault yields null and the selection is cleared.
            set => _model.SystemWebServerSettings.Certificate = _model.SystemWebServerSettings.CertificateList.FirstOrDefault(c => c.HandleNumber == value?.Id);
        }



        public bool CanRestartApplicationWebServer => _model.CanRestartApplicationWebServer;

        public Task ToggleApplicationWebServerAsync(ApplicationWebServerBitness bitness) => _model.ToggleAppServersAsync(bitness);

        public Certificate GetCertificate(int handleNumber)
        {
            // This searches the model's CertificateList and returns null when the handle is
            // absent.
            return _model.CertificateList.FirstOrDefault(c => c.HandleNumber == handleNumber);
        }

        public Task CreateCertificateAsync(INewCertificateData newCertificateData)
        {
            // A self-signed certificate carries validity dates; a signing request has subject
            // fields only.
            if (newCertificateData.CertificateType == CertificateType.SelfSigned)
            {
                var newCert = new Certificate
                {
                    CommonName = newCertificateData.CommonName,
                    CountryName = newCertificateData.Country,
                    LocalityName = newCertificateData.Locality,
                    OrganizationName = newCertificateData.Organization,
                    OrganizationalUnitName = newCertificateData.OrganizationalUnit,
                    StateName = newCertificateData.State,
                    SubjectAltName = newCertificateData.SubjectAltName,
                    NotBefore = newCertificateData.ValidFrom,
                    NotAfter = newCertificateData.ValidUntil,
                };
                return _model.CreateNewSelfSignedCertificateAsync(newCert);
            }
            else if (newCertificateData.CertificateType == CertificateType.SigningRequest)
            {
                var newCert = new OpenCsr()
                {
                    CommonName = newCertificateData.CommonName,
                    CountryName = newCertificateData.Country,
                    LocalityName = newCertificateData.Locality,
                    OrganizationName = newCertificateData.Organization,
                    OrganizationalUnitName = newCertificateData.OrganizationalUnit,
                    StateName = newCertificateData.State,
                    SubjectAltName = newCertificateData.SubjectAltName
                };
                return _model.CreateNewCsrAsync(newCert);
            }
            // Any other certificate type is a no-op.
            return Task.CompletedTask;
        }

        public Task RemoveCertificateAsync(int handleNumber)
        {
            var cert = GetCertificate(handleNumber);
            // An unknown handle is ignored instead of reaching the model.
            if (cert == null)
                return Task.CompletedTask;

            return _model.DeleteCertificateAsync(cert);
        }

        public OpenCsr GetCertificateRequest(int handleNumber)
        {
            return _model.OpenCsrList.FirstOrDefault(c => c.HandleNumber == handleNumber);
        }

        public Task RemoveCertificateRequestAsync(int handleNumber)
        {
            var csr = GetCertificateRequest(handleNumber);
            if (csr == null)
                return Task.CompletedTask;

            return _model.DeleteCsrAsync(csr);
        }

        public Task InstallCertificateAsync(int handleNumber, string certificateContents)
        {
            // The handle and contents go to the model unchanged; no local lookup is made here.
            return _model.InstallCertificateAsync(handleNumber, certificateContents);
        }



        public VirtualHost AddVirtualHost()
        {
            // The model creates the host and returns it to the caller for editing.
            return _model.ApplicationWebServerSettings.AddVirtualHost();
        }

        public void RemoveVirtualHost(VirtualHost host)
        {
            _model.ApplicationWebServerSettings.RemoveVirtualHost(host);
        }
    }
}
