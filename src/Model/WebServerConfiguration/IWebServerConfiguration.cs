using NationalInstruments.WebServerConfiguration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.WebServerConfiguration
{
    /// <summary> This interface allows getting and setting of the Web Server configuration. </summary>
    public interface IWebServerConfiguration
    {
        /// <summary>
        /// Initializes this service instance.
        /// </summary>
        /// <returns>A task that represents the asynchronous initialize operation.</returns>
        Task InitializeAsync();

        /// <summary>
        /// Gets an indicator of whether the web server is being managed through a remote desktop connection.
        /// </summary>
        bool IsRemoteDesktopConnection { get; }

        /// <summary>
        /// Saves the current state of the System Web Server UI to disk.
        /// </summary>
        Task<bool> SaveSystemWebServerAsync();

        /// <summary>
        /// Saves the current state of the Application Web Server UI to disk.  The server's ConfigPath property needs to be persisted for the
        /// service and all web API to be able to find the configuration file.
        /// </summary>
        /// <param name="bitness">We still have to hard code a bitness we're dealing with on the LabVIEW side.</param>
        Task<bool> SaveApplicationWebServerAsync(ApplicationWebServerBitness bitness);
        /// <summary>
        /// Discards unsaved edits to both the System and Application Web Server settings and
        /// reloads them from the device. Any virtual hosts added or removed since the last save are
        /// dropped as well.
        /// </summary>
        Task RevertAsync();
        /// <summary>
        /// Restarts the web servers so that saved settings take effect. Call it only after the
        /// matching save has returned true, or the servers restart with the old configuration.
        /// </summary>
        Task RestartAsync();

        /// <summary>
        /// Read this flag before showing the HTTP enable control as editable; when it is false,
        /// writes to SystemWebServerIsHttpEnabled are not meant to come from the user interface.
        /// The CanUpdate flags for ports, SSL and the application server follow the same rule, so a
        /// page should bind each editable control to its flag rather than to platform checks of its
        /// own. Port properties are plain integers, so range checking and conflict checking between
        /// the HTTP and HTTPS ports belong to the caller or the save step. Certificates and signing
        /// requests are addressed by handle number; a handle taken from CertificateIdentifiers or
        /// CertificateRequestIdentifiers should be used before the next create, remove or install
        /// call, since those calls change the stored set. Installing a certificate takes the handle
        /// of the signing request it answers, not a certificate handle.
        /// </summary>
        bool SystemWebServerCanUpdateHttpEnabled { get; }

        /// <summary>
        /// Indicates whether a user is allowed to configured the HTTP port.
        /// </summary>
        bool SystemWebServerCanUpdateHttpPort { get; }

        /// <summary> This property contains whether or not HTTP is enabled for the workflow configuration. </summary>
        bool SystemWebServerIsHttpEnabled { get; set; }

        /// <summary> This property contains the HTTP port number for the workflow configuration. </summary> 
        int SystemWebServerHttpPort { get; set; }

        /// <summary>
        /// Indicates whether a User is allowed to configurable the Enable SSL check box.
        /// </summary>
        bool SystemWebServerCanUpdateSslEnabled { get; }

        /// <summary>
        /// Indicates whether a user is allowed to change the SSL Port and certificate specifying sections.
        /// </summary>
        bool SystemWebServerCanUpdateSslSettings { get; }

        /// <summary> This property contains whether or not SSL is enabled for the workflow configuration. </summary>
        bool SystemWebServerIsSslEnabled { get; set; }

        /// <summary>
        /// Indicates whether SSL is supported (platform dependent).
        /// </summary>
        bool SystemWebServerIsSslSupported { get; }

        /// <summary> This property contains the HTTPS port number for the workflow configuration. </summary>
        int SystemWebServerSslPort { get; set; }

        /// <summary>
        /// Indicates whether a user is allowed to configurable the Enable HTTP check box.
        /// </summary>
        bool ApplicationWebServerCanUpdateHttpEnabled { get; }

        /// <summary> This property contains whether or not HTTP is enabled for the application web server configuration. </summary>
        bool ApplicationWebServerIsHttpEnabled { get; set; }

        /// <summary>
        /// Returns true when System Web Services is allowed to manage the 64-Bit Application Web Server.
        /// </summary>
        bool Is64BitApplicationWebServerManualOrAutoStart { get; }

        /// <summary>
        /// Returns true when either the 32-Bit or 64-Bit Application Web Servers are installed on the machine.
        /// </summary>
        bool IsApplicationWebServerInstalled { get; }

        /// <summary>
        /// Returns true if there are both a 32-Bit and a 64-Bit Application Web Servers.
        /// </summary>
        bool HasBothApplicationWebServers { get; }

        /// <summary>
        /// Returns true when Application Web Server can be restarted.
        /// </summary>
        bool CanRestartApplicationWebServer { get; }

        /// <summary> This property contains whether or not HTTP is enabled for the application web server configuration. </summary>
        bool IsApplicationWebServerEnabled { get; set; }

        /// <summary> This property contains the Http port number for the application web server configuration. </summary>
        int ApplicationWebServerHttpPort { get; set; }

        /// <summary>
        /// Gets all available Certificates matching the ones available for the System Web Server.
        /// </summary>
        IEnumerable<CertificateIdentifier> CertificateIdentifiers { get; }

        /// <summary>
        /// The Selected Certificate as a CertificateIdentifier.
        /// </summary>
        CertificateIdentifier SelectedCertificateIdentifier { get; set; }

        /// <summary> This property contains a list of virtual hosts for the Application Web Server.</summary>
        IEnumerable<VirtualHost> ApplicationWebServerVirtualHosts { get; }

        /// <summary>
        /// Toggles the Application Web Server main configuration between being a 64-Bit or 32-Bit configuration.
        /// </summary>
        Task ToggleApplicationWebServerAsync(ApplicationWebServerBitness bitness);

        /// <summary>
        /// Gets the Certificate associated with a handle number.
        /// </summary>
        /// <param name="handleNumber">The number associated with a specific certificate stored on disk.</param>
        /// <returns>The Certificate instance with all properties possibly set with underlying data.</returns>
        Certificate GetCertificate(int handleNumber);

        /// <summary>
        /// Creates a new self signed certificate to use with on the host.
        /// </summary>
        /// <param name="newCertificateData">Information necessary to create the self signed certificate.</param>
        Task CreateCertificateAsync(INewCertificateData newCertificateData);

        /// <summary>
        /// Deletes the specified self signed certificate from the host.
        /// </summary>
        /// <param name="handleNumber">The number associated with a specific certificate stored on disk.</param>
        Task RemoveCertificateAsync(int handleNumber);

        /// <summary>
        /// Gets all available Certificate Signing Requests matching the configured servers choice of CA location, if any.
        /// </summary>
        IEnumerable<CertificateIdentifier> CertificateRequestIdentifiers { get; }

        /// <summary>
        /// Gets the Certificate Signing Request associated with a handle number.
        /// </summary>
        /// <param name="handleNumber">The number associated with a specific csr stored on disk.</param>
        /// <returns>The OpenCsr instance with all properties possibly set with underlying data.</returns>
        OpenCsr GetCertificateRequest(int handleNumber);

        /// <summary>
        /// Deletes the specified certificate signing request from the host.
        /// </summary>
        /// <param name="handleNumber">The number associated with a specific csr stored on disk.</param>
        Task RemoveCertificateRequestAsync(int handleNumber);

        /// <summary>
        /// Takes the certificate passed in and saves it to the server's certificate store.
        /// </summary>
        /// <param name="handleNumber">The number associated with a specific csr stored on disk.</param>
        /// <param name="certificateContents">The certificate contents to save to disk.</param>
        Task InstallCertificateAsync(int handleNumber, string certificateContents);

        /// <summary>
		/// Adds a new virtual host to the list.
		/// </summary>
		/// <returns>The new VirtualHost in the list.</returns>
		public VirtualHost AddVirtualHost();

        /// <summary>
        /// Removes the specified virtual host from the list.
        /// </summary>
        /// <param name="host">Instance whose reference should be removed from the list.</param>
        public void RemoveVirtualHost(VirtualHost host);
    }
}
