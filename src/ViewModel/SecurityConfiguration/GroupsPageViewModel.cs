using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;

namespace NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration
{
	/// <summary>
	/// View model for groups page.
	/// </summary>
	public class GroupsPageViewModel : SecurityPageViewModelBase
	{
		private Group3 _selectedGroup = null;
		private string _selectedUserName = null;
		private string _selectedPermissionName = null;

		/// <summary>
		/// The page address to be used in navigation.
		/// </summary>
		public const string Address = "groups";

		/// <summary>
		/// Initializes a new instance of the <see cref="GroupsPageViewModel"/> class.
		/// </summary>
		/// <param name="serviceProvider">The container for the local service.</param>
		/// <param name="dialogProvider"><see cref="DialogViewModelProvider"/> used to show dialogs from this page.</param>
		public GroupsPageViewModel(SecurityConfigurationServiceProvider serviceProvider, DialogViewModelProvider dialogProvider)
			: base(serviceProvider, dialogProvider)
		{
		}

		/// <inheritdoc />
		public override string PageAddress
		{
			get { return Address; }
		}

		/// <inheritdoc />
		public override string NavigationMenuDisplayName
		{
			get { return Localize("GroupsPage_Title"); }
		}
		#region Groups

		/// <summary>
		/// Gets the names of all groups.
		/// </summary>
		public virtual IEnumerable<string> GroupNames
		{
			get { return Groups?.Select(item => item.Name) ?? Enumerable.Empty<string>(); }
		}

		internal Group3 SelectedGroup
		{
			get { return _selectedGroup; }
			set
			{
				// Changing the group resets the user and permission selections and raises every
				// dependent property, since lists and rights depend on the group.
				if (SetValue(ref _selectedGroup, value))
				{
					OnPropertyChanged(nameof(SelectedGroupName));

					OnPropertyChanged(nameof(UserNames));
					SelectedUserName = null;
					OnPropertyChanged(nameof(CanEditUsers));
					OnPropertyChanged(nameof(CanAddUser));
					OnPropertyChanged(nameof(CanRemoveUser));

					OnPropertyChanged(nameof(PermissionNames));
					SelectedPermissionName = null;
					OnPropertyChanged(nameof(CanEditPermissions));
					OnPropertyChanged(nameof(CanAddPermission));
				}
			}
		}

		/// <summary>
		/// Gets the name of the selected group.
		/// </summary>
		public virtual string SelectedGroupName
		{
			get { return SelectedGroup?.Name ?? string.Empty; }
		}

		/// <summary>
		/// Selects group by name.
		/// </summary>
		/// <param name="name">The name of the group.</param>
		public virtual void SelectGroupByName(string name)
		{
			var group = Groups
				.FirstOrDefault(g => g.Name == name);

			// Falls back to the first group when the name is not found, for example after a revert
			// removed it; this is null when there are no groups.
			SelectedGroup = group ?? Groups.FirstOrDefault();
		}
		#endregion
		#region Users

		/// <summary>
		/// Gets the user names of the selected group.
		/// </summary>
		public virtual IEnumerable<string> UserNames
		{
			get { return SelectedGroup == null ? Enumerable.Empty<string>() : SelectedGroup.Users.User; }
		}

		/// <summary>
		/// Gets or sets the selected user name.
		/// </summary>
		/// <seealso cref="SelectedGroup"/>
		/// <seealso cref="UserNames"/>
		public virtual string SelectedUserName
		{
			get { return _selectedUserName; }
			internal set
			{
				if (SetValue(ref _selectedUserName, value))
				{
					OnPropertyChanged(nameof(CanRemoveUser));
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this user can set (add and remove) users on a group.
		/// </summary>
		public virtual bool CanEditUsers
		{
			// Users of the group with ID 3 can never be edited here.
			get { return HasSetDBPermission && SelectedGroup != null && SelectedGroup.ID != 3; }
		}

		/// <summary>
		/// Gets a value indicating whether user can add user.
		/// </summary>
		public virtual bool CanAddUser
		{
			get { return CanEditUsers && AddableUsers.Any(); }
		}

		/// <summary>
		/// Gets a value indicating whether user can remove user.
		/// </summary>
		public virtual bool CanRemoveUser
		{
			// The user "admin" cannot be removed from the group with ID 0.
			get { return CanEditUsers && !string.IsNullOrEmpty(SelectedUserName) && (SelectedGroup.ID != 0 || SelectedUserName != "admin"); }
		}

		/// <summary>
		/// Adds a user to a group.
		/// </summary>
		public virtual async Task AddUserAsync()
		{
			if (!CanAddUser)
			{
				return;
			}

			var selectedNames = await ShowAddDialogAsync(
				Localize("ListBoxDialog_GroupsTitle"),
				Localize("ListBoxDialog_UsersCaption"),
				AddableUsers.ToList());

			await AddUsersToSelectedGroupAsync(selectedNames);
		}

		/// <summary>
		/// Removes a user from a group.
		/// </summary>
		public virtual Task RemoveUserAsync()
		{
			if (!CanRemoveUser)
			{
				return Task.CompletedTask;
			}

			// Keeps the selection near the same position: after removing the item at index 2, the
			// item now at 2 is selected, or the last one if the removed item was the end.
			var index = UserNames.IndexOf(SelectedUserName);
			SelectedGroup.Users.User.Remove(SelectedUserName);
			var newSelection = UserNames.ElementAtOrDefault(index) ?? UserNames.LastOrDefault();
			SelectedUserName = newSelection;
			return SetIsDirtyAsync(isDirty: true);
		}

		internal async Task AddUsersToSelectedGroupAsync(IEnumerable<string> selectedUserNames)
		{
			// An empty dialog result or no selected group changes nothing, so the page stays
			// clean.
			if (!selectedUserNames.Any() || SelectedGroup == null)
			{
				return;
			}

			SelectedGroup.Users.User.AddRange(selectedUserNames);
			await SetIsDirtyAsync(isDirty: true);
		}
		#endregion

		#region Permissions
		/// <summary>
		/// Gets the permission names associated with the selected group.
		/// </summary>
		/// <seealso cref="SelectedGroup"/>
		public virtual IEnumerable<string> PermissionNames
		{
			get { return SelectedGroup == null ? Enumerable.Empty<string>() : SelectedGroup.Permissions.Permission; }
		}

		/// <summary>
		/// Gets or sets the selected permission name.
		/// </summary>
		/// <seealso cref="SelectedGroup"/>
		/// <seealso cref="PermissionNames"/>
		public virtual string SelectedPermissionName
		{
			get { return _selectedPermissionName; }
			set
			{
				if (SetValue(ref _selectedPermissionName, value))
				{
					OnPropertyChanged(nameof(CanRemovePermission));
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the user can edit permissions.
		/// </summary>
		public virtual bool CanEditPermissions
		{
			// Permissions of the group with ID 0 can never be edited here.
			get { return HasSetDBPermission && SelectedGroup != null && SelectedGroup.ID != 0; }
		}

		/// <summary>
		/// Gets a value indicating whether the user can add permission.
		/// </summary>
		public virtual bool CanAddPermission
		{
			get { return CanEditPermissions && AddablePermissions.Any(); }
		}

		/// <summary>
		/// Gets a value indicating whether the user can remove permission.
		/// </summary>
		public virtual bool CanRemovePermission
		{
			get { return CanEditPermissions && !string.IsNullOrEmpty(SelectedPermissionName); }
		}

		/// <summary>
		/// Adds permission to group.
		/// </summary>
		public virtual async Task AddPermissionAsync()
		{
			if (!CanAddPermission)
			{
				return;
			}

			var selectedNames = await ShowAddDialogAsync(
				Localize("ListBoxDialog_PermissionsTitle"),
				Localize("ListBoxDialog_PermissionsCaption"),
				AddablePermissions.ToList());

			await AddPermissionsToSelectedGroupAsync(selectedNames);
		}

		/// <summary>
		/// Removes permission from a group.
		/// </summary>
		public virtual Task RemovePermissionAsync()
		{
			if (!CanRemovePermission)
			{
				return Task.CompletedTask;
			}

			var index = PermissionNames.IndexOf(SelectedPermissionName);
			SelectedGroup.Permissions.Permission.Remove(SelectedPermissionName);
			var newSelection = PermissionNames.ElementAtOrDefault(index) ?? PermissionNames.LastOrDefault();
			SelectedPermissionName = newSelection;
			return SetIsDirtyAsync(isDirty: true);
		}

		/// <inheritdoc />
		protected override async Task RevertCoreAsync()
		{
			if (HasGetDBPermission)
			{
				// Saves the name before reverting because the reload replaces the group objects;
				// reselecting by name rebinds to the fresh instance.
				var selectedGroupName = SelectedGroupName;

				await Database.RevertAsync();
				SelectGroupByName(selectedGroupName);
			}
		}
		#endregion

		internal async Task AddPermissionsToSelectedGroupAsync(IEnumerable<string> selectedPermissionNames)
		{
			if (!selectedPermissionNames.Any()
				|| SelectedGroup == null)
			{
				return;
			}

			SelectedGroup.Permissions.Permission.AddRange(selectedPermissionNames);
			await SetIsDirtyAsync(isDirty: true);
		}

		private IEnumerable<string> AddableUsers
		{
			// Lists only users not already in the group, so the add dialog never offers
			// duplicates.
			get { return Database.Users.Select(u => u.Name).Except(UserNames); }
		}

		private IEnumerable<string> AddablePermissions
		{
			get { return Database.Permissions.Select(p => p.Name).Except(PermissionNames); }
		}

		private IReadOnlyList<Group3> Groups
		{
			get { return Database.Groups; }
		}
	}
}
