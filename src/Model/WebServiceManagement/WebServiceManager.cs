/*
 * Discovers the web services hosted by application web servers on the machine that served this
 * page, through the system-admin endpoints at WebServiceUri. ConnectAsync must run first. It gets
 * an API key for the hosting server and asks which application web servers are installed. For each
 * enabled server it reads the XML configuration, builds an ApplicationServer with its own
 * authenticator and optional API key, lists its user services, and adds each WebService once its
 * refresh finishes. Each connect clears and refills the list, and UndeployWebServicesAsync removes
 * entries after undeploying them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.JSInterop;
using NationalInstruments.JavaScriptInterop;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.Security.HttpExtensions;
using NationalInstruments.SoftwareFramework.Web.SystemApi;
using NationalInstruments.SoftwareFramework.Web.SystemApiClient;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebServerConfiguration;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    ///<inheritdoc/>
    public class WebServiceManager : IWebServiceManager
    {
        internal const string WebServersEndPoint = "WebServers";
        internal const string ServicesEndpoint = "GetAllUserServices";
        /// <summary>
        /// All four names count toward IsApplicationWebServerInstalled, but only servers reported
        /// under the '+' names are queried for services, through their plain names (see
        /// _applicationServerNames).
        /// </summary>
        internal const string AppServer32bitName = "Application";
        internal const string EnabledAppServer32bitName = "Application+";
        internal const string AppServer64bitName = "Application64";
        internal const string EnabledAppServer64bitName = "Application64+";

        /// <summary>
        /// For example, GetAppServerConfigurationEndPoint("Application64") gives
        /// "WebServers/Application64/Config", which is appended to WebServiceUri.
        /// </summary>
        private const string AppServersEndpointFormat = WebServersEndPoint + "/{0}/Config";
        private const string AppServerEnabledEndpointFormat = WebServersEndPoint + "/{0}/IsEnabled";
        private readonly HttpClient _httpClient;
        private readonly CrossOriginHttpClient _crossOriginHttpClient;
        private readonly CookieAccess _cookieAccess;
        internal readonly string WebServiceUri;

        /// <summary>
        /// When false, no API keys are requested, so WSAPIKey stays unset and GetServicesAsync
        /// sends its request unsigned.
        /// </summary>
        internal bool UseWebServiceSecurity { get; set; } = true;

        /// <inheritdoc cref="IApplicationManager.IsApplicationWebServerInstalled"/>
        public bool IsApplicationWebServerInstalled { get; private set; } = true;

        public WebServiceManager(HttpClient httpClient, CrossOriginHttpClient crossOriginHttpClient, CookieAccess cookieAccess)
        {
            _httpClient = httpClient;
            _crossOriginHttpClient = crossOriginHttpClient;
            // Only scheme, host and port of the base address are kept; any path is dropped before
            // "/LVWSSysAdmin/" is appended.
            WebServiceUri = _httpClient.BaseAddress.GetLeftPart(UriPartial.Authority);
            WebServiceUri += "/LVWSSysAdmin/";
            _cookieAccess = cookieAccess;
            // The shared authenticator is created once from the base address;
            // GetApplicationServerAsync later reads its Host, LoggedIn and credentials.
            if (NIAuthenticator.Instance == null)
                NIAuthenticator.CreateInstance(httpClient.BaseAddress);
        }

        private readonly List<WebService> _webServices = new List<WebService>();

        private static readonly Dictionary<string, string> _applicationServerNames = new Dictionary<string, string>
        {
            // Map enabled app servers to their disabled counterparts since names are case sensitive and the web service remaps 
            // the '+' names to the regular names. 
            {EnabledAppServer32bitName, AppServer32bitName},
            {EnabledAppServer64bitName, AppServer64bitName},
        };
        private static readonly string[] _allAppServerNames = { AppServer32bitName, AppServer64bitName, EnabledAppServer32bitName, EnabledAppServer64bitName };

        /// <inheritdoc/>
        public bool IsRemoteDesktopConnection { get; private set; }

        /// <inheritdoc cref="IApplicationManager.WebServices"/>
        public IReadOnlyList<WebService> WebServices => _webServices;

        /// <summary>
        /// Returns the full application server endpoint relative to the web service uri
        /// </summary>
        public static string GetAppServerConfigurationEndPoint(string appServerName) => string.Format(CultureInfo.InvariantCulture, AppServersEndpointFormat, appServerName);
        /// <summary>
        /// Returns the full application server enabled endpoint relative to the web service uri
        /// </summary>
        public static string GetAppServerEnabledEndPoint(string appServerName) => string.Format(CultureInfo.InvariantCulture, AppServerEnabledEndpointFormat, appServerName);

        /// <summary>
        /// Returns true if the application web server is communicating over SSL.
        /// Only valid when <see cref="IsApplicationWebServerInstalled"/> is true.
        /// </summary>
        public bool IsCommunicatingOverSsl { get; private set; }

        /// <summary>
        /// Connects to the web service and populates the list of web services with what it gets back
        /// </summary>
        public async Task ConnectAsync()
        {
            // Get API key for the web server that hosted this file - used to check access to application web server.
            if (UseWebServiceSecurity)
            {
                // The returned key is not stored by this class.
                await WSAPIKey.GetKeyAsync(NIAuthenticator.Instance, _httpClient);
            }

            // Starts empty so that, when authentication is not found, the rest still runs with no
            // servers: IsApplicationWebServerInstalled becomes false and the list is cleared.
            var servers = Enumerable.Empty<string>();
            try
            {
                servers = await WebServers.GetInstalledApplicationWebServersAsync(_httpClient);
            }
            catch (NIAuthNotFoundException)
            {
                // Only NIAuthNotFoundException is caught; any other failure propagates out of
                // ConnectAsync.
                IsRemoteDesktopConnection = true;
            }
            // Intersect uses the default string comparer, so the names must match exactly,
            // including case.
            IsApplicationWebServerInstalled = servers.Intersect(_allAppServerNames).Any();
            await GetWebServicesForEnabledServersAsync(servers);
        }

        /// <summary>
        /// Undeploys all the <paramref name="webServices"/> and removes them from the list of web services managed 
        /// by this manager.
        /// </summary>
        public async Task UndeployWebServicesAsync(IEnumerable<WebService> webServices)
        {
            // Select is lazy, so WhenAll is what starts every undeploy call, all at once. If any
            // of them fails, WhenAll throws and no service is removed from the list.
            var undeployTasks = webServices.Select(s => s.UndeployAsync());
            await Task.WhenAll(undeployTasks);
            foreach (var ws in webServices)
            {
                // Remove drops the first equal entry; services not in the list are ignored.
                _webServices.Remove(ws);
            }
        }

        private async Task GetWebServicesForEnabledServersAsync(IEnumerable<string> servers)
        {
            // Clearing first makes a reconnect replace the list rather than append to it. Entries
            // are then added per server, in the order their refreshes complete.
            _webServices.Clear();
            foreach (var server in servers)
            {
                await foreach (var ws in GetWebServicesIfServerEnabledAsync(server))
                {
                    _webServices.Add(ws);
                }
            }
        }

        private async IAsyncEnumerable<WebService> GetWebServicesIfServerEnabledAsync(string serverName)
        {
            // Names that are not '+' keys yield nothing. A '+' name is swapped for its plain
            // counterpart, which every following endpoint uses.
            if (!_applicationServerNames.TryGetValue(serverName, out var applicationServerName))
                yield break;
            // Any response that does not parse as a boolean counts as disabled.
            if (!await IsApplicationWebServerEnabledAsync(applicationServerName))
                yield break;

            var xml = await GetApplicationServerXmlAsync(applicationServerName);
            // Overwritten for each enabled server, so the property reflects the last server
            // checked. An SSL server contributes no services.
            IsCommunicatingOverSsl = ParseIsCommunicatingOverSsl(xml);
            if (IsCommunicatingOverSsl)
                // SSL web services is not yet supported, so just bail out.
                yield break;

            var appServer = await GetApplicationServerAsync(applicationServerName, xml);
            var webServices = await GetServicesAsync(appServer);
            // Keys are the refresh tasks and values their services; building the dictionary starts
            // every refresh at once.
            var webServiceTasks = webServices.ToDictionary(ws => ws.RefreshAsync());
            while (webServiceTasks.Any())
            {
                // WhenAny returns the first finished task, including a faulted one, without
                // throwing. So a service whose refresh failed is still yielded.
                var webServiceRefreshTask = await Task.WhenAny(webServiceTasks.Keys);
                // The task came from Keys, so Remove is expected to succeed; the guard only skips
                // an unexpected miss.
                if (!webServiceTasks.Remove(webServiceRefreshTask, out var webService))
                    continue;
                yield return webService;
            }
        }

        private async Task<bool> IsApplicationWebServerEnabledAsync(string serverName)
        {
            Uri uri = new Uri(WebServiceUri + GetAppServerEnabledEndPoint(serverName));
            using HttpResponseMessage response = await _httpClient.GetAsync(uri);
            var responseText = await response.Content.ReadAsStringAsync();
            // bool.TryParse ignores case, so "True" and "true" both count as enabled; the status
            // code is not checked.
            return bool.TryParse(responseText, out bool result) ? result : false;
        }

        private async Task<XDocument> GetApplicationServerXmlAsync(string serverName)
        {
            Uri uri = new Uri(WebServiceUri + GetAppServerConfigurationEndPoint(serverName));
            using HttpResponseMessage response = await _httpClient.GetAsync(uri);
            var responseText = await response.Content.ReadAsStringAsync();
            // A body that is not well-formed XML throws here and ends the enumeration.
            return XDocument.Parse(responseText);
        }

        private bool ParseIsCommunicatingOverSsl(XDocument responseXml)
        {
            bool isIpv4ListeningDisabled = responseXml.XPathSelectElement("/WebServerConfig/GlobalDirectives/Ports/Listen[@Enabled='false']") != null;
            bool isSslEnabled = responseXml.XPathSelectElement("/WebServerConfig/VirtualHost/SSL[@Enabled='true']") != null;

            // An https base address alone counts as SSL. Otherwise both conditions are required: a
            // Listen element with Enabled='false' and an SSL element with Enabled='true'.
            return _httpClient.BaseAddress.Scheme == Uri.UriSchemeHttps || (isIpv4ListeningDisabled && isSslEnabled);
        }

        private async Task<ApplicationServer> GetApplicationServerAsync(string serverName, XDocument applicationServerXml)
        {
            ApplicationServer appServer = new ApplicationServer(serverName);
            // We assume the existence of the XPath expressions, as this is how Web Admin determines whether or not
            //  the user can enable/disable the web server.
            var portElement = applicationServerXml.XPathSelectElement("/WebServerConfig/GlobalDirectives/Ports/Listen");
            // If the Listen element is missing or its text is not an integer, this throws and ends
            // the enumeration.
            var portNumberForAuth = int.Parse(portElement.Value, CultureInfo.InvariantCulture);
            var vhostSslElements = applicationServerXml.XPathSelectElements("/WebServerConfig/VirtualHost[SSL[@Enabled='true']]");
            var vhostSslElement = vhostSslElements.FirstOrDefault();

            if (vhostSslElement != null)
            {
                // First throws if the SSL virtual host has no HostPort attribute.
                var sslPortString = vhostSslElement.Attributes().Where(n => n.Name == "HostPort").Select(n => n.Value).First();
                appServer.SSLPort = int.Parse(sslPortString, CultureInfo.InvariantCulture);
                appServer.IsSSLAvailable = true;
            }
            else
            {
                // -1 marks that no SSL virtual host exists.
                appServer.SSLPort = -1;
                appServer.IsSSLAvailable = false;
            }

            var host = NIAuthenticator.Instance.Host;
            // With https, the server's authenticator targets the SSL port. If SSLPort is -1,
            // UriBuilder uses the scheme's default port.
            if (host.Scheme.Equals("https", StringComparison.InvariantCultureIgnoreCase))
            {
                var authHost = new UriBuilder
                {
                    Scheme = host.Scheme,
                    Host = host.Host,
                    Port = appServer.SSLPort
                }.Uri;
                appServer.Authenticator = new NIAuthenticator(authHost, _cookieAccess);
            }
            else
            {
                // With http, the server's authenticator targets the Listen port. For example,
                // Listen 8001 gives the shared host on port 8001.
                var authHost = new UriBuilder
                {
                    Scheme = host.Scheme,
                    Host = host.Host,
                    Port = portNumberForAuth,
                }.Uri;
                appServer.Authenticator = new NIAuthenticator(authHost, _cookieAccess);
            }

            // If logged in, copy authentication attributes to web service and get an API key for it.
            if (NIAuthenticator.Instance.LoggedIn)
            {
                // The credentials are copied from the shared authenticator so this server's
                // authenticator logs in as the same user.
                appServer.Authenticator.Username = NIAuthenticator.Instance.Username;
                appServer.Authenticator.Password = NIAuthenticator.Instance.Password;
                await GetApplicationServerLogInApiKeyAsync(appServer);
            }
            else
            {
                await GetApplicationServerApiKeyAsync(appServer);
            }

            return appServer;
        }

        private async Task GetApplicationServerLogInApiKeyAsync(ApplicationServer server)
        {
            // The session scope is disposed when the method exits, after both the login and the
            // key request.
            await using var _ = await server.Authenticator.ScopeSessionAsync();
            // A failed login throws, which propagates out of ConnectAsync.
            if (!await server.Authenticator.LoginAsync(_crossOriginHttpClient))
                throw new InvalidOperationException("Login failed");

            await GetApplicationServerApiKeyAsync(server);
        }

        private async Task GetApplicationServerApiKeyAsync(ApplicationServer server)
        {
            // Uses the cross-origin client, the same client that GetServicesAsync and each
            // WebService use for requests to this server.
            if (UseWebServiceSecurity)
                server.WSAPIKey = await WSAPIKey.GetKeyAsync(server.Authenticator, _crossOriginHttpClient);
        }

        private async Task<IEnumerable<WebService>> GetServicesAsync(ApplicationServer appServer)
        {
            // Only the path is replaced, so scheme, host and port come from the authenticator
            // chosen in GetApplicationServerAsync.
            using var servicesRequest = new HttpRequestMessage
            {
                RequestUri = new UriBuilder(appServer.Authenticator.Host) { Path = "LVWSSysAdmin/" + ServicesEndpoint }.Uri,
                Method = HttpMethod.Get,
            };

            // Without a key (security off), the request is sent unsigned.
            appServer.WSAPIKey?.SignRequest(servicesRequest);

            using var response = await _crossOriginHttpClient.SendAsync(servicesRequest);
            var responseText = await response.Content.ReadAsStringAsync();
            var servicesXml = XDocument.Parse(responseText);
            // Each WSName element's text becomes both the first and the second constructor
            // argument of a WebService. An empty UserServices element gives an empty collection.
            var servicesList = servicesXml.XPathSelectElements("/UserServices/WSName");
            var returnCollection = new Collection<WebService>();

            foreach (var service in servicesList)
            {
                var newWebService = new WebService(service.Value, service.Value, _crossOriginHttpClient, appServer);

                returnCollection.Add(newWebService);
            }
            return returnCollection;
        }
    }
}
