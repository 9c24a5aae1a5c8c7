/*
 * Renders the page routed at "groups", which shows security groups, their member users and their
 * permissions through a GroupsPageViewModel. Rendering stops early with an error message when the
 * database cannot be reached, and otherwise when a login is required. If neither applies, the page
 * builds a two-column grid containing a Revert/Save button bar, a warning shown while there are
 * unsaved changes, a read-only list of groups, the selected group's name, and editable lists of
 * the group's users and permissions. The page keeps no state of its own: every value is read from
 * the view model on each render, and every click or selection goes back to it through an
 * EventCallback, after which Blazor re-renders the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Smart.Blazor;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration;

namespace NationalInstruments.WebConfiguration.View.SecurityConfiguration
{
    [Route("groups")]
    public class GroupsPage : ViewBase<GroupsPageViewModel>
    {
        /// <summary>
        /// DOM ids given to elements on this page; their values must not clash with other ids
        /// rendered at the same time.
        /// </summary>
        internal const string GroupsSelectionId = "groups-page-selection";
        internal const string GroupsListBoxId = "groups-page-groups-list-box";
        internal const string RevertButtonId = "security-page-revert-button";
        internal const string SaveButtonId = "security-page-save-button";

        private string Title => Localize("GroupsPage_Title");
        private string RevertText => Localize("RevertButton_Caption");
        private string SaveText => Localize("SaveButton_Caption");
        private string GroupNameLabel => Localize("GroupsPage_GroupNameLabel");
        private string UserHeader => Localize("GroupsPage_ContainsUserHeader");
        private string PermissionsHeader => Localize("GroupsPage_PermissionsHeader");

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The database check runs first, so if the database is unreachable and a login is also
            // required, only the connection error is shown.
            if (!ViewModel.IsDatabaseAccessible)
            {
                builder.AddContent(0, "    ");
                builder.OpenComponent<Components.ErrorMessage>(1);
                builder.AddAttribute(2, "Message", ViewModel.AuthenticationServerConnectionFailedMessage);
                builder.AddAttribute(3, "Header", ViewModel.AuthenticationServerConnectionFailedHeader);
                builder.CloseComponent();
                builder.AddMarkupContent(4, "\r\n");
                // Returning here skips the whole page body, so neither list is rendered while the
                // error is shown.
                return;
            }

            // Reached only when the database is accessible; again the return leaves only the error
            // message.
            if (ViewModel.LoginRequired)
            {
                builder.AddContent(5, "    ");
                builder.OpenComponent<Components.ErrorMessage>(6);
                builder.AddAttribute(7, "Message", ViewModel.LoginRequiredMessage);
                builder.AddAttribute(8, "Header", ViewModel.LoginRequiredHeader);
                builder.CloseComponent();
                builder.AddMarkupContent(9, "\r\n");
                return;
            }

            // From here the normal page is built; the numeric arguments are Blazor sequence
            // numbers and must stay unique and fixed per position for diffing to work.
            builder.AddMarkupContent(10, "\r\n");
            builder.OpenElement(11, "h1");
            builder.AddContent(12, Title);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n\r\n");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "securitypage-twocolumn-grid-container");
            builder.AddMarkupContent(16, "\r\n    ");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "securitypage-button-bar");
            builder.AddMarkupContent(19, "\r\n        ");
            builder.OpenComponent<Button>(20);
            builder.AddAttribute(21, "id", RevertButtonId);
            // Revert depends only on IsDirty, while Save uses the separate CanSave, so with
            // unsaved changes Revert can be enabled while Save is disabled.
            builder.AddAttribute(22, "Disabled", !ViewModel.IsDirty);
            // Using this as the receiver makes Blazor re-render the page after the returned task
            // completes, so the buttons and warning pick up the reverted state.
            builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.RevertWithPromptAsync));
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(25, "\r\n            ");
                label.AddContent(26, RevertText);
                label.AddMarkupContent(27, "\r\n        ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(28, "\r\n        ");
            builder.OpenComponent<Button>(29);
            builder.AddAttribute(30, "id", SaveButtonId);
            builder.AddAttribute(31, "Disabled", !ViewModel.CanSave);
            builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.SaveAsync));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(34, "\r\n            ");
                label.AddContent(35, SaveText);
                label.AddMarkupContent(36, "\r\n        ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n    ");

            // The wrapper div is rendered whether or not the warning appears, so only its contents
            // change when IsDirty switches.
            builder.OpenElement(39, "div");
            builder.AddMarkupContent(40, "\r\n");
            if (ViewModel.IsDirty)
            {
                builder.AddContent(41, "            ");
                builder.OpenComponent<UnsavedChangesWarning>(42);
                builder.CloseComponent();
                builder.AddMarkupContent(43, "\r\n");
            }
            builder.AddContent(44, "    ");
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n    ");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "id", GroupsSelectionId);
            builder.AddAttribute(48, "class", "securitypage-selection groupspage-selection");
            builder.AddMarkupContent(49, "\r\n        ");
            // The group list is read-only (CanEdit false), and a click passes the chosen name to
            // SelectGroupByName instead of setting a property.
            builder.OpenComponent<EditableListBox>(50);
            builder.AddAttribute(51, "Items", ViewModel.GroupNames);
            // SelectedItem is read back from the view model, so the highlighted group is whatever
            // SelectGroupByName left in SelectedGroupName.
            builder.AddAttribute(52, "SelectedItem", ViewModel.SelectedGroupName);
            builder.AddAttribute(53, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, ViewModel.SelectGroupByName));
            builder.AddAttribute(54, "CanEdit", false);
            builder.CloseComponent();
            builder.AddMarkupContent(55, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(56, "\r\n    ");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "labeled-box");
            builder.AddMarkupContent(59, "\r\n        ");
            builder.OpenElement(60, "label");
            builder.AddContent(61, GroupNameLabel);
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n        ");
            builder.OpenElement(63, "p");
            // SelectedGroupName is shown as plain text; a null value renders an empty paragraph.
            builder.AddContent(64, ViewModel.SelectedGroupName);
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n    ");

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "groupspage-users");
            builder.AddMarkupContent(69, "\r\n        ");
            // The users list gets its editing, add and remove flags from the view model on each
            // render, so for example CanAddUser false disables adding until a later render reports
            // true.
            builder.OpenComponent<EditableListBox>(70);
            builder.AddAttribute(71, "Header", UserHeader);
            builder.AddAttribute(72, "CanEdit", ViewModel.CanEditUsers);
            builder.AddAttribute(73, "Items", ViewModel.UserNames);
            builder.AddAttribute(74, "SelectedItem", ViewModel.SelectedUserName);
            // Unlike the group list, the selection here is written straight to the
            // SelectedUserName property.
            builder.AddAttribute(75, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, name => ViewModel.SelectedUserName = name));
            builder.AddAttribute(76, "CanAdd", ViewModel.CanAddUser);
            // This overload creates a parameterless callback, so AddUserAsync receives no
            // arguments and must work from the view model's own state, such as the selected group.
            builder.AddAttribute(77, "OnClickAdd", EventCallback.Factory.Create(this, ViewModel.AddUserAsync));
            builder.AddAttribute(78, "CanRemove", ViewModel.CanRemoveUser);
            builder.AddAttribute(79, "OnClickRemove", EventCallback.Factory.Create(this, ViewModel.RemoveUserAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(80, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n    ");

            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "groupspage-permissions");
            builder.AddMarkupContent(84, "\r\n        ");
            // Same wiring as the users list, using the permission properties and commands.
            builder.OpenComponent<EditableListBox>(85);
            builder.AddAttribute(86, "Header", PermissionsHeader);
            builder.AddAttribute(87, "CanEdit", ViewModel.CanEditPermissions);
            builder.AddAttribute(88, "Items", ViewModel.PermissionNames);
            builder.AddAttribute(89, "SelectedItem", ViewModel.SelectedPermissionName);
            // The selected permission is written straight to SelectedPermissionName, which then
            // supplies SelectedItem on the next render.
            builder.AddAttribute(90, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, name => ViewModel.SelectedPermissionName = name));
            builder.AddAttribute(91, "CanAdd", ViewModel.CanAddPermission);
            builder.AddAttribute(92, "OnClickAdd", EventCallback.Factory.Create(this, ViewModel.AddPermissionAsync));
            builder.AddAttribute(93, "CanRemove", ViewModel.CanRemovePermission);
            builder.AddAttribute(94, "OnClickRemove", EventCallback.Factory.Create(this, ViewModel.RemovePermissionAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(95, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(96, "\r\n");
            // Closes the two-column grid container that holds every section above.
            builder.CloseElement();
        }
    }
}
