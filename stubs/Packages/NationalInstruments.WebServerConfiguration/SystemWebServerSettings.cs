// Stands in for the System web server settings of the NI WebServerConfiguration package (the app never names
// the type): edited here, sent to the device by WebServers.ApplySystemServerChanges.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.WebServerConfiguration
{
    public class SystemWebServerSettings
    {
        private readonly WebServers _owner;
        private int _port;
        private int _defaultSslPort;
        private Certificate _certificate;

        internal SystemWebServerSettings(WebServers owner)
        {
            _owner = owner;
        }

        /// <summary>HTTP may be turned off only while SSL is on, so that the server stays reachable.</summary>
        public bool CanToggleHTTPEnabled => !IsHTTPEnabled || SSLEnabled;

        public bool IsHTTPEnabled { get; set; }

        /// <summary>The HTTP port.</summary>
        public int Port
        {
            get => _port;
            set
            {
                WebServers.CheckPort(value, _owner.ApplicationPorts.Append(_defaultSslPort));
                _port = value;
            }
        }

        /// <summary>SSL may be turned off only while HTTP is on.</summary>
        public bool CanToggleSSLEnabled => SSLServiceEnabled && (!SSLEnabled || IsHTTPEnabled);

        public bool SSLEnabled { get; set; }

        /// <summary>Whether the device supports SSL.</summary>
        public bool SSLServiceEnabled { get; private set; }

        /// <summary>The HTTPS port.</summary>
        public int DefaultSslPort
        {
            get => _defaultSslPort;
            set
            {
                WebServers.CheckPort(value, _owner.ApplicationPorts.Append(_port));
                _defaultSslPort = value;
            }
        }

        public IEnumerable<Certificate> CertificateList => _owner.CertificateList;

        /// <summary>The server certificate; SSL needs one.</summary>
        public Certificate Certificate
        {
            get => _certificate;
            set
            {
                if (value == null && SSLEnabled)
                    throw new CertificateRequiredException("SSL needs a server certificate. Create one on the certificates page first.");
                _certificate = value;
            }
        }

        internal void Load(SystemServerData data, IEnumerable<Certificate> certificates)
        {
            IsHTTPEnabled = data.HttpEnabled;
            _port = data.Port;
            SSLEnabled = data.SslEnabled;
            _defaultSslPort = data.SslPort;
            SSLServiceEnabled = data.SslServiceEnabled;
            _certificate = certificates.FirstOrDefault(c => c.HandleNumber == data.Certificate);
        }

        internal SystemServerData ToData()
        {
            return new SystemServerData(IsHTTPEnabled, _port, SSLEnabled, _defaultSslPort, _certificate?.HandleNumber ?? -1, SSLServiceEnabled);
        }
    }
}
