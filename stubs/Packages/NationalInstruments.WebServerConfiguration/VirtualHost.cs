// Stands in for VirtualHost of the NI WebServerConfiguration package: one virtual host of the Application web
// server; the setters check what they are given.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace NationalInstruments.WebServerConfiguration
{
    public class VirtualHost
    {
        private static readonly Regex ValidName = new Regex("^[A-Za-z0-9._-]+$");

        private readonly ApplicationWebServerSettings _settings;
        private string _name;
        private string _ip;
        private int _port;
        private Certificate _certificate;

        internal VirtualHost(ApplicationWebServerSettings settings, VirtualHostData data, IEnumerable<Certificate> certificates)
        {
            _settings = settings;
            _name = data.Name;
            ListenOnAllInterfaces = data.ListenOnAllInterfaces;
            _ip = data.Ip;
            _port = data.Port;
            SSLEnabled = data.SslEnabled;
            _certificate = certificates.FirstOrDefault(c => c.HandleNumber == data.Certificate);
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value == null || !ValidName.IsMatch(value))
                    throw new InvalidCharactersInVirtualHostException($"The name \"{value}\" may hold only letters, digits, '.', '-' and '_'.");
                if (_settings.VirtualHosts.Any(h => h != this && h.Name == value))
                    throw new VirtualHostNameAlreadyExistsException($"A virtual host named \"{value}\" already exists.");
                _name = value;
            }
        }

        public bool ListenOnAllInterfaces { get; set; }

        /// <summary>The IPv4 address listened on when not on all interfaces.</summary>
        public string Ip
        {
            get => _ip;
            set
            {
                if (!IPAddress.TryParse(value, out var address))
                    throw new VirtualHostInvalidIpFormatException($"\"{value}\" is not an IP address.");
                if (address.AddressFamily != AddressFamily.InterNetwork)
                    throw new VirtualHostInvalidIpAddressFamilyException($"\"{value}\" is not an IPv4 address.");
                if (address.ToString() != value)
                    throw new VirtualHostInvalidIpFormatException($"\"{value}\" is not an IPv4 address in dotted form, such as 192.168.1.10.");
                _ip = value;
            }
        }

        /// <summary>The port may not be taken by the System web server, the Listen port or another host on the same address.</summary>
        public int Port
        {
            get => _port;
            set
            {
                var otherHosts = _settings.VirtualHosts.Where(h => h != this && SharesAddressWith(h)).Select(h => h.Port);
                WebServers.CheckPort(value, _settings.Owner.SystemPorts.Append(_settings.Port).Concat(otherHosts));
                _port = value;
            }
        }

        /// <summary>SSL may be turned off only while the server stays reachable by HTTP or another SSL host.</summary>
        public bool CanToggleSSLEnabled => SSLInstalled && (!SSLEnabled || _settings.IsHTTPEnabled || _settings.VirtualHosts.Any(h => h != this && h.SSLEnabled));

        public bool SSLEnabled { get; set; }

        /// <summary>Whether the device supports SSL.</summary>
        public bool SSLInstalled => _settings.Owner.SystemWebServerSettings.SSLServiceEnabled;

        public Certificate Certificate
        {
            get => _certificate;
            set
            {
                if (value == null && SSLEnabled)
                    throw new CertificateRequiredException($"SSL on \"{_name}\" needs a certificate. Create one on the certificates page first.");
                _certificate = value;
            }
        }

        internal VirtualHostData ToData()
        {
            return new VirtualHostData(_name, ListenOnAllInterfaces, _ip, _port, SSLEnabled, _certificate?.HandleNumber ?? -1);
        }

        private bool SharesAddressWith(VirtualHost other)
        {
            return ListenOnAllInterfaces || other.ListenOnAllInterfaces || _ip == other._ip;
        }
    }
}
