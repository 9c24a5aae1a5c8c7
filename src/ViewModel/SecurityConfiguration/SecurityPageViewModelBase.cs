using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration
{
    /// <summary>
    /// Base class for the Security view models.
    /// </summary>
    public abstract class SecurityPageViewModelBase : RevertiblePageViewModel
    {
        #region Fields

        /// <summary>
        /// Snapshot of the logged-in user's permissions as last loaded or reverted. PrepareForSave
        /// compares the live permissions against it to decide whether saving will force a logout.
        /// </summary>
        private List<string> _persistedLoggedInUserPermissions = new List<string>();
        /// <summary>
        /// Starts true so that no access error is shown before the first load has finished.
        /// </summary>
        private bool _isDatabaseAccessible = true;

        #endregion

        #region Construction

        /// <summary>
        /// Sets the services required.
        /// </summary>
        /// <param name="serviceProvider">The <see cref="SecurityConfigurationServiceProvider"/> containing references to services.</param>
        /// <param name="dialogProvider">The <see cref="DialogViewModelProvider"/> to use to show dialogs.</param>
        protected SecurityPageViewModelBase(SecurityConfigurationServiceProvider serviceProvider, DialogViewModelProvider dialogProvider)
            : base(serviceProvider, dialogProvider)
        {
            // Pages reach the database and device information through these copies. After
            // construction they never go through the provider.
            Database = serviceProvider.Database;
            DeviceInformation = serviceProvider.DeviceInformation;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="IAuthenticatorDatabaseService"/> handling authentication database.
        /// </summary>
        protected IAuthenticatorDatabaseService Database { get; }
        /// <summary>
        /// Gets the <see cref="IDeviceInformationService"/> handling the retrieving of device information.
        /// </summary>
        protected IDeviceInformationService DeviceInformation { get; }
        /// <summary>
        /// Gets a value indicating whether or not the authenticator database cannot be accessed by the logged-in user.
        /// Display of an error message is encouraged when this property is <see langword="true"/> because any data loaded
        /// from the REST API is invalid and should not be shown.
        /// </summary>
        public bool IsDatabaseAccessible
        {
            get => _isDatabaseAccessible;
            protected set => SetValue(ref _isDatabaseAccessible, value);
        }

        /// <summary>
        /// Gets a value indicating whether or not the user has the appropriate permission
        /// set to allow the retrieval of the authentication database from the Authentication Service.
        /// </summary>
        protected virtual bool HasGetDBPermission => HasPermission("GetDB");
        /// <summary>
        /// Gets a value indicating whether or not the user has the appropriate permission
        /// set to upload the authentication database to the Authentication Service.
        /// </summary>
        protected virtual bool HasSetDBPermission => HasPermission("SetDB");
        /// <summary>
        /// Gets a value indicating whether or not login is required to perform the current operation.
        /// </summary>
        public virtual bool LoginRequired => !HasGetDBPermission;
        /// <summary>
        /// Gets the localized Login Required message to display to the user.
        /// </summary>
        public string LoginRequiredMessage => Localize("Security_LoginRequired_Message");
        /// <summary>
        /// Gets the localized Authentication Server connection failed message to display to the user.
        /// </summary>
        public string AuthenticationServerConnectionFailedMessage => Localize("Security_AuthenticationServiceConnectionFailed_Message");
        /// <summary>
        /// Gets the localized Authentication Server connection failed header to display to the user.
        /// </summary>
        public string AuthenticationServerConnectionFailedHeader => Localize("Security_AuthenticationServiceConnectionFailed_Header");

        #endregion

        #region OverrideRevertiblePageViewModel

        /// <inheritdoc />
        protected override void HandleException(Exception e)
        {
            // If we are loading, then don't show a dialog for an error gathering data.
            if (IsInitializing)
            {
                // During initialization no dialog is shown. A not-found error only marks the
                // database as inaccessible, and every other exception is dropped here.
                IsDatabaseAccessible = !(e is NIAuthNotFoundException);

                return;
            }

            (var errorHeader, var errorMessage) = e switch
            {
                NIAuthAccessForbiddenException authForbiddenEx => HandleAccessForbiddenException(authForbiddenEx.Operation),
                NIAuthNotFoundException => ("Security_AuthenticationServiceConnectionFailed_Header", "Security_AuthenticationServiceConnectionFailed_Message"),
                _ => ((string)null, (string)null)
            };
            // A null header means the exception is neither forbidden nor not-found, so the base
            // class handles it.
            if (errorHeader is null)
            {
                base.HandleException(e);
            }
            else
            {
                // Both values are resource keys, so they are localized only at display time.
                DialogViewModels.Error.Show(Localize(errorMessage), Localize(errorHeader));
            }
        }

        #endregion

        #region ProtectedMethods

        /// <summary>
        /// Wraps the list box dialog's ShowAsync() to take an additional parameter <paramref name="items"/>. This method
        /// displays a dialog with a title <paramref name="title"/>, a caption <paramref name="caption"/>, and with buttons.
        /// </summary>
        /// <param name="title">Title of the dialog shown.</param>
        /// <param name="caption">Caption of the dialog shown.</param>
        /// <param name="items">Available items shown in dialog.</param>
        /// <returns><see cref="Task{IEnumerable{T}}"/> representing the list of items selected by the user.</returns>
        internal async Task<IEnumerable<T>> ShowAddDialogAsync<T>(string title, string caption, IReadOnlyList<T> items)
            where T : class
        {
            var listDialogResult = DialogViewModels.ListBox;
            // Only OK returns the selection. Cancel or any other result yields an empty sequence,
            // never null.
            var showResult = await listDialogResult.ShowAsync(title, caption, items);
            switch (showResult)
            {
                case MessageBoxResult.Yes:
                    // OfType filters out any selected item that is not a T instead of throwing on
                    // a bad cast.
                    return listDialogResult.SelectedItems.OfType<T>();
                default:
                    return Enumerable.Empty<T>();
            }
        }

        #endregion

        #region SubclassOverrideRevertiblePageViewModel

        /// <inheritdoc />
        protected override void PrepareForSave()
        {
            // No more checks are required if we are already planning on forcing a logout
            if (ShowLogoutWarning || !IsUserLoggedIn)
            {
                // Once a logout warning is set it stays set, so later edits cannot clear it before
                // the save. A logged-out user has no permissions to compare.
                return;
            }

            // Returns an empty sequence when the user is not logged in or is missing from the
            // database. A user who was found earlier but is now missing therefore causes a
            // difference and sets the warning.
            var loggedInPermissions = GetLoggedInUserPermissions();
            // SequenceEqual depends on order, so the same permissions in a different group order
            // also raise the warning. For example, {"GetDB","SetDB"} against {"SetDB","GetDB"}
            // counts as changed.
            ShowLogoutWarning = !_persistedLoggedInUserPermissions.SequenceEqual(loggedInPermissions);
        }
        /// <inheritdoc/>
        protected override async Task<bool> SaveCoreAsync()
        {
            // The save is attempted only when the user can both read and write the database.
            // Returning false lets the base class treat the save as not performed.
            if (HasGetDBPermission && HasSetDBPermission)
            {
                await Database.SaveAsync();
                return true;
            }
            return false;
        }
        /// <inheritdoc />
        protected override void FinalizeRevertResult() => ResetLoggedInUserPermissions();

        #endregion

        #region ProtectedMethods

        /// <summary>
        /// Gets the <see cref="string"/> key corresponding to the exception's error name or empty <see cref="string"/>.
        /// </summary>
        /// <param name="exception"><see cref="AuthenticatorDatabaseNameException"/> exception with an error name.</param>
        /// <returns>A <see cref="string"/> key representing the name exception.</returns>
        protected string GetNameErrorMessage(AuthenticatorDatabaseNameException exception)
            => exception switch
            {
                EmptyNameException _ => "Security_EmptyNameError",
                IllegalNameException _ => "Security_IllegalNameError",
                DuplicateNameException _ => "Security_DuplicateNameError",
                _ => string.Empty
            };

        #endregion

        #region Helpers

        /// <summary>
        /// Returns resource keys, not text. Operations other than these four give (null, null), so
        /// the base handler receives them.
        /// </summary>
        private (string Header, string Message) HandleAccessForbiddenException(NIAuthOperation operation)
        {
            return operation switch
            {
                NIAuthOperation.Upload => ("UploadFailedTitle", "AuthenticationError_NoDatabaseSetPermission"),
                NIAuthOperation.SetUserPassword => ("UploadFailedTitle", "AuthenticationError_NoUserSetPermission"),
                NIAuthOperation.GetAuthTypes => ("UpdateFailedTitle", "AuthenticationError_NoGetPermission"),
                NIAuthOperation.Download => ("UpdateFailedTitle", "AuthenticationError_NoGetPermission"),
                _ => (null, null)
            };
        }
        private void ResetLoggedInUserPermissions()
        {
            // The list is cleared and refilled in place rather than replaced, so the field keeps
            // the same instance.
            _persistedLoggedInUserPermissions.Clear();
            // The result is materialized immediately. Otherwise the deferred query would be
            // re-evaluated against later database edits and the snapshot would never differ.
            _persistedLoggedInUserPermissions.AddRange(GetLoggedInUserPermissions());
        }
        private IEnumerable<string> GetLoggedInUserPermissions()
        {
            if (!IsUserLoggedIn)
            {
                return Enumerable.Empty<string>();
            }

            if (HasGetDBPermission)
            {
                // Get the logged-in user
                var loggedInUser = Database.Users.FirstOrDefault(u => u.Name.Equals(LoginService.UserName, StringComparison.InvariantCultureIgnoreCase));
                if (loggedInUser == null)
                {
                    return Enumerable.Empty<string>();
                }

                // Get the permissions from the groups the user is a part of
                var groupPermissions = Database.Groups.Where(g => g.Users.User.Contains(loggedInUser.Name)).SelectMany(g => g.Permissions.Permission);
                return groupPermissions.Concat(loggedInUser.Permissions.Permission).Distinct();
            }
            // Without GetDB permission the database cannot be read, so the permissions reported by
            // the login service are used instead.
            return LoginService.Permissions.Select(p => p.Name);
        }

        #endregion
    }
}
