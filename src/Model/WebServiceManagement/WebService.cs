/*
 * Represents one deployed web service, talks to its application server over HTTP, and raises
 * PropertyChanged when its status changes. XML queries follow one path: an LVWSSysAdmin path
 * becomes a GET request against the authenticator host or the client base address. The request is
 * signed when an API key exists, sent, checked for success and parsed as XML. RefreshAsync loads
 * status and web methods concurrently. ChangeStatusAsync sends a command and then rereads the
 * status. UndeployAsync first reads the process id and then posts an unregister form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    public class WebService : INotifyPropertyChanged
    {
        /// <summary>
        /// Command numbers placed in the SetServiceStatus path, one for each StatusChangeAction.
        /// </summary>
        public const int PauseCommandNumber = 3;
        public const int ResumeCommandNumber = 5;
        public const int RestartCommandNumber = 7;

        private readonly List<WebMethod> _webMethods = new List<WebMethod>();
        private readonly TimeSpan _changeStatusTimeout = TimeSpan.FromSeconds(10);
        private HttpClient _httpClient;
        private WebServiceStatus _status;

        public string Id { get; }
        public string Name { get; }
        public bool Is64Bit => ApplicationServer.Is64Bit;
        private ApplicationServer ApplicationServer { get; }

        public WebServiceStatus Status
        {
            get { return _status; }
            set
            {
                // Assigning the current value raises no event, so bindings update only when the
                // status really changes.
                if (value != _status)
                {
                    _status = value;
                    OnPropertyChanged();
                }
            }
        }
        public IReadOnlyList<WebMethod> WebMethods
        {
            get { return _webMethods; }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public WebService(string id, string name, HttpClient httpClient, ApplicationServer server)
        {
            Id = id;
            Name = name;
            _httpClient = httpClient;
            // A null server falls back to ApplicationServer.Empty, so later code can read
            // ApplicationServer without null checks; with no authenticator, the client base
            // address is used.
            this.ApplicationServer = server ?? ApplicationServer.Empty;
        }

        public Task RefreshAsync()
        {
                // Both requests run at the same time; the returned task faults if either fails,
                // even though the other may already have updated its state.
                return Task.WhenAll(
                    UpdateWebServiceStatusAsync(CancellationToken.None),
                    GetWebMethodsAsync()
                );
        }

        /// <summary>
        /// Builds the relative status path; for example, id abc gives GetServiceStatus/13/abc.
        /// </summary>
        public static string CreateGetStatusEndpoint(string webServiceId)
        {
            return $"GetServiceStatus/13/{webServiceId}";
        }

        private async Task UpdateWebServiceStatusAsync(CancellationToken cancellationToken)
        {
            string endpoint = $"LVWSSysAdmin/{CreateGetStatusEndpoint(Id)}";
            XDocument document = await GetXmlApplicationServerRequestAsync(endpoint, cancellationToken);
            // If the reply has no Status terminal, the null-forgiving access throws a
            // NullReferenceException here.
            string status = document.XPathSelectElement("/Response/Terminal[Name='Status']/Value")!.Value;

            // Starting, started and installed all count as Running, while stopping and stopped
            // count as Paused; any other string throws and leaves Status unchanged.
            Status = status switch
            {
                WebServiceResponseConstants.Starting => WebServiceStatus.Running,
                WebServiceResponseConstants.Started => WebServiceStatus.Running,
                WebServiceResponseConstants.Installed => WebServiceStatus.Running,
                WebServiceResponseConstants.Stopping => WebServiceStatus.Paused,
                WebServiceResponseConstants.Stopped => WebServiceStatus.Paused,
                WebServiceResponseConstants.Crashed => WebServiceStatus.Crashed,
                _ => throw new InvalidOperationException(
                    "Invalid web service status returned from server: " + status)
            };
        }

        public static string CreateGetWebMethodsEndpoint(string webServiceId)
        {
            return $"GetServiceRoutingTemplateInfo/11/{webServiceId}";
        }

        private async Task GetWebMethodsAsync()
        {
            string getWebMethodsEndpoint = $"LVWSSysAdmin/{CreateGetWebMethodsEndpoint(Id)}";

            XDocument xmlWebMethodsResponse = await GetXmlApplicationServerRequestAsync(getWebMethodsEndpoint);

            // The Value of the RoutingTemplateInfo terminal is itself XML text, so it is parsed a
            // second time below.
            var webMethodsData = xmlWebMethodsResponse.XPathSelectElement("/Response/Terminal[Name='RoutingTemplateInfo']/Value")!
                .Value;

            XDocument xDocument = XDocument.Parse(webMethodsData);
            // Clearing first makes each refresh replace the methods instead of adding to them;
            // every RoutingTemplate element at any depth becomes one WebMethod.
            _webMethods.Clear();
            IEnumerable<WebMethod> webMethods = xDocument
                .Descendants("RoutingTemplate")
                .Select(CreateWebMethodFromElement);
            _webMethods.AddRange(webMethods);
        }

        private HttpRequestMessage BuildApplicationServerRequest(string path)
        {
            return BuildApplicationServerRequest(path, HttpMethod.Get, content: null);
        }

        private HttpRequestMessage BuildApplicationServerRequest(string path, HttpMethod method, HttpContent? content)
        {
            // The authenticator host takes priority over the HttpClient base address. UriBuilder
            // keeps the scheme, host and port and replaces the path, adding a leading slash when
            // the path lacks one.
            Uri baseAddress = ApplicationServer.Authenticator?.Host ?? _httpClient.BaseAddress!;
            UriBuilder builder = new UriBuilder(baseAddress)
            {
                Path = path
            };

            var request = new HttpRequestMessage
            {
                RequestUri = builder.Uri,
                Method = method,
            };

            if (content != null)
            {
                request.Content = content;
            }

            // Signing is the last step, after the method, URI and content are set; with no API
            // key, the request is sent unsigned.
            ApplicationServer.WSAPIKey?.SignRequest(request);

            return request;
        }

        private static WebMethod CreateWebMethodFromElement(XElement methodRtXElement)
        {
            // HTTPMethod, TemplateString and Permissions must all be present, or a
            // NullReferenceException is thrown; an empty Permissions element gives an empty set.
            string httpMethod = methodRtXElement.Element("HTTPMethod")!.Value;
            string urlMapping = methodRtXElement.Element("TemplateString")!.Value;
            HashSet<string> permissions = methodRtXElement.Element("Permissions")!
                .Elements("Permission")
                .Select(x => x.Value)
                .ToHashSet();

            return new WebMethod(httpMethod, urlMapping, permissions);
        }

        public Task ChangeStatusAsync(StatusChangeAction action)
        {
            // An undefined action value throws ArgumentException before any request is sent.
            int commandNumber = action switch
            {
                StatusChangeAction.Pause => PauseCommandNumber,
                StatusChangeAction.Resume => ResumeCommandNumber,
                StatusChangeAction.Restart => RestartCommandNumber,
                _ => throw new ArgumentException("Invalid action")
            };
            return ChangeStatusActionRequestAsync(commandNumber);
        }
        
        public async Task UndeployAsync()
        {
            // The unregister form sends the PID terminal value as exeID and the service id as
            // wsName.
            string parentProcessId = await GetParentProcessIdAsync();
            var content = new Dictionary<string, string>
            {
                ["exeID"] = parentProcessId,
                ["wsName"] = Id
            };

            // Any non-success status code from the unregister post throws HttpRequestException.
            HttpRequestMessage request = BuildApplicationServerRequest("/LVWSDeploySvc/UnregisterWS", HttpMethod.Post,
                new FormUrlEncodedContent(content));

            using HttpResponseMessage response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
        }

        private async Task<string> GetParentProcessIdAsync()
        {
            string getProcessIdEndpoint = "LVWSSysAdmin/GetServicePID/14/" + Id;
            XDocument xmlProcessIdResponse = await GetXmlApplicationServerRequestAsync(getProcessIdEndpoint);
            return xmlProcessIdResponse
                .XPathSelectElement("/Response/Terminal[Name='PID']/Value")!.Value;
        }

        private Task<XDocument> GetXmlApplicationServerRequestAsync(string requestPath)
        {
            return GetXmlApplicationServerRequestAsync(requestPath, CancellationToken.None);
        }

        /// <summary>
        /// The whole body is buffered before the method returns; a non-success status throws before
        /// parsing, and malformed XML throws from Parse.
        /// </summary>
        private async Task<XDocument> GetXmlApplicationServerRequestAsync(string requestPath, CancellationToken cancellationToken)
        {
            HttpRequestMessage request = BuildApplicationServerRequest(requestPath);

            HttpResponseMessage response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
            response.EnsureSuccessStatusCode();

            string responseContent = await response.Content.ReadAsStringAsync();
            return XDocument.Parse(responseContent);
        }

        private async Task ChangeStatusActionRequestAsync(int commandNumber)
        {
            string endpoint = $"LVWSSysAdmin/SetServiceStatus/{commandNumber}/{Id}";
            XDocument document = await GetXmlApplicationServerRequestAsync(endpoint);

            // The result is parsed with invariant culture; any value other than zero throws
            // without rereading the status.
            int result = int.Parse(document.XPathSelectElement("/Response/Terminal[Name='Result']/Value")!.Value, System.Globalization.CultureInfo.InvariantCulture);
            if (result != 0)
            {
                throw new InvalidChangeStatusResponseException();
            }

            // The status reread after a successful command is cancelled after 10 seconds, and the
            // token source is disposed when the method returns.
            using var tokenSource = new CancellationTokenSource(_changeStatusTimeout);
            await UpdateWebServiceStatusAsync(tokenSource.Token);
        }
    }
}
