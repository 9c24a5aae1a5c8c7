// Stands in for the Application web server settings of the NI WebServerConfiguration package (the app never
// names the type): edited here, sent to the device by WebServers.ApplyApplicationServerChangesAsync.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.WebServerConfiguration
{
    public class ApplicationWebServerSettings
    {
        private readonly List<VirtualHost> _virtualHosts = new List<VirtualHost>();
        private ApplicationServerData _loaded;
        private int _port;

        internal ApplicationWebServerSettings(WebServers owner)
        {
            Owner = owner;
        }

        internal WebServers Owner { get; }

        /// <summary>HTTP may be turned off only while a virtual host serves SSL, so that the server stays reachable.</summary>
        public bool CanToggleHTTPEnabled => !IsHTTPEnabled || _virtualHosts.Any(h => h.SSLEnabled);

        public bool IsHTTPEnabled { get; set; }

        /// <summary>Whether the server answers application web server requests.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>The HTTP (Listen) port.</summary>
        public int Port
        {
            get => _port;
            set
            {
                WebServers.CheckPort(value, Owner.SystemPorts.Concat(_virtualHosts.Select(h => h.Port)));
                _port = value;
            }
        }

        public IEnumerable<VirtualHost> VirtualHosts => _virtualHosts.AsReadOnly();

        /// <summary>Adds a host named vhost1, vhost2... listening on all interfaces on the first free port from 8443.</summary>
        public VirtualHost AddVirtualHost()
        {
            var number = 1;
            while (_virtualHosts.Any(h => h.Name == "vhost" + number))
                number++;

            var portsInUse = Owner.SystemPorts.Append(_port).Concat(_virtualHosts.Select(h => h.Port)).ToList();
            var port = 8443;
            while (portsInUse.Contains(port))
                port++;

            var host = new VirtualHost(this, new VirtualHostData("vhost" + number, true, string.Empty, port, false, -1), Enumerable.Empty<Certificate>());
            _virtualHosts.Add(host);
            return host;
        }

        public bool RemoveVirtualHost(VirtualHost host)
        {
            return _virtualHosts.Remove(host);
        }

        internal void Load(ApplicationServerData data, IEnumerable<Certificate> certificates)
        {
            _loaded = data;
            IsHTTPEnabled = data.HttpEnabled;
            IsEnabled = data.Enabled;
            _port = data.Port;
            _virtualHosts.Clear();
            _virtualHosts.AddRange(data.VirtualHosts.Select(h => new VirtualHost(this, h, certificates)));
        }

        internal ApplicationServerData ToData()
        {
            return _loaded with
            {
                Enabled = IsEnabled,
                HttpEnabled = IsHTTPEnabled,
                Port = _port,
                VirtualHosts = _virtualHosts.Select(h => h.ToData()).ToList(),
            };
        }
    }
}
