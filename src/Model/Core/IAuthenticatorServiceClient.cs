using NationalInstruments.Security.Authentication.Client;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Provides methods to execute the authentication service API.
    /// </summary>
    /// <remarks>
    /// The authentication service provides access to the authentication user accounts in the system.
    /// </remarks>
    public interface IAuthenticatorServiceClient
    {
        /// <summary>
        /// Gets the authentication database.
        /// </summary>
        /// <returns>An object containing the authentication database.</returns>
        Task<AuthDB2> GetAuthenticatorDatabaseAsync();

        /// <summary>
        /// Sets the authentication database.
        /// </summary>
        /// <param name="users">The collection of users.</param>
        /// <param name="groups">The collection of groups.</param>
        /// <param name="permissions">The collection of permissions.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task SetAuthenticatorDatabaseAsync(UserCollection3 users, GroupCollection3 groups, PermissionCollection2 permissions);

        /// <summary>
        /// Gets the <see cref="User3"/> with the specified username.
        /// </summary>
        /// <param name="username">The username of an existing user.</param>
        /// <returns>The <see cref="User3"/>.</returns>
        Task<User3> GetUserAsync(string username);

        /// <summary>
        /// Saves a <see cref="User3"/>.
        /// </summary>
        /// <param name="user">The user to be saved.</param>
        /// <returns>The <paramref name="user"/>'s username.</returns>
        Task<string> SetUserAsync(User3 user);
    }
}
