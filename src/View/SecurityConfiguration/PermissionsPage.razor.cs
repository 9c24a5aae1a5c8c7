/*
 * Code-behind for the permissions page at route "permissions", giving the markup localized
 * captions and element ids. When the view model raises PermissionAdded, a flag is set so the next
 * render focuses the permission-name box with its text selected. Each change typed into that box
 * is passed to the view model's rename call. Disposal removes the view-model subscription and
 * disposes the box.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration;
using Smart.Blazor;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.View.SecurityConfiguration
{
    [Route("permissions")]
    public partial class PermissionsPage : ViewBase<PermissionsPageViewModel>
    {
        /// <summary>
        /// Set by ViewModel_PermissionAdd and cleared in OnAfterRender, so the focus happens once,
        /// after the render that shows the new permission.
        /// </summary>
        private bool _focusPermissionNameBox;
        private TextBox _permissionNameBox;

        internal const string RevertButtonId = "security-page-revert-button";
        internal const string SaveButtonId = "security-page-save-button";

        internal const string ErrorTextId = "permissions-page-error-text";

        public static string Identifier { get; } = nameof(PermissionsPage);
        private string Title => Localize("PermissionsPage_Title");

        private string RevertText => Localize("RevertButton_Caption");
        private string SaveText => Localize("SaveButton_Caption");
        private string PermissionNameLabel => Localize("PermissionsPage_PermissionNameLabel");
        private string CommentsLabel => Localize("SecurityPage_CommentsLabel");
        private string UsersHeader => Localize("PermissionsPage_UsersHeader");
        private string GroupsHeader => Localize("PermissionsPage_GroupsHeader");

        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            if (_focusPermissionNameBox)
            {
                _focusPermissionNameBox = false;
                // Select-all is switched on only around this Focus call, so a new permission's
                // name is fully selected but later focusing keeps normal behavior.
                _permissionNameBox.SelectAllOnFocus = true;
                _permissionNameBox.Focus();
                _permissionNameBox.SelectAllOnFocus = false;
            }
        }

        protected override Task OnInitializedAsync()
        {
            ViewModel.PermissionAdded += ViewModel_PermissionAdd;
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Subscribes to Changing on the supplied box so edits reach the view model.
        /// </summary>
        private void OnPermissionNameReady(TextBox textBox)
        {
            textBox.Changing += OnPermissionNameChanging;
        }

        internal void OnPermissionNameChanging(object sender, TextBoxChangingEventArgs e)
        {
            // Passes the new text from each Changing event to the view model's rename.
            ViewModel.RenamePermissionAsync(e.Value);
        }

        internal void ViewModel_PermissionAdd(object sender, EventArgs e)
        {
            _focusPermissionNameBox = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching here stops the view model from calling back into this page after disposal.
            ViewModel.PermissionAdded -= ViewModel_PermissionAdd;
            _permissionNameBox?.Dispose();
            base.Dispose(disposing);
        }
    }
}
