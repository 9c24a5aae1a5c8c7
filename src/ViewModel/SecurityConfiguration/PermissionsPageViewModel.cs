using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.WebConfiguration.Model.Core;
using static NationalInstruments.WebConfiguration.Resources.LocalizedStrings;

namespace NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration
{
    /// <summary>
    /// The Permissions page is the view model backing the Security Configuration Permissions Page in the web application.
    /// </summary>
    public class PermissionsPageViewModel : SecurityPageViewModelBase
    {
        /// <summary>
        /// The url for this page.
        /// </summary>
        public const string Address = "permissions";
        /// <summary>
        /// Cached, sorted principals for the selected permission; UpdateUserPermissions must run
        /// after any change to users, groups or the selection, or this list goes stale.
        /// </summary>
        private readonly List<InheritingPrincipal> _userNames = new List<InheritingPrincipal>();
        private string _selectedPermissionName = string.Empty;
        /// <summary>
        /// The selected user is held by reference into _userNames, so rebuilding that list leaves
        /// the selection pointing at an old object until it is reset.
        /// </summary>
        private InheritingPrincipal _selectedUser = null;
        private string _selectedGroupName = null;
        private string _permissionNameError = null;

        /// <inheritdoc/>
        public PermissionsPageViewModel(SecurityConfigurationServiceProvider serviceProvider, DialogViewModelProvider dialogProvider) : base(serviceProvider, dialogProvider)
        {
        }

        /// <summary>
        /// Permission names created in this session and not yet reverted; only these can be renamed
        /// unless a name error is being shown.
        /// </summary>
        internal IList<string> NewPermissionNames { get; private set; } = new List<string>();

        /// <inheritdoc/>
        public override string PageAddress => Address;

        /// <inheritdoc/>
        public override string NavigationMenuDisplayName => Localize(nameof(PermissionsPage_Title));

        /// <summary>
        /// The names of the permissions <see cref="IEnumerable{String}"/>.
        /// </summary>
        public virtual IEnumerable<string> PermissionNames => Permissions?.Select(item => item.Name) ?? Enumerable.Empty<string>();

        /// <summary>
        /// The name of the selected permission <see cref="string"/>.
        /// </summary>
        public virtual string SelectedPermissionName
        {
            // While a rename error is shown, the rejected text is returned in place of the stored
            // name so the editor keeps what was typed.
            get => ShowPermissionNameError ? DisplayPermissionName : _selectedPermissionName ?? string.Empty;
            internal set
            {
                // Changing the permission rebuilds the user list and clears the user and group
                // selections, because they belong to the previous permission.
                if (SetValue(ref _selectedPermissionName, value))
                {
                    UpdateUserPermissions();
                    OnPropertyChanged(nameof(UserNames));
                    _selectedUser = null;
                    OnPropertyChanged(nameof(CanEditUsers));
                    OnPropertyChanged(nameof(GroupNames));
                    OnPropertyChanged(nameof(CanEditGroups));
                    OnPropertyChanged(nameof(IsNewPermission));
                    OnPropertyChanged(nameof(ShowPermissionNameError));
                    _selectedGroupName = null;
                }
            }
        }

        /// <summary>
        /// Because SelectedPermissionName returns the rejected text during an error, this check can
        /// be false while an error is showing; CanEditPermissionName covers that through
        /// ShowPermissionNameError.
        /// </summary>
        internal virtual bool IsNewPermission => NewPermissionNames.Contains(SelectedPermissionName);

        /// <summary>
        /// An event raised when a new permission is added.
        /// </summary>
        public event EventHandler PermissionAdded;

        /// <summary>
        /// The comments for this permission  <see cref="string"/>.
        /// </summary>
        public virtual string SelectedComments
        {
            get => SelectedPermission?.Comments ?? string.Empty;
        }

        /// <summary>
        /// Indicates if the comments can be edited <see cref="bool"/>.
        /// </summary>
        public virtual bool CanEditComments => HasSetDBPermission && !string.IsNullOrEmpty(SelectedPermissionName) && !ShowPermissionNameError;

        /// <inheritdoc/>
        public override bool CanSave => base.CanSave && !ShowPermissionNameError;

        /// <summary>
        /// The display names of the users that can use the selected permission  <see cref="IEnumerable{String}"/>.
        /// </summary>
        public virtual IEnumerable<string> UserNames => _userNames.Select(u => u.DisplayName);

        /// <summary>
        /// The display name of the selected user <see cref="string"/>.
        /// </summary>
        public virtual string SelectedUserName => _selectedUser?.DisplayName ?? string.Empty;

        /// <summary>
        /// Selects the user with specified display name.
        /// </summary>
        /// <param name="displayName">The user to select.</param>
        public virtual void SelectUserByDisplayName(string displayName)
        {
            // Selection matches the formatted display name exactly; if nothing matches, the
            // selection is cleared.
            _selectedUser = _userNames.FirstOrDefault(u => u.DisplayName == displayName);
        }

        /// <summary>
        /// Indicates if users can be edited <see cref="bool"/>.
        /// </summary>
        public virtual bool CanEditUsers => HasSetDBPermission && !string.IsNullOrEmpty(SelectedPermissionName);

        /// <summary>
        /// Indicates if a user can be added <see cref="bool"/>.
        /// </summary>
        public virtual bool CanAddUser => CanEditUsers && AddableUserNames.Any();

        /// <summary>
        /// Indicates if the selected user can be removed <see cref="bool"/>.
        /// </summary>
        public virtual bool CanRemoveSelectedUser => CanEditUsers && _selectedUser is object && _selectedUser.Name != "admin" && !_selectedUser.InheritedGroups.Any();

        /// <summary>
        /// The display names of the groups that can use the selected permission  <see cref="IEnumerable{String}"/>.
        /// </summary>
        public virtual IEnumerable<string> GroupNames => string.IsNullOrEmpty(SelectedPermissionName) ? Enumerable.Empty<string>() : Database.Groups.Where(g => g.Permissions.Permission.Contains(SelectedPermissionName)).Select(g => g.Name);

        /// <summary>
        /// The display name of the selected group <see cref="string"/>.
        /// </summary>
        public virtual string SelectedGroupName
        {
            get => _selectedGroupName;
            set
            {
                if (SetValue(ref _selectedGroupName, value))
                {
                    OnPropertyChanged(nameof(CanRemoveSelectedGroup));
                }
            }
        }

        /// <summary>
        /// Indicates if groups can be edited <see cref="bool"/>.
        /// </summary>
        public virtual bool CanEditGroups => HasSetDBPermission && !string.IsNullOrEmpty(SelectedPermissionName);

        /// <summary>
        /// Indicates if a group can be added <see cref="bool"/>.
        /// </summary>
        public virtual bool CanAddGroup => CanEditGroups && AddableGroupNames.Any();

        /// <summary>
        /// Indicates if the selected group can be removed <see cref="bool"/>.
        /// </summary>
        public virtual bool CanRemoveSelectedGroup => CanEditGroups && !string.IsNullOrEmpty(SelectedGroupName) && SelectedGroupName != "administrators";

        /// <summary>
        /// Indicates if a permission can be added <see cref="bool"/>.
        /// </summary>
        public virtual bool CanAddPermission => HasSetDBPermission;

        /// <summary>
        /// Indicates if a permission can be removed <see cref="bool"/>.
        /// </summary>
        public virtual bool CanRemovePermission => HasSetDBPermission && !string.IsNullOrEmpty(SelectedPermissionName) && SelectedPermissionName != "GetDB" && SelectedPermissionName != "SetDB";

        /// <summary>
        /// Indicates if an error for the permission name is shown <see cref="bool"/>.
        /// </summary>
        public virtual bool ShowPermissionNameError => !string.IsNullOrEmpty(PermissionNameError);

        /// <summary>
        /// Display name for the new name the user to use while editing to avoid imediate validation errors <see cref="String"/>.
        /// </summary>
        public string DisplayPermissionName { get; private set; }

        /// <summary>
        /// Indicates if the selected item's permission name is editable <see cref="bool"/>.
        /// </summary>
        public virtual bool CanEditPermissionName => IsNewPermission || ShowPermissionNameError;

        /// <summary>
        /// Error message the permissions name <see cref="String"/>.
        /// </summary>
        public string PermissionNameError
        {
            get => _permissionNameError;
            internal set
            {
                if (SetValue(ref _permissionNameError, value))
                {
                    OnPropertyChanged(nameof(ShowPermissionNameError));
                }
            }
        }

        /// <summary>
        /// Adds the selected permission to multiple users.
        /// </summary>
        public virtual async Task AddUserAsync()
        {
            if (!CanAddUser)
            {
                return;
            }

            var userNames = await this.ShowAddDialogAsync(Localize(nameof(ListBoxDialog_AddPermissionToUsersTitle)), Localize(nameof(ListBoxDialog_UsersCaption)),
                AddableUserNames.ToList());
            await AddSelectedPermissionToUsersAsync(userNames);
        }

        /// <summary>
        /// Removes the selected permission from the selected user.
        /// </summary>
        public virtual Task RemovePermissionFromSelectedUserAsync()
        {
            if (!CanRemoveSelectedUser)
            {
                return Task.CompletedTask;
            }

            // The lookup uses SelectedUserName, which is the display name; this can differ from a
            // user name only when groups are listed, and such users cannot be removed here.
            var user = Database.Users.FirstOrDefault(u => u.Name == SelectedUserName);
            if (user is null)
            {
                return Task.CompletedTask;
            }

            // store the old index
            var oldIndex = _userNames.IndexOf(SelectedUser);
            user.Permissions.Permission.Remove(SelectedPermissionName);
            UpdateUserPermissions();
            // If the removed user was last, the selection moves to the new last entry, or null
            // when the list is empty.
            var newSelectedUser = _userNames.ElementAtOrDefault(oldIndex) ?? _userNames.LastOrDefault();
            SelectedUser = newSelectedUser;
            return SetIsDirtyAsync();
        }

        /// <summary>
        /// Sets the comments for the selected permission.
        /// </summary>
        /// <param name="newComments">The new comments for the selected permission.</param>
        public virtual Task SetSelectedCommentsAsync(string newComments)
        {
            if (!CanEditComments)
            {
                return Task.CompletedTask;
            }

            if (SelectedPermission is null)
            {
                return Task.CompletedTask;
            }

            // Unchanged comments do not mark the page dirty.
            if (SelectedPermission.Comments == newComments)
            {
                return Task.CompletedTask;
            }

            SelectedPermission.Comments = newComments;

            return SetIsDirtyAsync();
        }

        /// <summary>
        /// Adds the selected permission to multiple groups.
        /// </summary>
        public virtual async Task AddGroupAsync()
        {
            if (!CanAddGroup)
            {
                return;
            }

            var groupNames = await this.ShowAddDialogAsync(Localize(nameof(ListBoxDialog_AddPermissionToGroupsTitle)), Localize(nameof(ListBoxDialog_GroupsCaption)),
                AddableGroupNames.ToList());
            await AddSelectedPermissionToGroupsAsync(groupNames);
        }

        /// <summary>
        /// Removes the selected permission from the selected group.
        /// </summary>
        public virtual Task RemovePermissionFromSelectedGroupAsync()
        {
            if (!CanRemoveSelectedGroup)
            {
                return Task.CompletedTask;
            }

            var group = Database.Groups.FirstOrDefault(g => g.Name == SelectedGroupName);
            if (group is null)
            {
                return Task.CompletedTask;
            }

            // GroupNames is queried again after the removal, so the same index selects the next
            // group, or the last one when the old index is past the end.
            var oldIndex = GroupNames.IndexOf(SelectedGroupName);
            group.Permissions.Permission.Remove(SelectedPermissionName);
            UpdateUserPermissions();
            var newSelectedGroup = GroupNames.ElementAtOrDefault(oldIndex) ?? GroupNames.LastOrDefault();
            SelectedGroupName = newSelectedGroup;
            return SetIsDirtyAsync();
        }

        internal InheritingPrincipal SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (SetValue(ref _selectedUser, value))
                {
                    OnPropertyChanged(nameof(SelectedUserName));
                    OnPropertyChanged(nameof(CanRemoveSelectedUser));
                }
            }
        }

        /// <inheritdoc/>
        protected override async Task RevertCoreAsync()
        {
            // Without read access nothing is reverted and the page keeps its current state.
            if (!HasGetDBPermission)
            {
                return;
            }

            await Database.RevertAsync();

            _selectedUser = null;
            // The selection is kept if the permission survived the revert; otherwise it moves to
            // the first permission, or null when none remain.
            SelectedPermissionName = PermissionNames.Contains(SelectedPermissionName) ? SelectedPermissionName : PermissionNames.FirstOrDefault();
            // Unsaved new permissions are gone after a revert, so their names are dropped.
            NewPermissionNames.Clear();
            PermissionNameError = string.Empty;
            UpdateUserPermissions();
            OnPropertyChanged(nameof(PermissionNames));
        }

        internal virtual Task AddPermissionAsync()
        {
            var newPermission = Database.NewPermission();
            NewPermissionNames.Add(newPermission.Name);
            // The new permission is selected before the event is raised so handlers see it as
            // current.
            SelectedPermissionName = newPermission.Name;
            PermissionAdded?.Invoke(this, EventArgs.Empty);
            return SetIsDirtyAsync();
        }

        internal virtual Task RemovePermissionAsync()
        {
            if (!CanRemovePermission)
            {
                return Task.CompletedTask;
            }

            // Taken before removal so the neighbor now in that position can be selected; if none
            // exists, Last is used, and CanRemovePermission leaves at least GetDB and SetDB in the
            // list.
            var oldIndex = PermissionNames.IndexOf(SelectedPermissionName);
            NewPermissionNames.Remove(SelectedPermissionName);
            Database.RemovePermission(SelectedPermissionName);
            SelectedPermissionName = PermissionNames.ElementAtOrDefault(oldIndex) ?? PermissionNames.Last();
            return SetIsDirtyAsync();
        }

        internal Task AddSelectedPermissionToUsersAsync(IEnumerable<string> selectedUserNames)
        {
            // An empty dialog result or an empty selection does nothing and does not mark the page
            // dirty.
            if (!selectedUserNames.Any() || string.IsNullOrEmpty(SelectedPermissionName))
            {
                return Task.CompletedTask;
            }

            foreach (var userName in selectedUserNames)
            {
                var user = Database.Users.FirstOrDefault(u => u.Name == userName);
                // Names not found in the database are skipped.
                user?.Permissions.Permission.Add(SelectedPermissionName);
            }

            UpdateUserPermissions();
            return SetIsDirtyAsync();
        }

        internal Task AddSelectedPermissionToGroupsAsync(IEnumerable<string> selectedGroupNames)
        {
            if (!selectedGroupNames.Any() || string.IsNullOrEmpty(SelectedPermissionName))
            {
                return Task.CompletedTask;
            }

            foreach (var groupName in selectedGroupNames)
            {
                var group = Database.Groups.FirstOrDefault(g => g.Name == groupName);
                group?.Permissions.Permission.Add(SelectedPermissionName);
            }

            UpdateUserPermissions();
            return SetIsDirtyAsync();
        }

        /// <summary>
        /// Renames the selected permission uses the new name.
        /// </summary>
        /// <param name="newName">The new name of the selected permission.</param>
        public virtual Task RenamePermissionAsync(string newName)
        {
            // Skip request to rename if nothing changed.
            var sameName = SelectedPermissionName.Equals(newName);
            // The same name is still processed while an error is shown, so typing back the
            // original name clears the error.
            if ((sameName && !ShowPermissionNameError) || !CanEditPermissionName)
            {
                return Task.CompletedTask;
            }

            PermissionNameError = string.Empty;
            DisplayPermissionName = string.Empty;
            // After the error is cleared, an unchanged name needs no rename.
            if (SelectedPermissionName.Equals(newName))
            {
                return Task.CompletedTask;
            }

            try
            {
                // Permission names are case-sensitive except on Windows.
                Database.RenamePermission(SelectedPermissionName, newName, isLinuxRT: !DeviceInformation.IsOperatingSystemWindows);
                // The new permission's entry follows the rename so it stays editable.
                NewPermissionNames.Remove(SelectedPermissionName);
                NewPermissionNames.Add(newName);
                SelectedPermissionName = newName;
                OnPropertyChanged(nameof(PermissionNames));
                return SetIsDirtyAsync();
            }
            catch (AuthenticatorDatabaseNameException e)
            {
                // On a rejected name the typed text is kept for display and the stored name is
                // left unchanged.
                DisplayPermissionName = newName;
                PermissionNameError = Localize(GetNameErrorMessage(e));
            }

            return Task.CompletedTask;
        }

        private IReadOnlyList<Permission2> Permissions
        {
            get => Database.Permissions;
        }

        private Permission2 SelectedPermission => Permissions?.FirstOrDefault(p => p.Name == SelectedPermissionName);

        /// <summary>
        /// Users who already hold the permission directly or through a group cannot be added again.
        /// </summary>
        private IEnumerable<string> AddableUserNames => Database.Users.Select(u => u.Name).Except(_userNames.Select(u => u.Name));

        private IEnumerable<string> AddableGroupNames => Database.Groups.Select(u => u.Name).Except(GroupNames);

        private void UpdateUserPermissions()
        {
            _userNames.Clear();
            var newPermissions = CreateUserPermissions();
            _userNames.AddRange(newPermissions);
        }

        private IEnumerable<InheritingPrincipal> CreateUserPermissions()
        {
            if (string.IsNullOrEmpty(SelectedPermissionName) || !HasGetDBPermission)
            {
                return Enumerable.Empty<InheritingPrincipal>();
            }

            return InheritingPrincipal.CreateSortedAggregateUsers(SelectedPermissionName, Database.Users, Database.Groups);
        }
    }
}
