// The JSON the WebServers stand-in exchanges with the device stand-in (GET /niwebserver/config and the saves);
// not part of the NI package's surface.
using System.Collections.Generic;

namespace NationalInstruments.WebServerConfiguration
{
    /// <summary>Certificate is the handle of the server certificate, -1 for none.</summary>
    internal record SystemServerData(bool HttpEnabled, int Port, bool SslEnabled, int SslPort, int Certificate, bool SslServiceEnabled);

    internal record VirtualHostData(string Name, bool ListenOnAllInterfaces, string Ip, int Port, bool SslEnabled, int Certificate);

    /// <summary>Name is Application (32-bit) or Application64; Running means it is set to start (manual or auto).</summary>
    internal record ApplicationServerData(string Name, bool Installed, bool Running, bool Enabled, bool HttpEnabled, int Port, List<VirtualHostData> VirtualHosts);

    internal record WebServersData(SystemServerData SystemServer, List<ApplicationServerData> ApplicationServers, bool CanRestartApplicationWebServer,
        List<Certificate> Certificates, List<OpenCsr> SigningRequests);

    internal record SaveResult(bool RestartRequired);
}
