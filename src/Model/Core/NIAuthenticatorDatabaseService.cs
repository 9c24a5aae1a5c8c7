using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// NIAuthenticator database service. Wraps IAuthenticatorServiceClient and AuthenticatorDatabaseUpdater to provide
    /// actions for managing the authenticator database
    /// </summary>
    public class NIAuthenticatorDatabaseService : IAuthenticatorDatabaseService
    {
        /// <summary>
        /// Constructs an NIAuthenticatorDatabaseService
        /// </summary>
        /// <param name="httpClient">HttpClient</param>
        /// <param name="serviceClient">IAuthenticatorServiceClient</param>
        public NIAuthenticatorDatabaseService(HttpClient httpClient, IAuthenticatorServiceClient serviceClient)
        {
            // Only the base address of this client is used to create the shared authenticator, and
            // only if none exists yet. Whichever service is constructed first fixes the address
            // for all of them.
            HttpClient = httpClient;
            if (NIAuthenticator.Instance == null)
            {
                NIAuthenticator.CreateInstance(httpClient.BaseAddress);
            }
            ServiceClient = serviceClient;
            DatabaseUpdater = new AuthenticatorDatabaseUpdater();
        }

        private HttpClient HttpClient { get; }
        private IAuthenticatorServiceClient ServiceClient { get; }
        private AuthenticatorDatabaseUpdater DatabaseUpdater { get; }

        /// <summary>
        /// Gets a read-only list of user objects
        /// </summary>
        public IReadOnlyList<User3> Users => _users;

        /// <summary>
        /// Gets a read-only list of group objects
        /// </summary>
        public IReadOnlyList<Group3> Groups => _groups;

        /// <summary>
        /// Gets a read-only list of permission objects
        /// </summary>
        public IReadOnlyList<Permission2> Permissions => _permissions;

        /// <summary>
        /// Event that triggers once the revert has successfully finished
        /// </summary>
        public event EventHandler RevertCompleted;

        /// <summary>
        /// Event that is triggered once the save has successfully finished
        /// </summary>
        public event EventHandler SaveCompleted;

        /// <summary>
        /// Saves user, group, and permissions to the database, replacing the current information
        /// </summary>
        /// <returns>Task</returns>
        public async Task SaveAsync()
        {
            // The whole user, group and permission lists are sent as one replacement, so anything
            // removed locally is also removed on the device. SaveCompleted is raised only if this
            // call does not throw.
            await ServiceClient.SetAuthenticatorDatabaseAsync(
                    new UserCollection3 { User3 = _users.ToArray() },
                    new GroupCollection3 { Group3 = _groups.ToArray() },
                    new PermissionCollection2 { Permission2 = _permissions.ToArray() });

            SaveCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event that is triggered once GetUserAsync has returned a user
        /// </summary>
        public event EventHandler GetUserCompleted;

        /// <summary>
        /// Event that is triggered once SetUserAsync has finished
        /// </summary>
        public event EventHandler SetUserCompleted;

        /// <summary>
        /// Creates a new user with the given properties
        /// </summary>
        /// <returns>The new user</returns>
        public User3 NewUser()
        {
            // With no arguments the user has an empty name and password and belongs only to
            // "everyone", with no direct permissions.
            return NewUser(string.Empty, string.Empty, new string[] { "everyone" }, new string[] { });
        }

        /// <summary>
        /// Creates a new user with the given properties
        /// </summary>
        /// <param name="name">The username</param>
        /// <param name="password">The user password</param>
        /// <returns>The new user</returns>
        public User3 NewUser(string name, string password)
        {
            return NewUser(name, password, new string[] { "everyone" }, new string[] { });
        }

        /// <summary>
        /// Creates a new user with the given properties
        /// </summary>
        /// <param name="name">The username</param>
        /// <param name="password">The user password</param>
        /// <param name="groups">The user groups</param>
        /// <returns>The new user</returns>
        public User3 NewUser(string name, string password, string[] groups)
        {
            return NewUser(name, password, groups, new string[] { });
        }

        /// <summary>
        /// Creates a new user with the given properties
        /// </summary>
        /// <param name="name">The username</param>
        /// <param name="password">The user password</param>
        /// <param name="groups">The user groups</param>
        /// <param name="permissions">The user permissions</param>
        /// <returns>The new user</returns>
        public User3 NewUser(string name, string password, string[] groups, string[] permissions)
        {
            var user = DatabaseUpdater.NewUser(name, password, groups, permissions, _users, _groups, _permissions);
            // The home directory is taken from the name the updater assigned, so an empty name
            // gives "/home/".
            user.UnixHomeDir = "/home/" + user.Name;
            user.UnixShell = "/bin/bash";
            // The Unix uid is offset from the user ID by 10000; for example, ID 5 gives uid 10005.
            // This keeps database users clear of low system uids.
            user.UnixUid = BaseUnixId + user.ID;
            // The digest hash is built from the name and the plain password given here. A later
            // rename through RenameUser does not recompute it.
            user.DigestAuthHash = AuthenticatorDatabaseUpdater.GetAuthenticationHash(user.Name, password);
            return user;
        }

        /// <summary>
        /// Creates a new permission with the given properties
        /// </summary>
        /// <returns>The new permission</returns>
        public Permission2 NewPermission()
        {
            return NewPermission(string.Empty);
        }

        /// <summary>
        /// Creates a new permission with the given properties
        /// </summary>
        /// <param name="name">The permission name</param>
        /// <returns>The new permission</returns>
        public Permission2 NewPermission(string name)
        {
            return NewPermission(name, string.Empty);
        }

        /// <summary>
        /// Creates a new permission with the given properties
        /// </summary>
        /// <param name="name">The permission name</param>
        /// <param name="comments">The permissions comments</param>
        /// <returns>The new permission</returns>
        public Permission2 NewPermission(string name, string comments)
        {
            return DatabaseUpdater.NewPermission2(name, comments, _users, _groups, _permissions);
        }

        /// <summary>
        /// Reverts users, groups, and permissions back to their original values from the time that the database was retrieved
        /// </summary>
        /// <returns>Task</returns>
        public async Task RevertAsync()
        {
            // The local lists are only replaced after the fetch succeeds, so a failed fetch leaves
            // any unsaved edits in place.
            var database = await ServiceClient.GetAuthenticatorDatabaseAsync();
            // Each list is cleared and refilled in place rather than replaced, because Users,
            // Groups and Permissions expose these same list instances to callers.
            ClearAndAddRangeToList(_users, database.Users3.User3);
            ClearAndAddRangeToList(_groups, database.Groups3.Group3);
            ClearAndAddRangeToList(_permissions, database.Permissions2.Permission2);

            RevertCompleted?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Gets the specific user named
        /// </summary>
        /// <param name="username"></param>
        /// <returns>The user</returns>
        public async Task<User3> GetUserAsync(string username)
        {
            var response = await ServiceClient.GetUserAsync(username);
            // The event fires before the caller receives the user, and only when the fetch does
            // not throw.
            GetUserCompleted?.Invoke(this, EventArgs.Empty);
            return response;
        }

        /// <summary>
        /// Sets the user to the authenticator database
        /// </summary>
        /// <param name="user"></param>
        /// <returns>The change number</returns>
        public async Task<string> SetUserAsync(User3 user)
        {
            var response = await ServiceClient.SetUserAsync(user);
            SetUserCompleted?.Invoke(this, EventArgs.Empty);
            return response;
        }

        /// <summary>
        /// Removes a user with the matching name from the database
        /// </summary>
        /// <param name="name">The user name</param>
        public void RemoveUser(string name)
        {
            // Removing a user also touches the groups, so that no group keeps a reference to the
            // removed name.
            DatabaseUpdater.RemoveUser(name, _users, _groups);
        }

        /// <summary>
        /// Removes a permission with the matching name from the database
        /// </summary>
        /// <param name="name">The permission name</param>
        public void RemovePermission(string name)
        {
            DatabaseUpdater.RemovePermission(name, _users, _groups, _permissions);
        }

        /// <summary>
        /// Renames a user with the matching old name to the new name
        /// </summary>
        /// <param name="oldName">The existing user name</param>
        /// <param name="newName">The new user name</param>
        /// <param name="isLinuxRT">Whether or not the target is a Linux RT device</param>
        public void RenameUser(string oldName, string newName, bool isLinuxRT)
        {
            RenameItem(oldName, newName, _users, isLinuxRT);
            // Group membership is stored by name, so every group listing the old name is updated.
            // The new name is appended at the end, so the member order changes.
            foreach (Group3 group in _groups)
            {
                // Only groups that actually contained the old name get the new one, which avoids
                // adding the user to unrelated groups.
                if (group.Users.User.Remove(oldName))
                {
                    group.Users.User.Add(newName);
                }
            }
        }

        /// <summary>
        /// Renames a permission with the matching old name to the new name
        /// </summary>
        /// <param name="oldName">The existing permission name</param>
        /// <param name="newName">The new permission name</param>
        /// <param name="isLinuxRT">Whether or not the target is a Linux RT device</param>
        public void RenamePermission(string oldName, string newName, bool isLinuxRT)
        {
            RenameItem(oldName, newName, _permissions, isLinuxRT);
            // Permissions are stored by name on both groups and users, so both must be rewritten.
            // Otherwise the grants would still point to the old name.
            foreach (Group3 group in _groups)
            {
                if (group.Permissions.Permission.Remove(oldName))
                {
                    group.Permissions.Permission.Add(newName);
                }
            }
            foreach (User3 user in _users)
            {
                if (user.Permissions.Permission.Remove(oldName))
                {
                    user.Permissions.Permission.Add(newName);
                }
            }
        }

        /// <summary>
        /// Common portion of renaming user or permission
        /// </summary>
        /// <typeparam name="T">The type to be renamed</typeparam>
        /// <param name="oldName">The existing name</param>
        /// <param name="newName">The new name</param>
        /// <param name="allItems">The list of names items to be searched</param>
        /// <param name="isLinuxRT">Whether or not the target device is a Linux RT device</param>
        private void RenameItem<T>(string oldName, string newName, List<T> allItems, bool isLinuxRT) where T : Principal
        {
            // The new name is validated before the old one is looked up, so an invalid new name
            // throws even when the old name is missing. In either failure case nothing has been
            // changed.
            DatabaseUpdater.CheckName(newName, allItems, isLinuxRT);
            var index = DatabaseUpdater.FindIndex(oldName, allItems);
            if (index < 0)
            {
                // The item is renamed in place, and the list keeps its position, so the sorted
                // order from RevertAsync may no longer hold.
                throw new InvalidItemNameException();
            }
            T item = allItems[index];
            item.Name = newName;
        }

        private void ClearAndAddRangeToList<T>(List<T> list, IEnumerable<T> newList) where T : Principal
        {
            list.Clear();
            // The lists are sorted case-insensitively by name in the invariant culture. This gives
            // a stable, culture-independent order for display.
            list.AddRange(newList.OrderBy((u) => u.Name, StringComparer.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// This is the offset added to a user's ID to form its Unix uid.
        /// </summary>
        private const uint BaseUnixId = 10000;
        private readonly List<User3> _users = new List<User3>();
        private readonly List<Group3> _groups = new List<Group3>();
        private readonly List<Permission2> _permissions = new List<Permission2>();
    }
}
