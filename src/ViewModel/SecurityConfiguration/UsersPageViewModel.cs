using Smart.Blazor;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.WebConfiguration.Model.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration
{
    /// <summary>
    /// Page for managing users of the security database. With the get-DB permission it edits all
    /// users, groups and permissions; without it but logged in, it shows only the logged-in user
    /// and its own permissions.
    /// </summary>
    public class UsersPageViewModel : SecurityPageViewModelBase
    {
        /// <summary>
        /// Effective permissions of the selected user, rebuilt by UpdateUserPermissions whenever
        /// the user, its groups or its direct permissions change.
        /// </summary>
        private readonly List<InheritingPrincipal> _permissions = new List<InheritingPrincipal>();

        /// <summary>
        /// Creates and initializes a new UsersPageViewModel.
        /// </summary>
        public UsersPageViewModel(
            SecurityConfigurationServiceProvider serviceProvider,
            DialogViewModelProvider dialogProvider)
            : base(serviceProvider, dialogProvider)
        {
        }

        /// <inheritdoc />
        public override bool LoginRequired => base.LoginRequired && !IsUserLoggedIn;

        /// <summary>
        /// Returns true if the user is not allowed to get the user DB and is logged in.
        /// </summary>
        public virtual bool ShowSingleUsersView => !HasGetDBPermission && IsUserLoggedIn;

        /// <summary>
        /// Returns true if the user is allowed to get the user DB.
        /// </summary>
        public bool ShowMultiUsersView => HasGetDBPermission;

        /// <summary>
        /// Path for Users page
        /// </summary>
        public const string Address = "users";

        /// <inheritdoc />
        public override string PageAddress => Address;

        /// <inheritdoc />
        public override string NavigationMenuDisplayName => Localize("UsersPage_Title");

        private User3? _selectedUser;

        /// <summary>
        /// The selected user in the configuration database.
        /// </summary>
        public User3? SelectedUser
        {
            get => _selectedUser;
            internal set
            {
                // Order matters: UpdateUserPermissions must run before SelectPermissionByName, and
                // the Groups notification before SelectGroupByName, so the re-selection looks in
                // the new user's lists and keeps the same group or permission name where the new
                // user also has it.
                if (SetValue(ref _selectedUser, value))
                {
                    OnPropertyChanged(nameof(SelectedUsername));
                    OnPropertyChanged(nameof(IsLoggedInUser));
                    OnPropertyChanged(nameof(SelectedComments));
                    OnPropertyChanged(nameof(CanEditComments));
                    OnPropertyChanged(nameof(CanChangePassword));

                    OnPropertyChanged(nameof(LastPasswordChangeText));
                    OnPropertyChanged(nameof(CanEditGroupsAndPermissions));
                    UpdateUserPermissions();
                    OnPropertyChanged(nameof(Groups));
                    OnPropertyChanged(nameof(CanAddGroup));
                    SelectGroupByName(_selectedGroup?.Name);
                    SelectPermissionByName(_selectedPermission?.DisplayName);
                    OnPropertyChanged(nameof(IsNewUser));
                    OnPropertyChanged(nameof(IsBuiltInUser));
                    OnPropertyChanged(nameof(CanRemoveUser));
                    OnPropertyChanged(nameof(CanAddUser));
                }
            }
        }

        /// <summary>
        /// The users in the configuration database.
        /// </summary>
        public IReadOnlyList<User3> Users => Database.Users;

        /// <summary>
        /// A collection of user names, each populated with a user in <see cref="Users"/>.
        /// </summary>
        public virtual IEnumerable<string> UserNames => Users.Select(u => u.Name);

        /// <summary>
        /// A two-way username property.
        /// </summary>
        public virtual string? SelectedUsername
        {
            // While the name is invalid, the rejected text stays in the box, because the database
            // still holds the last valid name.
            get => ShowUsernameError ? DisplayUsername : SelectedUser?.Name ?? string.Empty;
        }

        /// <summary>
        /// A two-way comments property.
        /// </summary>
        public virtual string? SelectedComments => SelectedUser?.Comments ?? string.Empty;

        /// <summary>
        /// Determines whether the selected user is a newly-added user that has not yet been committed to the database.
        /// </summary>
        public virtual bool IsNewUser => NewUsers.Contains(SelectedUser);

        /// <summary>
        /// Determines whether the selected user is a built-in user, which cannot be removed.
        /// </summary>
        public bool IsBuiltInUser => SelectedUser?.BuiltIn ?? false;

        /// <inheritdoc />
        public override bool CanSave => base.CanSave && !ShowUsernameError;

        /// <summary>
        /// Returns true if the selected user can be removed, which is allowed if the current user has the setDB permission,
        /// the selected user is neither the built-in nor the logged-in user, and it is not the only user.
        /// </summary>
        public virtual bool CanRemoveUser => HasSetDBPermission && !IsLoggedInUser && !IsBuiltInUser && Users.Count > 1;

        /// <summary>
        /// Returns true if a user can be added, which means <see cref="HasSetDBPermission"/> is true.
        /// </summary>
        public bool CanAddUser => HasSetDBPermission;

        /// <summary>
        /// Determines whether the comments can be edited by the current user.
        /// It is allowed if the user has the setDB permission or or is the logged-in user.
        /// </summary>
        public virtual bool CanEditComments => (HasSetDBPermission || IsLoggedInUser) && !ShowUsernameError;

        /// <summary>
        /// Determines whether the selected user is the currently logged-in user.
        /// </summary>
        public virtual bool IsLoggedInUser => IsUserLoggedIn && SelectedUsername.Equals(LoginService.UserName);

        /// <summary>
        /// Determines whether the password can be changed by the current user. 
        /// It is allowed if the user has the setDB permission or is the logged-in user.
        /// </summary>
        public virtual bool CanChangePassword => (HasSetDBPermission || SelectedUsername == LoginService.UserName) && !ShowUsernameError;

        private Group3? _selectedGroup;

        /// <summary>
        /// The selected group in the configuration database.
        /// </summary>
        public Group3? SelectedGroup
        {
            get => _selectedGroup;
            internal set
            {
                if (SetValue(ref _selectedGroup, value))
                {
                    OnPropertyChanged(nameof(SelectedGroupName));
                    OnPropertyChanged(nameof(CanRemoveSelectedGroup));
                }
            }
        }

        /// <summary>
        /// A two-way group name property.
        /// </summary>
        public string SelectedGroupName => SelectedGroup?.Name ?? string.Empty;

        private InheritingPrincipal? _selectedPermission;

        /// <summary>
        /// The selected permission in the configuration database.
        /// </summary>
        public InheritingPrincipal? SelectedPermission
        {
            get => _selectedPermission;
            internal set
            {
                if (SetValue(ref _selectedPermission, value))
                {
                    OnPropertyChanged(nameof(SelectedPermissionName));
                    OnPropertyChanged(nameof(CanRemoveSelectedPermission));
                }
            }
        }

        /// <summary>
        /// A two-way permission name property.
        /// </summary>
        public string SelectedPermissionName => SelectedPermission?.DisplayName ?? string.Empty;

        /// <summary>
        /// The groups that <see cref="SelectedUser"/> belongs to.
        /// </summary>
        public IEnumerable<Group3> Groups => SelectedUser is null
            ? Enumerable.Empty<Group3>()
            : Database.Groups.Where(g => ((Group)g).Users.User.Contains(SelectedUsername));

        /// <summary>
        /// A collection of group names, each populated with a group in <see cref="Groups"/>.
        /// </summary>
        public IEnumerable<string> GroupNames => Groups.Select(g => g.Name);

        /// <summary>
        /// Determines if the group, permission, and new-user commands are allowed.
        /// </summary>
        public virtual bool CanEditGroupsAndPermissions => !(SelectedUser is null)
            && SelectedUser.ID != default
            && HasGetDBPermission
            && HasSetDBPermission;

        /// <summary>
        /// Returns true if the selected group can be removed, which is allowed if a group is selected and it is not the "everyone" group.
        /// </summary>
        public bool CanRemoveSelectedGroup => Groups.Any() && SelectedGroup != null && SelectedGroup.Name != "everyone";

        /// <summary>
        /// Returns true if a group can be added.
        /// </summary>
        public bool CanAddGroup => Groups.Count() < Database.Groups.Count;

        /// <summary>
        /// Returns true if the selected permission can be removed, which is allowed if the permission is not inherited from any group.
        /// </summary>
        public bool CanRemoveSelectedPermission => _permissions.Any() && SelectedPermission != null && !SelectedPermission.InheritedGroups.Any();

        /// <summary>
        /// Returns true if a permission can be added.
        /// </summary>
        public bool CanAddPermission => _permissions.Count < Database.Permissions.Count;

        /// <summary>
        /// The display names of the permissions in <see cref="_permissions"/>.
        /// </summary>
        public IEnumerable<string> PermissionNames => _permissions.Select(u => u.DisplayName);

        /// <summary>
        /// Returns true if the username is invalid.
        /// </summary>
        public bool ShowUsernameError => !string.IsNullOrEmpty(UsernameError);

        private string? _usernameError;

        /// <summary>
        /// The error associated with the username.
        /// </summary>
        public string? UsernameError
        {
            get => _usernameError;
            internal set
            {
                if (SetValue(ref _usernameError, value))
                {
                    OnPropertyChanged(nameof(ShowUsernameError));
                }
            }
        }

        /// <summary>
        /// The username to be shown in the Username text box while the username is invalid.
        /// </summary>
        public string? DisplayUsername { get; private set; }

        /// <summary>
        /// Users added on this page but not yet saved, with their plain passwords. Renaming must
        /// recompute the hashes, because the password hash takes the user name as input.
        /// </summary>
        internal IList<User3> NewUsers { get; private set; } = new List<User3>();
        internal IDictionary<User3, string> NewUserPasswords { get; private set; } = new Dictionary<User3, string>();
        internal TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Local;

        /// <summary>
        /// Raised when a user has been added.
        /// </summary>
        public event EventHandler? UserAdded;

        /// <summary>
        /// Selects the user with the given name, if it exists, or selects the first user.
        /// </summary>
        public virtual void SelectUserByName(string? userName)
        {
            User3? user = Users.FirstOrDefault(u => u.Name == userName);
            SelectedUser = user ?? Users.FirstOrDefault();
        }

        /// <summary>
        /// Selects the group with the given name, if it exists, or selects the first group to which the selected user belongs.
        /// </summary>
        public void SelectGroupByName(string? groupName)
        {
            Group3? group = Groups.FirstOrDefault(g => g.Name == groupName);
            SelectedGroup = group ?? Groups.FirstOrDefault();
        }

        /// <summary>
        /// Selects the permission with the given name, if it exists, or selects the first permission of 
        /// the selected user.
        /// </summary>
        public void SelectPermissionByName(string? permissionName)
        {
            InheritingPrincipal? permission = _permissions.FirstOrDefault(p => p.DisplayName == permissionName);
            SelectedPermission = permission ?? _permissions.FirstOrDefault();
        }

        /// <summary>
        /// Sets the selected user's comments and marks the page as dirty to allow the user to save changes.
        /// </summary>
        public virtual Task SetSelectedCommentsAsync(string comments)
        {
            if (SelectedUser is null || SelectedUser.Comments.Equals(comments))
            {
                return Task.CompletedTask;
            }

            SelectedUser.Comments = comments;
            return SetIsDirtyAsync(true);
        }

        /// <summary>
        /// Sets the selected user's name and allows the user to save changes.
        /// </summary>
        public virtual Task SetNewUserNameAsync(string? newName)
        {
            if (SelectedUser is null)
            {
                return Task.CompletedTask;
            }

            // Only a new, unsaved user can be renamed. An unchanged name still goes on while an
            // error is shown, so that re-entering the valid name clears the error.
            bool hasNotChanged = SelectedUser.Name.Equals(newName) && !ShowUsernameError;
            bool isExistingUser = !IsNewUser;

            if (hasNotChanged || isExistingUser)
            {
                return Task.CompletedTask;
            }

            // Every new user has an entry, added with an empty password, so this only skips users
            // that are not new.
            if (!NewUserPasswords.TryGetValue(SelectedUser, out string? password))
            {
                return Task.CompletedTask;
            }

            UsernameError = string.Empty;
            DisplayUsername = string.Empty;

            if (SelectedUser.Name.Equals(newName))
            {
                return Task.CompletedTask;
            }

            try
            {
                // On failure the name stays as it was and the rejected text is kept for display.
                Database.RenameUser(SelectedUser.Name, newName!, !DeviceInformation.IsOperatingSystemWindows);
                // The hashes take the name as input, so both are rebuilt with the stored plain
                // password; the salt and iteration count are reused from the old hash.
                SelectedUser.PasswordHash = CreatePasswordHash(SelectedUser, password);
                SelectedUser.DigestAuthHash = AuthenticatorDatabaseUpdater.GetAuthenticationHash(newName!, password);
                SelectedUser.UnixHomeDir = "/home/" + newName;
                OnPropertyChanged(nameof(Users));
                return SetIsDirtyAsync(true);
            }
            catch (AuthenticatorDatabaseNameException ex)
            {
                DisplayUsername = newName;
                UsernameError = Localize(GetNameErrorMessage(ex));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// If the user enters a new password, updates the password hash of the selected user.
        /// </summary>
        public virtual async Task OnChangePasswordAsync()
        {
            ChangePasswordDialogViewModel dialog = DialogViewModels.ChangePassword;

            if (await dialog.ShowAsync() == MessageBoxResult.Yes)
            {
                await UpdatePasswordAsync(dialog.NewPassword ?? string.Empty);
            }
        }

        /// <summary>
        /// Returns the localized prefix followed by the long date and long time of the last password change.
        /// </summary>
        public virtual string LastPasswordChangeText
        {
            get
            {
                if (SelectedUser == null)
                {
                    return string.Empty;
                }

                // LastChanged is in seconds since the Unix epoch in UTC; for example, 86400 gives
                // 2 January 1970, 00:00 UTC, before conversion to TimeZone.
                var secondsAlteredUnixEpoch = SelectedUser.LastChanged;
                var passwordLastChanged = DateTime.UnixEpoch.AddSeconds(secondsAlteredUnixEpoch);
                var timeZoneDateTime = TimeZoneInfo.ConvertTime(passwordLastChanged, TimeZone);

                return string.Join(
                    " ",
                    Localize("UsersPage_PasswordLastChanged_Prefix"),
                    timeZoneDateTime.ToLongDateString(),
                    timeZoneDateTime.ToLongTimeString());
            }
        }

        /// <inheritdoc />
        protected override async Task<bool> SaveCoreAsync()
        {
            // In the case that where we couldnt get the database and was logged in, 
            // this can happen where the user does not have GetDB, but has SetDB, then run this code only
            bool saveSucceed = await base.SaveCoreAsync();

            // The single-user save is tried only when the full save fails and the caller lacks
            // get-DB or set-DB.
            if (!saveSucceed && (!HasGetDBPermission || !HasSetDBPermission))
            {
                return await SaveSingleUserAsync();
            }

            return saveSucceed;
        }

         /// <summary>
        /// Saves a single user and gets a User Error if there would be a problem saving
        /// </summary>
        protected async Task<bool> SaveSingleUserAsync()
        {
            string userSaveEx = await Database.SetUserAsync(SelectedUser);

            return !string.IsNullOrEmpty(userSaveEx);
        }

        internal virtual async Task AddGroupAsync()
        {
            IEnumerable<string> selectedGroupNames = await this.ShowAddDialogAsync(
                Localize("ListBoxDialog_GroupsTitle"),
                Localize("ListBoxDialog_GroupsCaption"),
                AddableGroups.ToList());
            await AddGroupsToSelectedUserAsync(selectedGroupNames);
        }

        internal async Task AddGroupsToSelectedUserAsync(IEnumerable<string> selectedGroupNames)
        {
            if (!selectedGroupNames.Any())
            {
                return;
            }

            Group3? firstSelectedGroup = null;

            foreach (string groupName in selectedGroupNames)
            {
                // First throws if a name is not in the database; the names come from
                // AddableGroups.
                Group3 group = Database.Groups.First(g => g.Name == groupName);
                firstSelectedGroup ??= group;
                group.Users.User.Add(SelectedUsername);
            }

            OnPropertyChanged(nameof(Groups));
            OnPropertyChanged(nameof(CanAddGroup));

            // Groups are re-read first so that inherited permissions take in the new groups.
            UpdateUserPermissions();
            SelectedGroup = firstSelectedGroup;
            SelectPermissionByName(_selectedPermission?.DisplayName);
            await SetIsDirtyAsync(true);
        }

        internal IEnumerable<string> AddableGroups => Database.Groups.Except(Groups).Select(g => g.Name);

        internal virtual Task RemoveGroupAsync()
        {
            if (!CanRemoveSelectedGroup)
            {
                return Task.CompletedTask;
            }

            // Keeps the selection at the same position after removal; removing the last item
            // selects the new last item, or null if none is left.
            int index = Groups.IndexOf(SelectedGroup);
            SelectedGroup!.Users.User.Remove(SelectedUsername);

            OnPropertyChanged(nameof(Groups));
            OnPropertyChanged(nameof(CanAddGroup));

            UpdateUserPermissions();
            Group3? newSelectedGroup = Groups.ElementAtOrDefault(index) ?? Groups.LastOrDefault();
            SelectedGroup = newSelectedGroup;

            SelectPermissionByName(_selectedPermission?.DisplayName);
            return SetIsDirtyAsync(true);
        }

        internal virtual async Task AddPermissionAsync()
        {
            IEnumerable<string> selectedPermissions = await this.ShowAddDialogAsync(
                Localize("ListBoxDialog_PermissionsTitle"),
                Localize("ListBoxDialog_PermissionsCaption"),
                AddablePermissions.ToList());
            await AddPermissionsToSelectedUserAsync(selectedPermissions);
        }

        internal async Task AddPermissionsToSelectedUserAsync(IEnumerable<string> selectedPermissions)
        {
            if (!selectedPermissions.Any())
            {
                return;
            }

            foreach (string permissionName in selectedPermissions)
            {
                SelectedUser!.Permissions.Permission.Add(permissionName);
            }

            UpdateUserPermissions();
            // Selects the first added permission; if its name differs from every display name, the
            // first permission is selected.
            SelectPermissionByName(selectedPermissions.First());
            await SetIsDirtyAsync(true);
        }

        internal IEnumerable<string> AddablePermissions
        {
            get
            {
                IEnumerable<string> permissions = Database.Permissions.Select(p => p.Name);
                // Compares by Name, while the dialogs and selection use DisplayName.
                IEnumerable<string> currentPermissions = _permissions.Select(p => p.Name);
                return permissions.Except(currentPermissions);
            }
        }

        internal virtual Task RemovePermissionAsync()
        {
            if (!CanRemoveSelectedPermission)
            {
                return Task.CompletedTask;
            }

            int index = _permissions.IndexOf(SelectedPermission!);
            SelectedUser!.Permissions.Permission.Remove(SelectedPermission!.Name);
            UpdateUserPermissions();

            InheritingPrincipal? newSelectedPermission =
                _permissions.ElementAtOrDefault(index) ?? _permissions.LastOrDefault();
            SelectedPermission = newSelectedPermission;

            return SetIsDirtyAsync(true);
        }

        internal virtual async Task<User3> AddUserAsync()
        {
            User3 newUser = Database.NewUser();
            NewUsers.Add(newUser);
            // Empty password until one is set; SetNewUserNameAsync needs this entry to rename the
            // user.
            NewUserPasswords.Add(newUser, string.Empty);

            SelectedUser = newUser;
            UserAdded?.Invoke(this, EventArgs.Empty);

            await SetIsDirtyAsync(true);

            return newUser;
        }

        internal virtual Task RemoveUserAsync()
        {
            if (!CanRemoveUser)
            {
                return Task.CompletedTask;
            }

            int index = Users.IndexOf(SelectedUser);
            NewUsers.Remove(SelectedUser);
            NewUserPasswords.Remove(SelectedUser);
            Database.RemoveUser(SelectedUsername!);

            SelectedUser = Users.ElementAtOrDefault(index) ?? Users.Last();
            return SetIsDirtyAsync(true);
        }

        /// <inheritdoc/>
        protected override async Task RevertCoreAsync()
        {
            // The name is read before reverting, because the revert replaces the user objects, and
            // re-selection is done by name.
            string? selectedUserName = _selectedUser?.Name;

            if (HasGetDBPermission)
            {
                await Database.RevertAsync();
                NewUsers.Clear();
                NewUserPasswords.Clear();

                SelectUserByName(selectedUserName);
                UsernameError = string.Empty;
            }
            else if (IsUserLoggedIn)
            {
                // Without get-DB only the logged-in user's record can be loaded.
                SelectedUser = await Database.GetUserAsync(LoginService.UserName);
            }

            UpdateUserPermissions();
            SelectGroupByName(_selectedGroup?.Name);
            SelectPermissionByName(_selectedPermission?.DisplayName);
        }

        internal async Task UpdatePasswordAsync(string newPassword)
        {
            if (SelectedUser is null)
            {
                return;
            }

            if (!HasSetDBPermission && !IsLoggedInUser)
            {
                return;
            }

            string passwordHash = CreatePasswordHash(SelectedUser, newPassword);

            // The same password gives the same hash, since salt and iterations are reused, so an
            // unchanged password does not mark the page dirty.
            if (!passwordHash.Equals(SelectedUser.PasswordHash))
            {
                SelectedUser.PasswordHash = passwordHash;
                SelectedUser.DigestAuthHash = AuthenticatorDatabaseUpdater.GetAuthenticationHash(SelectedUser.Name, newPassword);

                if (IsNewUser)
                {
                    NewUserPasswords[SelectedUser] = newPassword;
                }

                await SetIsDirtyAsync(true);

                // The user changed its own password, so the current session's credentials are now
                // stale.
                if (IsLoggedInUser)
                {
                    ShowLogoutWarning = true;
                }
            }
        }

        private string CreatePasswordHash(User3 user, string newPassword)
        {
            // Takes the salt and iteration count from the existing hash; the old digest is
            // discarded.
            NIAuthenticator.ParsePasswordHash(user.PasswordHash, out byte[] salt, out int iterations, out byte[] _);
            return NIAuthenticator.GetPasswordHash(user.Name, newPassword, salt, iterations);
        }

        private void UpdateUserPermissions()
        {
            _permissions.Clear();
            _permissions.AddRange(CreateUserPermissions());
            OnPropertyChanged(nameof(PermissionNames));
            OnPropertyChanged(nameof(CanAddPermission));
        }

        private IEnumerable<InheritingPrincipal> CreateUserPermissions()
        {
            if (SelectedUser is null)
            {
                return Enumerable.Empty<InheritingPrincipal>();
            }

            if (HasGetDBPermission)
            {
                return InheritingPrincipal.CreateSortedAggregatePermissions(SelectedUser, Groups);
            }
            else if (IsLoggedInUser)
            {
                // Without the database, permissions come from the login session and carry no group
                // inheritance.
                return LoginService.Permissions.Select(p => new InheritingPrincipal(p.Name));
            }

            return Enumerable.Empty<InheritingPrincipal>();
        }
    }
}
