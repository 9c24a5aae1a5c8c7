/*
 * Acts as a client for a compile farm web service, sending form-encoded HTTP POSTs to named
 * endpoints under one service URL built from the HttpClient base address. InitializeAsync decides
 * whether the service is available and then opens a session. The session id it gets back is sent
 * with every later request and decides IsConnected. Nearly every request goes through
 * PostAndParseResponseAsync, which deserializes the XML reply, checks the farm result and decodes
 * Base64 descriptions. On failure it clears the session and records the exception. Login events
 * close or reopen the session, and refreshes replace the cached job, worker, user and session
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using NationalInstruments.WebConfiguration.Model.Core;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>Represents an object that connects compile workers to the client.</summary>
    internal sealed class CompileFarmClientService : Disposable, ICompileFarmClientService
    {
        /// <summary>
        /// Each endpoint name is resolved against _webServiceUrl with new Uri(base, name), so it
        /// becomes the last path segment under the service name.
        /// </summary>
        public const string WebServiceName = "NIFarmWebService";
        public const string OpenSessionEndpoint = "OpenSession";
        public const string CloseSessionEndpoint = "CloseSession";
        public const string DeleteJobEndPoint = "DeleteJob";
        public const string CancelJobEndpoint = "CancelJob";
        public const string ListJobsEndpoint = "ListJobs";
        public const string ListWorkersEndpoint = "ListWorkers";
        public const string ListUsersEndPoint = "ListUsers";
        public const string ListSessionsEndPoint = "ListSessions";
        public const string MoveJobToFrontEndpoint = "MoveJobToFrontOfQueue";
        public const string MoveJobToBackEndpoint = "MoveJobToBackOfQueue";
        public const string MoveJobUpEndpoint = "MoveJobUpQueue";
        public const string MoveJobDownEndpoint = "MoveJobDownQueue";
        public const string ListCapabilities = "ListCapabilities";
        public const string ReadPropertyEndpoint = "ReadProperty";
        public const string ReSubmitJobEndpoint = "ReSubmitJob";
        public const string WritePropertyEndpoint = "WriteProperty";
        /// <summary>
        /// Property names used with the ReadProperty and WriteProperty endpoints. VendorParameter
        /// is passed as PropertyParams only when reading the maximum running jobs property.
        /// </summary>
        public const string ExternalConnectionsEnabledProperty = "NIFarm.ExternalConnections.Enabled";
        public const string MaximumSimultaneousCompilesProperty = "Vendor.Jobs.MaxRunning";
        public const string VendorParameter = "Vendor=ni.fpga;";

        private const string NIFarmVersionString = "1.0.0d0";

        private readonly HttpClient _httpClient;
        private readonly ILoginService _loginService;
        private readonly IDeviceInformationService _deviceInformationService;
        private readonly Uri _webServiceUrl;

        /// <summary>
        /// A null or empty value means no session is open, and IsConnected reads this field through
        /// SessionId.
        /// </summary>
        private string _sessionId;
        /// <summary>
        /// Starts out completed so that the first BeginRefresh call starts a refresh.
        /// </summary>
        private Task _refreshTask = Task.CompletedTask;

        /// <summary>Initializes a new instance of the <see cref="CompileFarmClientService" /> class.</summary>
        public CompileFarmClientService(HttpClient httpClient, ILoginService loginService, IDeviceInformationService deviceInformationService)
        {
            _httpClient = httpClient;
            _loginService = loginService;
            _deviceInformationService = deviceInformationService;

            // These handlers are removed again in DisposeManagedResources, so the login service
            // does not keep this instance alive through its events.
            _loginService.SessionStateChanging += LoginService_SessionStateChanging;
            _loginService.SessionStateChanged += LoginService_SessionStateChanged;

            var baseUri = _httpClient.BaseAddress.GetLeftPart(UriPartial.Authority);
            _webServiceUrl = new Uri($"{baseUri}/{WebServiceName}/ ");
        }

        /// <summary>
        /// Manually dispose managed resources to guarantee they're disposed even if this class
        /// isn't properly disposed (e.g. we don't uninitialized it when the component is torn down).
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _loginService.SessionStateChanging -= LoginService_SessionStateChanging;
            _loginService.SessionStateChanged -= LoginService_SessionStateChanged;
            base.DisposeManagedResources();
        }

        /// <inheritdoc />
        public bool IsServiceAvailable { get; private set; }

        /// <summary>
        /// ConnectionStatusChanged is raised only when the string actually changes. Clearing an
        /// already empty id raises nothing, but going from null to empty still raises once even
        /// though IsConnected stays false.
        /// </summary>
        private string SessionId
        {
            get => _sessionId;
            set
            {
                if (_sessionId != value)
                {
                    _sessionId = value;
                    ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <inheritdoc />
        public bool IsConnected => !string.IsNullOrEmpty(SessionId);

        /// <inheritdoc />
        public IReadOnlyList<Job> Jobs { get; private set; } = Array.Empty<Job>();

        /// <inheritdoc />
        public IReadOnlyList<Worker> Workers { get; private set; } = Array.Empty<Worker>();

        /// <inheritdoc />
        public IReadOnlyList<User> Users { get; private set; } = Array.Empty<User>();

        /// <inheritdoc />
        public IReadOnlyList<Session> Sessions { get; private set; } = Array.Empty<Session>();

        /// <inheritdoc />
        public Exception ResponseException { get; private set; }

        /// <inheritdoc />
        public bool AllowExternalConnections { get; private set; }

        /// <inheritdoc />
        public int MaximumSimultaneousCompiles { get; private set; }

        /// <inheritdoc />
        public event EventHandler RefreshCompleted;

        /// <inheritdoc />
        public event EventHandler ConnectionStatusChanged;

        /// <inheritdoc />
        public event EventHandler FarmErrorOccurred;

        /// <inheritdoc />
        public bool IsLocalHost => _httpClient.BaseAddress.IsLoopback;

        /// <inheritdoc />
        public async Task InitializeAsync()
        {
            // The availability check has to come first because OpenSessionAsync returns early
            // while IsServiceAvailable is false. A loopback address opens a session even when
            // nobody is logged in.
            IsServiceAvailable = await CheckForFarmServiceAsync();
            if (IsLocalHost || _loginService.LoggedIn)
            {
                await OpenSessionAsync();
            }
        }

        internal async Task OpenSessionAsync()
        {
            // Once any request has failed, ResponseException stays set and no later call here
            // opens a session until the next login clears it.
            if (IsConnected || !IsServiceAvailable || ResponseException != null)
            {
                return;
            }

            // FarmProtocol is sent as the enum's integer text. ProtocolNotSet is 0 and the later
            // members count up from it, so HttpWithNiAuthentication is sent as "4".
            var url = new Uri(_webServiceUrl, OpenSessionEndpoint);
            var parameters = new Dictionary<string, string>
            {
                { "UserName", _loginService.UserName },
                { "Password", string.Empty },
                { "Version", NIFarmVersionString },
                { "FarmProtocol", ((int) ClientProtocol.HttpWithNiAuthentication).ToString(CultureInfo.InvariantCulture) },
            };

            var response = await PostAndParseResponseAsync(url, parameters);
            // The response is null when the request failed. The Result check is still needed
            // because VerifyFarmResult lets Success, InvalidJobId and, while disconnected,
            // InvalidSessionId pass.
            if (!string.IsNullOrEmpty(response?.SessionId) && response.Result == FarmResult.Success)
            {
                SessionId = response.SessionId;
            }

            // Runs even when no session was stored, in which case RefreshAsync returns at once
            // without raising RefreshCompleted.
            BeginRefresh();
        }

        private async Task CloseSessionAsync()
        {
            if (!IsConnected)
            {
                return;
            }

            var url = new Uri(_webServiceUrl, CloseSessionEndpoint);
            var parameters = CreateSessionParameters();

            // The parameters already hold the old id, so the close request still names the
            // session. Clearing the id first makes IsConnected false at once, so other calls stop
            // sending requests while the close is in flight.
            SessionId = string.Empty;
            await PostAndParseResponseAsync(url, parameters);
        }

        /// <inheritdoc />
        public void BeginRefresh()
        {
            // Allows at most one refresh through this path. A call made while a refresh is running
            // is dropped, not queued.
            if (_refreshTask.IsCompleted)
            {
                _refreshTask = RefreshAsync();
            }
        }

        /// <inheritdoc />
        public async Task SetAllowExternalConnectionsAsync(bool allowExternalConnection)
        {
            // Converts to "True" or "False". The cached value changes before the request, and it
            // changes even when SetPropertyValueAsync sends nothing because there is no session.
            var allowExternalConnectionString = Convert.ToString(allowExternalConnection, CultureInfo.InvariantCulture);
            AllowExternalConnections = allowExternalConnection;
            var inputParameters = string.Empty;
            await SetPropertyValueAsync(ExternalConnectionsEnabledProperty, inputParameters, allowExternalConnectionString);
        }

        private async Task<bool> GetAllowExternalConnectionsAsync()
        {
            var inputParameters = string.Empty;
            var propertyValueString = await GetPropertyValueAsync(ExternalConnectionsEnabledProperty, inputParameters);
            // A null or empty value, which comes back when disconnected or when the request
            // failed, reads as false.
            return !string.IsNullOrEmpty(propertyValueString) && Convert.ToBoolean(propertyValueString, CultureInfo.InvariantCulture);
        }

        private async Task<int> GetMaximumSimultaneousCompilesAsync()
        {
            var maximumSimultaneousCompilesString = await GetPropertyValueAsync(MaximumSimultaneousCompilesProperty, VendorParameter);
            // A null or empty value reads as 0, and text such as "4" becomes 4.
            return string.IsNullOrEmpty(maximumSimultaneousCompilesString)
                ? 0
                : Convert.ToInt32(maximumSimultaneousCompilesString, CultureInfo.InvariantCulture);
        }

        private Task SetPropertyValueAsync(string propertyName, string inputParameters, string propertyValue)
        {
            if (!IsConnected)
            {
                return Task.CompletedTask;
            }

            var parameters = CreateSessionParameters();
            parameters.Add("PropertyName", propertyName);
            parameters.Add("PropertyParams", inputParameters);
            parameters.Add("PropertyValue", propertyValue);

            var url = new Uri(_webServiceUrl, WritePropertyEndpoint);

            return PostAndParseResponseAsync(url, parameters);
        }

        private async Task<string> GetPropertyValueAsync(string propertyName, string inputParameters)
        {
            if (!IsConnected)
            {
                return string.Empty;
            }

            var parameters = CreateSessionParameters();
            parameters.Add("PropertyName", propertyName);
            parameters.Add("PropertyParams", inputParameters);

            var url = new Uri(_webServiceUrl, ReadPropertyEndpoint);

            var response = await PostAndParseResponseAsync(url, parameters);
            // Null when the request failed and PostAndParseResponseAsync swallowed the error.
            return response?.PropertyValue;
        }

        /// <inheritdoc />
        public async Task CancelJobsAsync(IEnumerable<string> jobIds)
        {
            // All cancel requests run at the same time. The refresh is awaited directly instead of
            // through BeginRefresh, so it can run alongside a refresh that is already in progress.
            await Task.WhenAll(jobIds.Select(CancelJobAsync));
            await RefreshAsync();
        }

        /// <inheritdoc />
        public async Task DeleteJobsAsync(IEnumerable<string> jobIds)
        {
            await Task.WhenAll(jobIds.Select(DeleteJobAsync));
            await RefreshAsync();
        }

        /// <inheritdoc />
        public Task MoveJobDownQueueAsync(string jobId) => CallEndpointForJobAsync(MoveJobDownEndpoint, jobId);

        /// <inheritdoc />
        public Task MoveJobToBackOfQueueAsync(string jobId) => CallEndpointForJobAsync(MoveJobToBackEndpoint, jobId);

        /// <inheritdoc />
        public Task MoveJobUpQueueAsync(string jobId) => CallEndpointForJobAsync(MoveJobUpEndpoint, jobId);

        /// <inheritdoc />
        public Task MoveJobToFrontOfQueueAsync(string jobId) => CallEndpointForJobAsync(MoveJobToFrontEndpoint, jobId);

        /// <inheritdoc />
        public async Task RevertRunningJobsAsync(IEnumerable<string> jobIds)
        {
            await Task.WhenAll(jobIds.Select(ResubmitJobAsync));
            await RefreshAsync();
        }

        /// <summary>
        /// Shared by every per-job action: it sends the session id plus JobId and sends nothing
        /// when there is no session.
        /// </summary>
        private Task CallEndpointForJobAsync(string actionName, string jobId)
        {
            if (!IsConnected)
            {
                return Task.CompletedTask;
            }

            var url = new Uri(_webServiceUrl, actionName);
            var parameters = CreateSessionParameters();
            parameters.Add("JobId", jobId);

            return PostAndParseResponseAsync(url, parameters);
        }

        /// <summary>
        /// The lists are fetched one after another, and each one is replaced as soon as its reply
        /// arrives. A failed request leaves an empty list and clears the session, but the remaining
        /// steps still run and RefreshCompleted is still raised unless an unexpected exception is
        /// rethrown.
        /// </summary>
        private async Task RefreshAsync()
        {
            if (!IsConnected)
            {
                return;
            }

            Jobs = await GetLatestModelsAsync(ListJobsEndpoint, r => r.Jobs);

            Workers = await GetLatestModelsAsync(ListWorkersEndpoint, r => r.Workers);

            Users = await GetLatestModelsAsync(ListUsersEndPoint, r => r.Users);

            Sessions = await GetLatestModelsAsync(ListSessionsEndPoint, r => r.Sessions);

            // The external connections property is read from the service only on a loopback
            // address. Any other address reports true without sending a request.
            AllowExternalConnections = IsLocalHost ? await GetAllowExternalConnectionsAsync() : true;

            MaximumSimultaneousCompiles = await GetMaximumSimultaneousCompilesAsync();

            RefreshCompleted?.Invoke(this, EventArgs.Empty);
        }

        private async Task<IReadOnlyList<TModel>> GetLatestModelsAsync<TModel>(
            string endPoint,
            Func<ResponseArgs, IReadOnlyList<TModel>> modelSelector)
        {
            var parameters = CreateSessionParameters();
            var url = new Uri(_webServiceUrl, endPoint);
            var response = await PostAndParseResponseAsync(url, parameters);
            // A failed request (null response) and a reply without that list both give an empty
            // array, so callers never see null.
            return response != null ? modelSelector(response) ?? Array.Empty<TModel>() : Array.Empty<TModel>();
        }


        /// <summary>
        /// This path posts directly instead of through PostAndParseResponseAsync, so a failure here
        /// neither sets ResponseException nor raises FarmErrorOccurred.
        /// </summary>
        private async Task<bool> CheckForFarmServiceAsync()
        {
            // Check our device information service first to see if it has a cached installation status available.
            // If it does, we can save a pingback to the device to check it as well.
            if (_deviceInformationService.CompileFarmInstallationStatus != null)
            {
                return _deviceInformationService.CompileFarmInstallationStatus.IsInstalled;
            }
            else
            {
                var parameters = CreateSessionParameters();
                var url = new Uri(_webServiceUrl, ListCapabilities);
                var httpResponse = await TryPostHttpRequestAsync(url, parameters);
                // Any HTTP reply other than 404, error statuses included, counts as available. A
                // connection failure yields null and so false.
                return httpResponse != null && httpResponse.StatusCode != HttpStatusCode.NotFound;
            }
        }

        private Task CancelJobAsync(string jobId) => CallEndpointForJobAsync(CancelJobEndpoint, jobId);

        private Task DeleteJobAsync(string jobId) => CallEndpointForJobAsync(DeleteJobEndPoint, jobId);

        private Task ResubmitJobAsync(string jobId) => CallEndpointForJobAsync(ReSubmitJobEndpoint, jobId);

        /// <summary>
        /// Closes a remote session before the login state changes, without awaiting. A loopback
        /// session is left open across login changes.
        /// </summary>
        private void LoginService_SessionStateChanging(object sender, EventArgs e)
        {
            if (_loginService.LoggedIn && !IsLocalHost)
            {
                _ = CloseSessionAsync();
            }
        }

        private void LoginService_SessionStateChanged(object sender, EventArgs e)
        {
            if (_loginService.LoggedIn)
            {
                // Clearing the recorded exception before opening lets OpenSessionAsync get past
                // its early return after an earlier failure.
                ResponseException = null;
                _ = OpenSessionAsync();
            }
        }

        /// <summary>
        /// Only HttpRequestException is turned into null. Any other exception propagates to the
        /// caller.
        /// </summary>
        private async Task<HttpResponseMessage> TryPostHttpRequestAsync(Uri url, IReadOnlyDictionary<string, string> parameters)
        {
            try
            {
                return await PostHttpRequestAsync(url, parameters);
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        private Task<HttpResponseMessage> PostHttpRequestAsync(Uri url, IReadOnlyDictionary<string, string> parameters)
        {
            var encodedParameters = new FormUrlEncodedContent(parameters);
            return _httpClient.PostAsync(url, encodedParameters);
        }

        private async Task<ResponseArgs> ParseHttpResponseAsync(HttpResponseMessage responseMessage)
        {
            // A non-success status throws HttpRequestException, which PostAndParseResponseAsync
            // treats as an expected failure.
            responseMessage.EnsureSuccessStatusCode();

            using (var responseStream = await responseMessage.Content.ReadAsStreamAsync())
            {
                using var reader = XmlReader.Create(responseStream);
                var serializer = new XmlSerializer(typeof(ResponseArgs));
                // VerifyFarmResult, called next, throws CompileFarmException for any result it
                // does not accept, and that also ends up in the caller's catch.
                var responseArgs = (ResponseArgs)serializer.Deserialize(reader);

                // Evaluate the FarmResult to not break for invalid JobId, invalid UserId, and invalid WorkerId since some
                // of the responses can include one, not all, of them.
                responseArgs.VerifyFarmResult(IsConnected);
                // Descriptions arrive as Base64 of UTF-8 text and are decoded in place, and a null
                // list is skipped. For example, "SGk=" becomes "Hi".
                foreach (var worker in responseArgs.Workers ?? Enumerable.Empty<Worker>())
                {
                    worker.Description = DecodeBase64String(worker.Description);
                }

                foreach (var job in responseArgs.Jobs ?? Enumerable.Empty<Job>())
                {
                    job.Description = DecodeBase64String(job.Description);
                }

                return responseArgs;
            }
        }

        /// <summary>
        /// The session is cleared and the exception recorded before rethrowing, so even an
        /// unexpected error leaves the client disconnected and blocks OpenSessionAsync until the
        /// next login.
        /// </summary>
        private async Task<ResponseArgs> PostAndParseResponseAsync(Uri url, IReadOnlyDictionary<string, string> parameters)
        {
            try
            {
                var responseMessage = await PostHttpRequestAsync(url, parameters);
                return await ParseHttpResponseAsync(responseMessage);
            }
            catch (Exception e)
            {
                // Something went wrong both CompileFarmException and HttpRequestException are expected since we know there's
                // no client connection running so by resetting the session, we can get back the available and disconnected
                // state.  All other exceptions should be thrown.
                SessionId = string.Empty;
                ResponseException = e;
                FarmErrorOccurred?.Invoke(this, EventArgs.Empty);

                if (e is HttpRequestException || e is CompileFarmException)
                {
                    return null;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Null or empty input becomes an empty string. Text that is not valid Base64 makes
        /// Convert.FromBase64String throw FormatException, which PostAndParseResponseAsync
        /// rethrows.
        /// </summary>
        private string DecodeBase64String(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }

            var byteArray = Convert.FromBase64String(inputString);
            return Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
        }

        /// <summary>
        /// Each call builds a new dictionary, so callers can add their own keys without affecting
        /// other requests. The id may be empty when no session is open.
        /// </summary>
        private Dictionary<string, string> CreateSessionParameters() => new Dictionary<string, string>
        {
            { "SessionId", SessionId },
        };
    }
}
