using NationalInstruments.Security.Authentication.Client;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Provides methods to interact with the authentication service API.
    /// </summary>
    public interface IAuthenticatorWrapper
    {
        /// <summary>
        /// Initializes this instance (check security policy, gets a logged in <see cref="ClientConnection"/>, get current authentication permissions for specified <see cref="ClientConnection"/>).
        /// </summary>
        ValueTask InitializeAsync();

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Gets a value indicating whether the username and password are valid.
        /// </summary>
        bool LoggedIn { get; }

        /// <summary>
        /// Logs in to the authentication service using the specified username and password.
        /// </summary>
        /// <returns>The log in successful flag.</returns>
        Task<bool> LogInAsync();

        /// <summary>
        /// Logs out to the authentication service.
        /// </summary>
        /// <returns>A task that represents the asynchronous log out operation.</returns>
        Task LogOutAsync();

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        IEnumerable<Permission> Permissions { get; }

        /// <summary>
        /// Fetches the authentication permissions from the underlying logged in <see cref="ClientConnection"/>.
        /// </summary>
        Task UpdatePermissionsAsync();
    }
}
