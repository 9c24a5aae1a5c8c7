using NationalInstruments.Security.Authentication.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Staging contract for the authentication database held by the browser session. New, remove
    /// and rename calls change only the loaded Users, Groups and Permissions lists; nothing reaches
    /// the device until SaveAsync commits them, and RevertAsync drops every staged change made
    /// since the last load or save. GetUserAsync and SetUserAsync differ from the rest: they fetch
    /// or store a single User3 directly and report through their own completion events, so a caller
    /// must not expect SaveAsync to be needed for them or RevertAsync to undo them. The rename
    /// methods take isLinuxRT because naming rules depend on the device operating system, so the
    /// caller must pass the target's actual platform rather than a constant. Removing a permission
    /// strips it from every user holding it, so a single call can touch many users. The completion
    /// events are plain EventHandler signals with no payload; a handler must re-read Users, Groups
    /// or Permissions to see the outcome.
    /// </summary>
    public interface IAuthenticatorDatabaseService
    {
        /// <summary>
        /// Commits the authentication changes to the database.
        /// </summary>
        /// <returns>A task that represents the asynchronous save operation.</returns>
        Task SaveAsync();

        /// <summary>
        /// Discards the authentication changes.
        /// </summary>
        /// <returns>A task that represents the asynchronous revert operation.</returns>
        Task RevertAsync();

        /// <summary>
        /// Creates a new <see cref="User3"/> with default values.
        /// </summary>
        /// <returns>The <see cref="User3"/>.</returns>
        User3 NewUser();

        /// <summary>
        /// Creates a new <see cref="User3"/> with the specified values.
        /// </summary>
        /// <param name="name">The name of the user.</param>
        /// <param name="password">The password of the user.</param>
        /// <returns>The <see cref="User3"/>.</returns>
        User3 NewUser(string name, string password);

        /// <summary>
        /// Creates a new <see cref="User3"/> with the specified values.
        /// </summary>
        /// <param name="name">The name of the user.</param>
        /// <param name="password">The password of the user.</param>
        /// <param name="groups">The groups of the user.</param>
        /// <returns>The <see cref="User3"/>.</returns>
        User3 NewUser(string name, string password, string[] groups);

        /// <summary>
        /// Creates a new <see cref="User3"/> with the specified values.
        /// </summary>
        /// <param name="name">The name of the user.</param>
        /// <param name="password">The password of the user.</param>
        /// <param name="groups">The groups of the user.</param>
        /// <param name="permissions">The permissions of the user.</param>
        /// <returns>The <see cref="User3"/>.</returns>
        User3 NewUser(string name, string password, string[] groups, string[] permissions);

        /// <summary>
        /// Creates a new <see cref="Permission2"/> with default values.
        /// </summary>
        /// <returns>The <see cref="Permission2"/>.</returns>
        Permission2 NewPermission();

        /// <summary>
        /// Creates a new <see cref="Permission2"/> with the specified values.
        /// </summary>
        /// <param name="name">The name of the permission.</param>
        /// <returns>The <see cref="Permission2"/>.</returns>
        Permission2 NewPermission(string name);

        /// <summary>
        /// Removes the user from the authentication database.
        /// </summary>
        /// <param name="name">The name of a user in the database.</param>
        void RemoveUser(string name);

        /// <summary>
        /// Removes the permission from all users that have this permission.
        /// </summary>
        /// <param name="name">The name of a permission in the database.</param>
        void RemovePermission(string name);

        /// <summary>
        /// Renames the user in the authentication database.
        /// </summary>
        /// <param name="oldName">The name of a user to rename.</param>
        /// <param name="newName">The final name of the user.</param>
        /// <param name="isLinuxRT">Whether the underlying operating system is LinuxRT.</param>
        void RenameUser(string oldName, string newName, bool isLinuxRT);

        /// <summary>
        /// Renames the permission in the authentication database.
        /// </summary>
        /// <param name="oldName">The name of a permission to rename.</param>
        /// <param name="newName">The final name of the permission.</param>
        /// <param name="isLinuxRT">Whether the underlying operating system is LinuxRT.</param>
        void RenamePermission(string oldName, string newName, bool isLinuxRT);

        /// <summary>
        /// Gets the <see cref="User3"/> with the specified username.
        /// </summary>
        /// <param name="username">The username of an existing user.</param>
        /// <returns>The <see cref="User3"/>.</returns>
        Task<User3> GetUserAsync(string username);

        /// <summary>
        /// Saves a <see cref="User3"/> with the specified username.
        /// </summary>
        /// <param name="user">The additional user information.</param>
        /// <returns>The username of the user saved.</returns>
        Task<string> SetUserAsync(User3 user);

        /// <summary>
        /// Gets the loaded authentication users.
        /// </summary>
        IReadOnlyList<User3> Users { get; }

        /// <summary>
        /// Gets the loaded authentication groups.
        /// </summary>
        IReadOnlyList<Group3> Groups { get; }

        /// <summary>
        /// Gets the loaded authentication permissions.
        /// </summary>
        IReadOnlyList<Permission2> Permissions { get; }

        /// <summary>
        /// Raised when the authentication changes have been discarded.
        /// </summary>
        event EventHandler RevertCompleted;

        /// <summary>
        /// Raised when the authentication changes have been commited.
        /// </summary>
        event EventHandler SaveCompleted;

        /// <summary>
        /// Raised when a user has been retreived from the database.
        /// </summary>
        event EventHandler GetUserCompleted;

        /// <summary>
        /// Raised when a user has been saved to the database.
        /// </summary>
        event EventHandler SetUserCompleted;
    }
}
