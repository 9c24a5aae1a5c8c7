using NationalInstruments.Security.Authentication.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Provides all session login functionality.
    /// </summary>
    public interface ILoginService
    {
        /// <summary>
        /// Gets whether is logged in or not.
        /// </summary>
        bool LoggedIn { get; }

        /// <summary>
        /// Gets the logged in username if logged in.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// Logs in to the specified service using the specified username and password.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <param name="password">The password of the user.</param>
        /// <returns>Whether the login totally succeeded.</returns>
        Task<bool> LogInAsync(string userName, string password);

        /// <summary>
        /// Logs out from back-end authentication.
        /// </summary>
        Task LogOutAsync();

        /// <summary>
        /// Raised when the services start logging in or out.
        /// </summary>
        event EventHandler SessionStateChanging;

        /// <summary>
        /// Raised when the services have logged in or out.
        /// </summary>
        event EventHandler SessionStateChanged;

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
