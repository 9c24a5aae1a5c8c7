/*
 * Gathers a device's identity, operating system and web-server display flags from two sources: a
 * System API search for the target address and a "/nisysdetails/system" JSON document fetched over
 * HTTP. InitializeAsync starts both requests, waits for both, and then fills properties from the
 * property bag first. The JSON's system fields are used only when the bag was not obtained, while
 * its webServerConfiguration flags are read whenever the document exists. Either source may fail.
 * ServiceState ends as Initialized if at least one source succeeded and as InitializationFailed
 * otherwise.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.WebConfiguration.Model.CompileFarm;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    public class DeviceInformationService : IDeviceInformationService
    {
        /// <summary>
        /// Substring searched for, case-sensitively, in OperatingSystemArchitecture to set
        /// IsOperatingSystemWindows.
        /// </summary>
        private static readonly string _windowsOSName = "Windows";

        private readonly ISystemApiService _systemApiService;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Backing field, so that the ServiceState setter can raise ServiceStateChanged on every
        /// assignment.
        /// </summary>
        private InitializationStatus _serviceState;

        public DeviceInformationService(ISystemApiService systemApiService, HttpClient httpClient)
        {
            _systemApiService = systemApiService;
            _httpClient = httpClient;

            // The address is read once here; the later System API search uses this copy.
            TargetAddress = systemApiService.TargetAddress;
            Hostname = string.Empty;
            ServiceState = InitializationStatus.NotInitialized;
        }

        public string TargetAddress { get; private set; }

        public string Hostname { get; private set; }

        public string Comment { get; private set; }

        public string Model { get; private set; }

        public string DeviceClass { get; private set; }

        public string SerialNumber { get; private set; }

        public uint ModelNumber { get; private set; }

        public string SystemState { get; private set; }

        public string IPAddress { get; private set; }

        public InitializationStatus ServiceState
        {
            get => _serviceState; private set
            {
                // The event fires even when the new value equals the old one, including the
                // assignment in the constructor.
                _serviceState = value;
                NotifyServiceStateChanged();
            }
        }

        public string OperatingSystemArchitecture { get; private set; }

        public string OperatingSystemDescription { get; private set; }

        public bool IsOperatingSystemWindows { get; private set; }

        public bool ShowIncompleteFeatures { get; private set; }

        public bool HideWebServicesPages { get; private set; }

        public bool HideWebServerPages { get; private set; }

        public CompileFarmInstallationStatus CompileFarmInstallationStatus { get; private set; }

        public event EventHandler ServiceStateChanged;

        public async Task InitializeAsync()
        {
            // Both requests are started before either is awaited, so they run concurrently.
            var propertyBagTask = GetSystemPropertyBagAsync();
            var detailsTask = GetSystemDetailsJsonAsync();

            // Both helpers turn their expected failures into null results, so WhenAll only throws
            // for other exceptions.
            await Task.WhenAll(propertyBagTask, detailsTask);

            var status = InitializationStatus.InitializationFailed;

            var propertyBag = await propertyBagTask;
            if (propertyBag != null)
            {
                PopulateDeviceInfoFromPropertyBag(propertyBag);
                status = InitializationStatus.Initialized;
            }

            // Disposing the document is safe here because every value taken from it is converted
            // to a string or bool first.
            using (var jsonDocument = await detailsTask)
            {
                if (jsonDocument != null)
                {
                    // If the bag succeeded, overwrite is false and only the web-server flags come
                    // from JSON. If the bag failed and the JSON succeeded, the JSON's system
                    // fields fill identity and OS too.
                    PopulateDeviceInfoFromJson(jsonDocument, overwrite: status == InitializationStatus.InitializationFailed);
                    status = InitializationStatus.Initialized;
                }

                // This runs after both sources, since either may have set the architecture. It
                // stays false when neither did.
                IsOperatingSystemWindows = OperatingSystemArchitecture != null
                    && OperatingSystemArchitecture.Contains(_windowsOSName);

                ServiceState = status;
            }
        }

        private async Task<PropertyBag> GetSystemPropertyBagAsync()
        {
            var searchFilter = new PropertyBag();
            // The filter keeps only items that carry a service whose type attribute equals the
            // value set on the next line.
            searchFilter.SetProperty(AttributeTag.ItemHasService, true, sticky: true);
            searchFilter.SetProperty(AttributeTag.ServiceType0, 4u, sticky: true);

            try
            {
                // The system API service performs case sensitive search with **exact** match for names.
                string exactTargetAddress = "//" + TargetAddress;
                var results = await _systemApiService.SearchForItemsAndPropertiesFilteredAsync(
                    exactTargetAddress,
                    FilterMode.MatchAttributes,
                    searchFilter);

                // Zero or several matches give null, which is treated the same as a failed lookup.
                if (results.Count == 1)
                {
                    return results[0];
                }
            }
            catch (SysApiException)
            {
                // System API Discovery Service is not available / Service GET request timed out
                // Continue on, use nisysdetails json information, if available.
            }

            return null;
        }

        private void PopulateDeviceInfoFromPropertyBag(PropertyBag propertyBag)
        {
            // Hostname falls back to the target address when no alias is stored. The other strings
            // fall back to empty and ModelNumber to 0. Each cast assumes the attribute holds that
            // type.
            Hostname = (string)propertyBag.GetPropertyOrDefault(AttributeTag.DriverUserAlias0, TargetAddress);
            Comment = (string)propertyBag.GetPropertyOrDefault(AttributeTag.SystemUserComment, string.Empty);
            Model = (string)propertyBag.GetPropertyOrDefault(AttributeTag.ModelName, string.Empty);
            DeviceClass = (string)propertyBag.GetPropertyOrDefault(AttributeTag.SystemDeviceClass, string.Empty);
            SerialNumber = (string)propertyBag.GetPropertyOrDefault(AttributeTag.SerialNumber, string.Empty);
            ModelNumber = (uint)propertyBag.GetPropertyOrDefault(AttributeTag.ModelNumber, 0U);
            SystemState = (string)propertyBag.GetPropertyOrDefault(AttributeTag.SystemBootDetails, string.Empty);
            IPAddress = (string)propertyBag.GetPropertyOrDefault(AttributeTag.TcpAddrIP0, string.Empty);
            OperatingSystemArchitecture = (string)propertyBag.GetPropertyOrDefault(AttributeTag.OperatingSystemArch, string.Empty);
            OperatingSystemDescription = (string)propertyBag.GetPropertyOrDefault(AttributeTag.OperatingSystemDesc, string.Empty);
        }

        private async Task<JsonDocument> GetSystemDetailsJsonAsync()
        {
            string url = _httpClient.BaseAddress.GetLeftPart(UriPartial.Authority) + "/nisysdetails/system";
            try
            {
                using (var response = await _httpClient.GetAsync(url))
                {
                    // Missing content or any status other than 200 gives null, like an unreachable
                    // endpoint.
                    if (response?.Content == null || response.StatusCode != HttpStatusCode.OK)
                        return null;

                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        try
                        {
                            // Malformed JSON yields null. The caller owns and disposes a document
                            // that parses.
                            return await JsonDocument.ParseAsync(stream);
                        }
                        catch (JsonException)
                        {
                            return null;
                        }
                    }
                }
            }
            catch (HttpRequestException)
            {
                // The nisysdetails endpoint is not reachable / the browser blocked the request.
                // Continue on, use System API information, if available.
                return null;
            }
        }

        private void PopulateDeviceInfoFromJson(JsonDocument document, bool overwrite)
        {
            if (overwrite)
            {
                // GetProperty throws when a key is absent, unlike the TryGetProperty reads of the
                // web-server flags below.
                JsonElement systemProperties = document.RootElement.GetProperty("system");
                Hostname = systemProperties.GetProperty("hostName").ToString();
                Comment = systemProperties.GetProperty("comment").ToString();
                Model = systemProperties.GetProperty("model").ToString();
                SerialNumber = systemProperties.GetProperty("serialNumber").ToString();
                OperatingSystemArchitecture = systemProperties.GetProperty("operatingSystem").ToString();
            }

            // A fresh status object is created on each call; its values stay at their defaults
            // unless "farmAvailable" is present.
            CompileFarmInstallationStatus = new CompileFarmInstallationStatus();

            // Gather web server configuration properties from the `nisysdetails` document
            var webServerProperties = document.RootElement.GetProperty("webServerConfiguration");

            // Check if compile farm is available
            if (webServerProperties.TryGetProperty("farmAvailable", out JsonElement farmAvailableValue))
            {
                // The presence of the key alone marks installation as supported, and its boolean
                // value gives the installed state.
                CompileFarmInstallationStatus.SupportsInstallation = true;
                CompileFarmInstallationStatus.IsInstalled = farmAvailableValue.GetBoolean();
            }

            // Show incomplete features
            ShowIncompleteFeatures = webServerProperties.TryGetProperty("showIncompleteFeatures",
                out JsonElement showFeaturesValue) && showFeaturesValue.GetBoolean();

            // Hide web services configuration pages
            HideWebServicesPages = webServerProperties.TryGetProperty("hideWebServicesPages",
                out JsonElement hideWebServicesValue) && hideWebServicesValue.GetBoolean();

            // Hide web server configuration pages
            HideWebServerPages = webServerProperties.TryGetProperty("hideWebServerPages",
                out JsonElement hideWebServerValue) && hideWebServerValue.GetBoolean();
        }

        private void NotifyServiceStateChanged() => ServiceStateChanged?.Invoke(this, EventArgs.Empty);
    }
}
