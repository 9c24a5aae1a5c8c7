// Stands in for SystemApiClient of the NI System API package (NationalInstruments.SystemApi): searches the
// system items of a device through its POST /nisysapi/search endpoint.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.SystemApi
{
    public class SystemApiClient
    {
        private readonly string _authority;

        /// <param name="authority">Scheme, host and port of the device, e.g. http://host:5080.</param>
        public SystemApiClient(string authority)
        {
            _authority = authority;
        }

        public Task<IReadOnlyList<PropertyBag>> SearchForItemsAndPropertiesAsync(string targetUri, HttpClient client)
        {
            return SearchAsync(client, new { targetUri });
        }

        public Task<IReadOnlyList<PropertyBag>> SearchForItemsAndPropertiesFilteredAsync(string targetUri, HttpClient client, FilterMode mode, PropertyBag filter)
        {
            return SearchAsync(client, new { targetUri, mode = mode.ToString(), filter = filter.ToJson() });
        }

        /// <summary>Posts the query; the answer is a JSON array with one object of tag names and values per item.</summary>
        private async Task<IReadOnlyList<PropertyBag>> SearchAsync(HttpClient client, object query)
        {
            try
            {
                using var response = await client.PostAsJsonAsync(_authority + "/nisysapi/search", query);
                if (!response.IsSuccessStatusCode)
                    throw new SysApiException($"The system API service answered {(int)response.StatusCode} {response.ReasonPhrase}.");

                var items = await response.Content.ReadFromJsonAsync<List<Dictionary<string, JsonElement>>>();
                return items.Select(PropertyBag.FromJson).ToList();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException)
            {
                throw new SysApiException("The system API service is not available.", e);
            }
        }
    }
}
