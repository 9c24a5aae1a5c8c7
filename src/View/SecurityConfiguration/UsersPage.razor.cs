/*
 * Code-behind of a users page routed at the root and at the view model's address. It localizes its
 * captions and sends each edit of the user-name box to the view model. After the view model raises
 * UserAdded, it focuses that box on the next render, with its text selected.
 */
using Microsoft.AspNetCore.Components;
using NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration;
using Smart.Blazor;
using System;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.View.SecurityConfiguration
{
    [Route("/")]
    [Route(UsersPageViewModel.Address)]
    public partial class UsersPage : ViewBase<UsersPageViewModel>
    {
        /// <summary>
        /// Set by UserAdded and cleared once the focus is given, so the box is focused after one
        /// render, not after every later one.
        /// </summary>
        private bool _focusUsernameBox;
        private TextBox _usernameBox;

        internal const string RevertButtonId = "security-page-revert-button";
        internal const string SaveButtonId = "security-page-save-button";
        internal const string ChangePasswordButtonId = "users-page-change-password-button";
        internal const string ErrorTextId = "users-page-error-text";

        public static string Identifier { get; } = nameof(UsersPage);
        private string Title => Localize("UsersPage_Title");

        private string RevertText => Localize("RevertButton_Caption");
        private string SaveText => Localize("SaveButton_Caption");
        private string UsernameLabel => Localize("UsersPage_UsernameLabel");
        private string CommentsLabel => Localize("SecurityPage_CommentsLabel");
        private string ChangePasswordText => Localize("UsersPage_ChangePasswordLabel");
        private string GroupsHeader => Localize("UsersPage_GroupsHeader");
        private string PermissionsHeader => Localize("UsersPage_PermissionsHeader");

        /// <summary>
        /// A new user's name box gets the focus once it has rendered, with its default name selected.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            // While the box is still null the flag stays set, so a later render gives the focus
            // instead.
            if (_focusUsernameBox && _usernameBox != null)
            {
                _focusUsernameBox = false;
                _usernameBox.SelectAllOnFocus = true;
                _usernameBox.Focus();
                _usernameBox.SelectAllOnFocus = false;
            }
        }

        protected override Task OnInitializedAsync()
        {
            ViewModel.UserAdded += ViewModel_UserAdded;
            return base.OnInitializedAsync();
        }

        private void OnUsernameReady(TextBox textBox)
        {
            // Each Changing event passes the new value to the view model; the handler does not
            // wait for the returned task.
            textBox.Changing += (sender, e) => ViewModel.SetNewUserNameAsync(e.Value);
        }

        private void ViewModel_UserAdded(object sender, EventArgs e)
        {
            _focusUsernameBox = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the handler added in OnInitializedAsync, so a later UserAdded no longer
            // reaches this page.
            ViewModel.UserAdded -= ViewModel_UserAdded;
            _usernameBox?.Dispose();
            base.Dispose(disposing);
        }
    }
}
