// Stands in for WebServers of the NI WebServerConfiguration package: the System and Application web servers of
// the page's device and its certificates, read from and saved to the device stand-in's /niwebserver endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;

namespace NationalInstruments.WebServerConfiguration
{
    public class WebServers
    {
        private const string ApiPath = "/niwebserver/";

        private readonly HttpClient _httpClient;
        private List<ApplicationServerData> _applicationServers = new List<ApplicationServerData>();
        private List<Certificate> _certificates = new List<Certificate>();
        private List<OpenCsr> _openCsrs = new List<OpenCsr>();

        public WebServers(HttpClient httpClient)
        {
            _httpClient = httpClient;
            SystemWebServerSettings = new SystemWebServerSettings(this);
            ApplicationWebServerSettings = new ApplicationWebServerSettings(this);
        }

        /// <summary>The installed application web servers, Application and Application64, with a trailing + when set to start.</summary>
        public static Task<IEnumerable<string>> GetInstalledApplicationWebServersAsync(HttpClient client)
        {
            return SendAsync<IEnumerable<string>>(client, HttpMethod.Get, "/LVWSSysAdmin/WebServers", null, ServiceError);
        }

        /// <summary>The OS architecture the settings were last loaded for.</summary>
        public string TargetOS { get; private set; }

        public SystemWebServerSettings SystemWebServerSettings { get; }

        /// <summary>The settings of the application web server in use: the 64-bit one when it is set to start, else the 32-bit one.</summary>
        public ApplicationWebServerSettings ApplicationWebServerSettings { get; }

        public bool Is64BitApplicationWebServerEnabled => Server(ApplicationWebServerBitness.Web64)?.Running == true;

        public bool IsApplicationWebServerInstalled => _applicationServers.Any();

        public bool AreBothApplicationWebServersInstalled => _applicationServers.Count == 2;

        /// <summary>Whether the application web server restarts by itself when its settings are saved.</summary>
        public bool CanRestartApplicationWebServer { get; private set; }

        public IEnumerable<Certificate> CertificateList => _certificates;

        public IEnumerable<OpenCsr> OpenCsrList => _openCsrs;

        /// <summary>Loads all settings, certificates and signing requests. Throws NIAuthNotFoundException when the device has no such service.</summary>
        public async Task InitAsync(string targetOS)
        {
            var data = await GetConfigurationAsync();
            _certificates = data.Certificates;
            _openCsrs = data.SigningRequests;
            SystemWebServerSettings.Load(data.SystemServer, _certificates);
            LoadApplicationServers(data);
            CanRestartApplicationWebServer = data.CanRestartApplicationWebServer;
            TargetOS = targetOS;
        }

        /// <summary>Saves the System web server settings; the result tells whether the device must restart.</summary>
        public async Task<bool> ApplySystemServerChanges()
        {
            var result = await SendAsync<SaveResult>(_httpClient, HttpMethod.Post, ApiPath + "system", SystemWebServerSettings.ToData(), RequestError);
            return result.RestartRequired;
        }

        /// <summary>Saves the Application web server settings as those of the server of that bitness; the result tells whether it must restart.</summary>
        public async Task<bool> ApplyApplicationServerChangesAsync(ApplicationWebServerBitness bitness)
        {
            var result = await SendAsync<SaveResult>(_httpClient, HttpMethod.Post, ApiPath + "application/" + ServerName(bitness), ApplicationWebServerSettings.ToData(), RequestError);
            return result.RestartRequired;
        }

        public async Task RestartAsync()
        {
            try
            {
                await SendAsync<object>(_httpClient, HttpMethod.Post, ApiPath + "restart", null, RequestError);
            }
            catch (TaskCanceledException e)
            {
                throw new TimeoutException("The device did not answer the restart in time.", e);
            }
        }

        /// <summary>Sets the server of that bitness to start and the other not, then loads the settings of the one now in use.</summary>
        public async Task ToggleAppServersAsync(ApplicationWebServerBitness bitness)
        {
            await SendAsync<object>(_httpClient, HttpMethod.Post, ApiPath + "toggle/" + ServerName(bitness), null, RequestError);
            LoadApplicationServers(await GetConfigurationAsync());
        }

        public async Task CreateNewSelfSignedCertificateAsync(Certificate certificate)
        {
            _certificates.Add(await SendAsync<Certificate>(_httpClient, HttpMethod.Post, ApiPath + "certificates", certificate, CertificateError));
        }

        public async Task CreateNewCsrAsync(OpenCsr csr)
        {
            _openCsrs.Add(await SendAsync<OpenCsr>(_httpClient, HttpMethod.Post, ApiPath + "signingrequests", csr, CertificateError));
        }

        public async Task DeleteCertificateAsync(Certificate certificate)
        {
            await SendAsync<object>(_httpClient, HttpMethod.Delete, ApiPath + "certificates/" + certificate.HandleNumber, null, CertificateError);
            _certificates.RemoveAll(c => c.HandleNumber == certificate.HandleNumber);
        }

        public async Task DeleteCsrAsync(OpenCsr csr)
        {
            await SendAsync<object>(_httpClient, HttpMethod.Delete, ApiPath + "signingrequests/" + csr.HandleNumber, null, CertificateError);
            _openCsrs.RemoveAll(c => c.HandleNumber == csr.HandleNumber);
        }

        /// <summary>Installs the signed certificate (PEM) for the open request with that handle; the request becomes a certificate.</summary>
        public async Task InstallCertificateAsync(int handleNumber, string certificateContents)
        {
            var certificate = await SendAsync<Certificate>(_httpClient, HttpMethod.Post, ApiPath + "signingrequests/" + handleNumber + "/certificate",
                new { certificate = certificateContents }, CertificateError);
            _openCsrs.RemoveAll(c => c.HandleNumber == handleNumber);
            _certificates.Add(certificate);
        }

        internal IEnumerable<int> SystemPorts => new[] { SystemWebServerSettings.Port, SystemWebServerSettings.DefaultSslPort };

        internal IEnumerable<int> ApplicationPorts => ApplicationWebServerSettings.VirtualHosts.Select(h => h.Port).Append(ApplicationWebServerSettings.Port);

        internal static void CheckPort(int port, IEnumerable<int> portsInUse)
        {
            if (port < 1 || port > 65535)
                throw new VirtualHostPortOutOfRangeException($"The port {port} is out of range.");
            if (portsInUse.Contains(port))
                throw new VirtualHostPortAlreadyInUseException($"The port {port} is already in use.");
        }

        private Task<WebServersData> GetConfigurationAsync()
        {
            return SendAsync<WebServersData>(_httpClient, HttpMethod.Get, ApiPath + "config", null, ServiceError);
        }

        private void LoadApplicationServers(WebServersData data)
        {
            _applicationServers = data.ApplicationServers.Where(s => s.Installed).ToList();
            var inUse = Server(Is64BitApplicationWebServerEnabled ? ApplicationWebServerBitness.Web64 : ApplicationWebServerBitness.Web32)
                ?? _applicationServers.FirstOrDefault();
            if (inUse != null)
                ApplicationWebServerSettings.Load(inUse, _certificates);
        }

        private ApplicationServerData Server(ApplicationWebServerBitness bitness)
        {
            return _applicationServers.FirstOrDefault(s => s.Name == ServerName(bitness));
        }

        private static string ServerName(ApplicationWebServerBitness bitness)
        {
            return bitness == ApplicationWebServerBitness.Web64 ? "Application64" : "Application";
        }

        /// <summary>Sends JSON (if any) to the device; a failure throws what makeError gives for the device's text answer.</summary>
        private static async Task<T> SendAsync<T>(HttpClient client, HttpMethod method, string path, object body,
            Func<string, HttpResponseMessage, Exception> makeError)
        {
            using var request = new HttpRequestMessage(method, client.BaseAddress.GetLeftPart(UriPartial.Authority) + path);
            if (body != null)
                request.Content = JsonContent.Create(body);

            using var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                var message = await response.Content.ReadAsStringAsync();
                throw makeError(string.IsNullOrEmpty(message) ? $"The device answered {(int)response.StatusCode}." : message, response);
            }
            return response.StatusCode == HttpStatusCode.NoContent ? default : await response.Content.ReadFromJsonAsync<T>();
        }

        /// <summary>A missing service means the device's configuration services are out of reach.</summary>
        private static Exception ServiceError(string message, HttpResponseMessage response)
        {
            return response.StatusCode == HttpStatusCode.NotFound
                ? new NIAuthNotFoundException(message)
                : new HttpRequestException(message, null, response.StatusCode);
        }

        private static Exception RequestError(string message, HttpResponseMessage response)
        {
            return new HttpRequestException(message, null, response.StatusCode);
        }

        private static Exception CertificateError(string message, HttpResponseMessage response)
        {
            return new NIAuthHttpRequestException(message, string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase);
        }
    }
}
