using System.Net.Http;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// NIAuthenticatorServiceClient. Wraps an NIAuthSvcClient to communicate with the Authenticator service using the IAuthenticatorServiceClient interface
    /// </summary>
    public class NIAuthenticatorServiceClient : IAuthenticatorServiceClient
    {
        /// <summary>
        /// Constructs an NIAuthenticatorServiceClient
        /// </summary>
        /// <param name="httpClient"></param>
        public NIAuthenticatorServiceClient(HttpClient httpClient)
        {
            HttpClient = httpClient;
            // The NIAuthenticator singleton must exist before NIAuthSvcClient is built, because
            // that client is bound to the instance captured here.
            if (NIAuthenticator.Instance == null)
            {
                NIAuthenticator.CreateInstance(httpClient.BaseAddress);
            }
            // If the singleton is replaced later, this client keeps using the old instance.
            ServiceClient = new NIAuthSvcClient(NIAuthenticator.Instance);
        }

        private HttpClient HttpClient { get; }
        private NIAuthSvcClient ServiceClient { get; }

        /// <summary>
        /// Returns the existing authenticator database
        /// </summary>
        /// <returns>The authenticator database</returns>
        public Task<AuthDB2> GetAuthenticatorDatabaseAsync()
        {
            return ServiceClient.GetAuthDB2Async(HttpClient);
        }

        /// <summary>
        /// Gets the specific user named
        /// </summary>
        /// <param name="username"></param>
        /// <returns>The user</returns>
        public Task<User3> GetUserAsync(string username)
        {
            return ServiceClient.GetUser3Async(HttpClient, username);
        }

        /// <summary>
        /// Sets a new authenticator database
        /// </summary>
        /// <param name="users">UserCollection3 to set</param>
        /// <param name="groups">GroupCollection3 to set</param>
        /// <param name="permissions">PermissionCollection2 to set</param>
        /// <returns>Task</returns>
        public Task SetAuthenticatorDatabaseAsync(UserCollection3 users, GroupCollection3 groups, PermissionCollection2 permissions)
        {
            // The three collections replace the whole database on the device, not just the entries
            // that changed.
            return ServiceClient.SetAuthDB2Async(HttpClient, users, groups, permissions);
        }

        /// <summary>
        /// Sets the user to the authenticator database
        /// </summary>
        /// <param name="user"></param>
        /// <returns>The change number</returns>
        public Task<string> SetUserAsync(User3 user)
        {
            // The returned string is the change number reported by the service.
            return ServiceClient.SetUser3Async(HttpClient, user);
        }
    }
}
