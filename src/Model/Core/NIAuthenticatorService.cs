using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Provides a wrapper class for NIAuthenticator, which is the class used to communicate with the Authenticator Service
    /// </summary>
    public class NIAuthenticatorService : IAuthenticatorWrapper
    {
        /// <summary>
        /// Constructor for the wrapper object
        /// </summary>
        /// <param name="httpClient">The HttpClient</param>
        /// <param name="cookieAccess">CookieAccess object</param>
        public NIAuthenticatorService(System.Net.Http.HttpClient httpClient, Security.Authentication.Client.CookieAccess cookieAccess)
        {
            _client = httpClient;
            _cookieAccess = cookieAccess;
            // The authenticator is a process-wide singleton. It is created only if no other
            // service has created it already, and it uses this client's base address.
            if (NIAuthenticator.Instance == null)
            {
                NIAuthenticator.CreateInstance(httpClient.BaseAddress);
            }
        }

        /// <summary>
        /// Initializes the authenticator object
        /// </summary>
        /// <returns>Task</returns>
        public ValueTask InitializeAsync()
        {
            // InitializeAsync must run before the other members are used. It uses the cookie
            // access supplied at construction.
            return NIAuthenticator.Instance.InitializeAsync(_cookieAccess);
        }

        /// <summary>
        /// Whether or not a user has logged in at least once using this NIAuthenticator instance
        /// </summary>
        public bool LoggedIn => NIAuthenticator.Instance.LoggedIn;

        /// <summary>
        /// The username
        /// </summary>
        public string Username
        {
            get => NIAuthenticator.Instance.Username;
            // Username and Password write straight into the shared singleton, so setting them here
            // affects every service that uses it.
            set => NIAuthenticator.Instance.Username = value;
        }

        /// <summary>
        /// The users password
        /// </summary>
        public string Password
        {
            get => NIAuthenticator.Instance.Password;
            set => NIAuthenticator.Instance.Password = value;
        }

        /// <summary>
        /// Logs in using the given username and password
        /// </summary>
        /// <returns>A task containing whether login was successful</returns>
        public Task<bool> LogInAsync()
        {
            // Login uses the credentials last set through Username and Password.
            return NIAuthenticator.Instance.LoginAsync(_client);
        }

        /// <summary>
        /// Logs out
        /// </summary>
        /// <returns>The logout task</returns>
        public Task LogOutAsync()
        {
            return NIAuthenticator.Instance.LogoutAsync(_client);
        }

        /// <summary>
        /// The list of permissions for the current user
        /// </summary>
        public IEnumerable<Permission> Permissions => NIAuthenticator.Instance.Permissions;

        /// <summary>
        /// Updates the NIAuthenticators Permissions object
        /// </summary>
        /// <returns>A task</returns>
        public Task UpdatePermissionsAsync()
        {
            return NIAuthenticator.Instance.UpdatePermissionsAsync(_client);
        }

        private readonly System.Net.Http.HttpClient _client;
        private readonly CookieAccess _cookieAccess;
    }
}
