/*
 * Shows the view model's navigation groups and items as a tree with at most one selected leaf, and
 * checks for unsaved changes before navigating. On initialization it takes the selected path and
 * initial item from the base-relative address and subscribes to PropertyChanged on every group and
 * item. When the tree is ready, it expands all nodes, marks the initial item's group active, and
 * then starts listening for selection changes. On a selection change it prompts about unsaved
 * changes on CurrentPageViewModel. It restores the old selection if the user cancels; otherwise it
 * runs the item's OnClick and moves the active-group class.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Smart.Blazor;
using NationalInstruments.WebConfiguration.ViewModel;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// A component used to display the navigation menu.
    /// </summary>
    public class NavigationMenu : ViewBase<NavigationMenuViewModel>
    {
        /// <summary>
        /// The identifier of the component.
        /// </summary>
        public const string Identifier = "NavigationMenu";

        /// <summary>
        /// A CSS class used to show that the current group is active.
        /// </summary>
        public const string ActiveGroupClass = "active-group";

        /// <summary>
        /// Bound to the tree's SelectedIndexes; it holds zero or one path string, matching the
        /// ZeroAndOne selection mode.
        /// </summary>
        private string[] _selectedIndexes = Array.Empty<string>();

        /// <summary>
        /// Captured during rendering and null until then; OnNavigationMenuReady and SetActiveGroup
        /// dereference it, so they must only run after the tree exists.
        /// </summary>
        private Tree _navigationMenu;
        /// <summary>
        /// Set in OnInitialized, then applied and cleared once, when the tree reports ready.
        /// </summary>
        private NavigationItemViewModel _initialSelectedItem;

        /// <summary>
        /// The page whose unsaved changes are checked before the menu navigates away.
        /// </summary>
        internal RevertiblePageViewModel CurrentPageViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the application's <see cref="NavigationManager"/>.
        /// </summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Used to set the current page's ViewModel based on the type.
        /// </summary>
        /// <remarks>
        /// It's assumed that PageType properly derives from BasePage and, therefore, has the
        /// single generic argument subsequently being used to retrieve the correct ViewModel.
        /// </remarks>
        /// <param name="pageType">The type of the current page to be loaded.</param>
        public void SetPageType(Type pageType)
        {
            // expectation is pageType derives from BasePage (can do nothing if it does not)
            // all pages are of type BasePage, so each will have a ViewModel object type
            // used to obtain the ViewModel
            if (pageType?.BaseType == null || !pageType.BaseType.IsGenericType)
            {
                // A null type or a non-generic base type leaves no page view model to check.
                CurrentPageViewModel = null;
            }
            else
            {
                // For a page deriving from BasePage<FooViewModel>, this yields FooViewModel, which
                // is resolved from the scoped services. A service that is not a
                // RevertiblePageViewModel becomes null through the as cast.
                var viewModelType = pageType.BaseType.GetGenericArguments().FirstOrDefault();
                if (viewModelType != null)
                {
                    CurrentPageViewModel = ScopedServices.GetService(viewModelType) as RevertiblePageViewModel;
                }
            }
        }

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The selection is derived from the current address, so a page opened directly by URL
            // starts with its menu item selected.
            var uri = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
            (_selectedIndexes, _initialSelectedItem) = NavigationMenuHelpers.GetSelectedIndexesFromAddress(uri, ViewModel);

            // Groups and items share one handler, which finds the tree node whose Id equals the
            // sender's identifier and refreshes it.
            foreach (var group in ViewModel.Groups)
            {
                group.PropertyChanged += OnMenuItemPropertyChanged;
                foreach (var item in group.Items)
                {
                    item.PropertyChanged += OnMenuItemPropertyChanged;
                }
            }
        }

        private void OnNavigationMenuReady(Tree menu)
        {
            // Expands every group so all items are visible.
            _navigationMenu.ExpandAll();
            if (_initialSelectedItem != null)
            {
                // Clearing the item afterwards makes the initial active group apply only once.
                SetActiveGroup(_initialSelectedItem);
                _initialSelectedItem = null;
            }

            // Subscribed only after the initial state is applied, so only later selection changes
            // reach the handler.
            menu.Changed += OnNavigationMenuSelectionChanged;
        }

        internal async void OnNavigationMenuSelectionChanged(object sender, TreeChangedEventArgs e)
        {
            var selectedPath = e.SelectedIndexes.FirstOrDefault();
            // Reselecting the current path returns early, as does going from nothing selected to
            // nothing selected.
            if (selectedPath == _selectedIndexes?.FirstOrDefault())
            {
                //it was already on this page, no need to re-nav
                return;
            }
            var selectedItem = ViewModel.GetItemViewModelFromPathString(selectedPath);
            // A false result means the user chose to stay on the page. Assigning a new array
            // rebinds SelectedIndexes, so the tree moves its selection back to the previous path,
            // or to none.
            if (!await ViewModel.PromptForUnsavedChangesAsync(CurrentPageViewModel))
            {
                // user cancelled nav, restore selected indexes
                //looking at you blazor-bug / semantics / whatever :(
                //https://github.com/dotnet/aspnetcore/issues/13358
                _selectedIndexes = _selectedIndexes == null || _selectedIndexes.Length == 0 ? Array.Empty<string>() : new []{_selectedIndexes.First()}; 
                // The re-render goes through InvokeAsync because, after the await, this handler
                // may not be running on the renderer's context.
                InvokeAsync(() => StateHasChanged());
                return;
            }

            // The new path is recorded before navigation so a later event for the same path is
            // treated as a no-op.
            _selectedIndexes = selectedPath == null ? Array.Empty<string>() : new[] { selectedPath };
            // A null item, from a deselection or an unmatched path, skips navigation.
            selectedItem?.OnClick(NavigationManager, ViewModel);

            SetActiveGroup(selectedItem);
        }

        private async void OnMenuItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The identifier comes from a NavigationItemViewModel sender; any other sender gives
            // null.
            string identifier = (sender as NavigationItemViewModel)?.Identifier;

            await InvokeAsync(() =>
            {
                // Searches each group's children followed by the group itself, so the identifier
                // can match either an item or a group; only the first match is refreshed.
                BaseComponent control = _navigationMenu.Children.OfType<TreeItemsGroup>().SelectMany(x => x.Children.Append(x)).FirstOrDefault(x => x.Id == identifier);
                control?.RefreshState();
            });
        }

        private void SetActiveGroup(NavigationItemViewModel selectedItem)
        {
            // Each direct child of the tree is cast to TreeItemsGroup, matching the structure
            // built in BuildRenderTree.
            foreach (TreeItemsGroup group in _navigationMenu.Children)
            {
                // A group counts as active when one of its child items has the selected item's
                // identifier; every other group loses the class.
                bool isActiveGroup = group.Children.Any(item => item.Id == selectedItem?.Identifier);
                if (isActiveGroup)
                {
                    group.AddClass(ActiveGroupClass);
                }
                else
                {
                    group.RemoveClass(ActiveGroupClass);
                }
            }
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "navbar");
            builder.AddMarkupContent(2, "\r\n    ");
            builder.OpenComponent<Tree>(3);
            builder.AddAttribute(4, "Id", Identifier);
            builder.AddAttribute(5, "Class", "navigation-tree");
            // Passing the field means that reassigning it and re-rendering pushes the selection
            // back into the tree.
            builder.AddAttribute(6, "SelectedIndexes", _selectedIndexes);
            builder.AddAttribute(7, "SelectionMode", TreeSelectionMode.ZeroAndOne);
            builder.AddAttribute(8, "SelectionTarget", TreeSelectionTarget.Leaf);
            builder.AddAttribute(9, "ToggleMode", TreeToggleMode.Click);
            // OnReady hands over the tree once it is ready, which triggers the one-time expand and
            // initial active-group setup.
            builder.AddAttribute(10, "OnReady", new Action<Tree>(OnNavigationMenuReady));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(treeContent =>
            {
                treeContent.AddMarkupContent(12, "\r\n");
                // Group and item Identifiers become component Ids, which OnMenuItemPropertyChanged
                // and SetActiveGroup match against.
                foreach (var navigationItemGroup in ViewModel.Groups)
                {
                    treeContent.AddContent(13, "            ");
                    treeContent.OpenComponent<TreeItemsGroup>(14);
                    treeContent.AddAttribute(15, "Id", navigationItemGroup.Identifier);
                    treeContent.AddAttribute(16, "ChildContent", (RenderFragment)(groupContent =>
                    {
                        groupContent.AddMarkupContent(17, "\r\n                ");
                        groupContent.AddContent(18, navigationItemGroup.DisplayName);
                        groupContent.AddMarkupContent(19, "\r\n");
                        foreach (var item in navigationItemGroup.Items)
                        {
                            groupContent.AddContent(20, "                    ");
                            groupContent.OpenComponent<TreeItem>(21);
                            groupContent.AddAttribute(22, "Id", item.Identifier);
                            groupContent.AddAttribute(23, "ChildContent", (RenderFragment)(itemContent =>
                            {
                                itemContent.AddMarkupContent(24, "\r\n                        ");
                                itemContent.AddContent(25, item.DisplayName);
                                itemContent.AddMarkupContent(26, "\r\n                    ");
                            }));
                            groupContent.CloseComponent();
                            groupContent.AddMarkupContent(27, "\r\n");
                        }
                        groupContent.AddContent(28, "            ");
                    }));
                    treeContent.CloseComponent();
                    treeContent.AddMarkupContent(29, "\r\n");
                }
                treeContent.AddContent(30, "    ");
            }));
            // Fills _navigationMenu, which the ready, refresh and active-group code rely on.
            builder.AddComponentReferenceCapture(31, value => _navigationMenu = (Tree)value);
            builder.CloseComponent();
            builder.AddMarkupContent(32, "\r\n");
            builder.CloseElement();
        }
    }
}
