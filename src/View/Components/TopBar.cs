using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Newtonsoft.Json.Linq;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.ViewModel;
using Smart.Blazor;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// A component that provives the top menu bar on all pages of the web configuration application.
    /// </summary>
    public class TopBar : ViewBase<TopBarViewModel>
    {
        /// <summary>
        /// The ID of the TopBar session menu item.
        /// </summary>
        public const string SessionMenuItemId  = "top-bar-session-menu-item";

        /// <summary>
        /// The Id of the HelpTopicsGroup header element.
        /// </summary>
        public const string HelpGroupHeaderId = "help-header";

        /// <summary>
        /// The ID for the target name MenuItem element.
        /// </summary>
        public static readonly string TargetNameId = "top-bar-target-name";

        /// <summary>
        /// The ID for the session button MenuItem element.
        /// </summary>
        public static readonly string SessionButtonId = "top-bar-session-button";

        /// <summary>
        /// The ID for the help MenuItem element.
        /// </summary>
        public static readonly string HelpId = "top-bar-help";

        /// <summary>
        /// The ID of the DOM element that corresponds to the Menu Smart.Blazor.Menu component.
        /// </summary>
        public static readonly string MenuId = "top-bar-menu";

        /// <summary>
        /// The ID of the DOM element that corresponds to LoginDialog Component.
        /// </summary>
        public static readonly string SessionDialogId = "top-bar-session-dialog";

        /// <summary>
        /// Gets or sets an instance of the identity JavaScript interop from dependency injection.
        /// </summary>
        [Inject]
        private IJSRuntime JavaScriptRuntime { get; set; }

        /// <summary>
        /// Gets the ID of the DOM element that corresponds to TargetName Smart.Blazor.MenuItem component.
        /// </summary>
        public static readonly string TargetNameMenuItemId = "top-bar-target-name-menu-item";

        /// <summary>
        /// The ID of the JavaScript function that opens help link
        /// </summary>
        public static readonly string OpenLinkJavaScriptId = "open";

        /// <summary>
        /// The JavaScript argument that opens a link in a new tab
        /// </summary>
        public static readonly string OpenLinkInNewTabJavaScriptArgument = "_blank";

        /// <summary>
        /// The Id of the HelpTopicsGroup element.
        /// </summary>
        public static readonly string HelpGroupId = "navbar-howto";

        /// <summary>
        /// Assigned by reference capture during the first render, so they stay null until the
        /// component has rendered once.
        /// </summary>
        private MenuItem _sessionMenuItem;
        private MenuItem _targetNameMenuItem;
        private LoginDialog _loginDialog;

        /// <inheritdoc />
        protected override void OnViewModelPropertyChanged(string propertyName)
        {
            // The menu items render their own child content, so a property change refreshes only
            // the affected item instead of the whole bar.
            if (propertyName == nameof(ViewModel.IsUserLoggedIn))
            {
                _sessionMenuItem.RefreshState();
            }
            else if (propertyName == nameof(ViewModel.TargetName))
            {
                _targetNameMenuItem.RefreshState();
            }
        }

        private void OnMenuReady(Menu menu)
        {
            // Async lambda on an event, so exceptions from the click handling are not returned to
            // the menu.
            menu.ItemClicked += async (s, e) => await MenuItemClickedAsync(s, e);
        }

        /// <summary>
        /// Handles the event when a MenuItem component is clicked.
        /// Triggers corresponding actions based on the identifier of the clicked Menu Item.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The item clicked event arguments.</param>
        private Task MenuItemClickedAsync(object sender, MenuItemClickedEventArgs e)
        {
            var clickedItemId = GetClickedMenuItemId(e);
            return OnMenuItemClickedAsync(clickedItemId);
        }

        // Internal for testing purposes.
        internal async Task OnMenuItemClickedAsync(string clickedItemId)
        {
            // Help topics are checked first, so a help topic whose Identifier equals
            // SessionMenuItemId would open a link instead of toggling the session.
            var clickedHelpTopic = ViewModel.HelpTopics.FirstOrDefault(ht => ht.Identifier == clickedItemId);
            if (clickedHelpTopic != null)
            {
                await OpenHelpLinkInNewTabAsync(clickedHelpTopic);
            }
            else
            {
                switch (clickedItemId)
                {
                    // A constant is needed here because a switch case requires a compile-time
                    // value, which the static readonly IDs cannot provide.
                    case SessionMenuItemId:
                        if (ViewModel.IsUserLoggedIn)
                        {
                            await ViewModel.LogOutAsync();
                        }
                        else if (!ViewModel.IsUserLoggedIn)
                        {
                            _loginDialog.Open();
                        }

                        break;
                    default:
                        // Also reached for the target name item and the help header, since neither
                        // is handled above.
                        System.Console.WriteLine($"Could not find 'id' attribute on MenuItem.");
                        break;
                }
            }
        }

        private ValueTask OpenHelpLinkInNewTabAsync(HelpTopicViewModel helpTopic)
        {
            // Calls the browser's window.open with "_blank", so each help topic opens in a new
            // tab.
            return JavaScriptRuntime.InvokeVoidAsync(OpenLinkJavaScriptId, helpTopic.Address, OpenLinkInNewTabJavaScriptArgument);
        }

        private string GetClickedMenuItemId(MenuItemClickedEventArgs e)
        {
            JObject serializedItem = e.Item;
            var idJToken = serializedItem.SelectToken("id");
            // Returns null when the serialized item has no "id" property, which leads to the
            // default branch.
            return idJToken?.ToString();
        }

        private string HelpTopicsLabel => Localize("HelpTopics_Label");

        private string GetSessionActionLabel()
        {
            // Reads the login state at render time; the label changes only after the session item
            // is refreshed.
            var resourceKey = ViewModel.IsUserLoggedIn ? "TopBar_Logout" : "TopBar_Login";
            return Localize(resourceKey);
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "top-bar");
            builder.OpenComponent<Menu>(2);
            builder.AddAttribute(3, "Id", MenuId);
            // The click handler is attached only once the Smart menu reports it is ready.
            builder.AddAttribute(4, "OnReady", new Action<Menu>(OnMenuReady));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildMenuContent);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.OpenComponent<LoginDialog>(7);
            // LoginDialog sits outside the menu so that it can be opened from the session item's
            // click.
            builder.AddComponentReferenceCapture(8, value => _loginDialog = (LoginDialog)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildMenuContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MenuItem>(0);
            builder.AddAttribute(1, "Class", "no-hover");
            builder.AddAttribute(2, "Id", TargetNameMenuItemId);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "span");
                content.AddAttribute(1, "id", TargetNameId);
                content.AddContent(2, ViewModel.TargetName);
                content.CloseElement();
            }));
            builder.AddComponentReferenceCapture(4, value => _targetNameMenuItem = (MenuItem)value);
            builder.CloseComponent();

            builder.OpenComponent<MenuItem>(5);
            builder.AddAttribute(6, "Class", "right-separator");
            builder.AddAttribute(7, "Id", SessionMenuItemId);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "span");
                content.AddAttribute(1, "id", SessionButtonId);
                content.AddContent(2, GetSessionActionLabel());
                content.CloseElement();
            }));
            builder.AddComponentReferenceCapture(9, value => _sessionMenuItem = (MenuItem)value);
            builder.CloseComponent();

            builder.OpenComponent<MenuItemsGroup>(10);
            builder.AddAttribute(11, "Id", HelpGroupId);
            builder.AddAttribute(12, "Label", HelpTopicsLabel);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)BuildHelpTopicsContent);
            builder.CloseComponent();
        }

        private void BuildHelpTopicsContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", HelpId);
            builder.AddAttribute(2, "class", "ni-icon ni-icon-help");
            builder.CloseElement();

            builder.OpenComponent<MenuItem>(3);
            builder.AddAttribute(4, "class", "navbar-submenu-heading no-hover");
            builder.AddAttribute(5, "Id", HelpGroupHeaderId);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, HelpTopicsLabel)));
            builder.CloseComponent();

            // Every topic uses the same sequence numbers, so Blazor matches topics by position;
            // there is no key, so reordering the topics reuses existing items.
            foreach (var helpTopic in ViewModel.HelpTopics)
            {
                builder.OpenComponent<MenuItem>(7);
                builder.AddAttribute(8, "class", "navbar-submenu-item");
                builder.AddAttribute(9, "Id", helpTopic.Identifier);
                // Captures the loop variable, which is safe because foreach gives each iteration
                // its own variable.
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(0, helpTopic.DisplayName)));
                builder.CloseComponent();
            }
        }
    }
}
