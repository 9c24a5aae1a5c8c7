// Stands in for NIAuthSvcClient of the NI authentication client package: reads and writes the device's
// auth database (JSON under /NIAuth/) within the session of an NIAuthenticator.
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>Client of the auth-database service on the authenticator's server.</summary>
    public class NIAuthSvcClient
    {
        private readonly NIAuthenticator _authenticator;

        public NIAuthSvcClient(NIAuthenticator authenticator)
        {
            _authenticator = authenticator;
        }

        public async Task<AuthDB2> GetAuthDB2Async(HttpClient client)
        {
            using var response = await client.GetAsync(_authenticator.Url("NIAuth/db"));
            Check(response, NIAuthOperation.Download);
            return await response.Content.ReadFromJsonAsync<AuthDB2>();
        }

        /// <summary>Replaces the whole database.</summary>
        public async Task SetAuthDB2Async(HttpClient client, UserCollection3 users, GroupCollection3 groups, PermissionCollection2 permissions)
        {
            var database = new AuthDB2 { Users3 = users, Groups3 = groups, Permissions2 = permissions };
            using var response = await client.PostAsJsonAsync(_authenticator.Url("NIAuth/db"), database);
            Check(response, NIAuthOperation.Upload);
        }

        public async Task<User3> GetUser3Async(HttpClient client, string username)
        {
            using var response = await client.GetAsync(_authenticator.Url("NIAuth/users/" + System.Uri.EscapeDataString(username)));
            Check(response, NIAuthOperation.Download);
            return await response.Content.ReadFromJsonAsync<User3>();
        }

        /// <summary>Saves the user's password and comments; returns the database's change number.</summary>
        public async Task<string> SetUser3Async(HttpClient client, User3 user)
        {
            using var response = await client.PostAsJsonAsync(_authenticator.Url("NIAuth/users"), user);
            Check(response, NIAuthOperation.SetUserPassword);
            return await response.Content.ReadAsStringAsync();
        }

        private static void Check(HttpResponseMessage response, NIAuthOperation operation)
        {
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new NIAuthAccessForbiddenException(operation);
            }
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new NIAuthNotFoundException($"{operation}: {response.RequestMessage?.RequestUri} was not found.");
            }
            if (!response.IsSuccessStatusCode)
            {
                throw new NIAuthHttpRequestException($"{operation} failed: {(int)response.StatusCode} {response.ReasonPhrase}", response.ReasonPhrase);
            }
        }
    }
}
