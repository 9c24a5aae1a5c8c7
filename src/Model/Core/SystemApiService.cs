using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.SystemApi;
using NationalInstruments.Internal.SystemApi;
using System.Net.Http;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Implementation of the ISystemApiService that uses the SystemApiClient to communicate with the SystemApi
    /// </summary>
    public class SystemApiService : ISystemApiService
    {
        public SystemApiService(HttpClient client)
        {
            _client = client;
            // Only the scheme, host and port of the base address are passed on, so any path on the
            // HttpClient's base address is ignored by SystemApiClient.
            _systemApiClient = new SystemApiClient(_client.BaseAddress.GetLeftPart(UriPartial.Authority));
        }

        /// <summary>
        /// Gets the target address that this client is communicating with
        /// </summary>
        public string TargetAddress =>  _client.BaseAddress.Host;

        /// <summary>
        /// Searches the target that the SystemApiClient is communicating with for items and their properties
        /// </summary>
        /// <returns>Task containing a list of property bags, one per item found</returns>
        public Task<IReadOnlyList<PropertyBag>> SearchForItemsAndPropertiesAsync(string targetUri)
        {
            // The same HttpClient is passed on each request, so its headers and any cookies apply
            // to System API calls.
            return _systemApiClient.SearchForItemsAndPropertiesAsync(targetUri, _client);
        }

        public Task<IReadOnlyList<PropertyBag>> SearchForItemsAndPropertiesFilteredAsync(string targetUri, FilterMode mode, PropertyBag filter)
        {
            return _systemApiClient.SearchForItemsAndPropertiesFilteredAsync(targetUri, _client, mode, filter);
        }

        private readonly HttpClient _client;
        private readonly SystemApiClient _systemApiClient;
    }
}
