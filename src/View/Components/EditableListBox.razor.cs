using Smart.Blazor;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// List box that keeps its own copy of the items and tracks selection through
    /// SelectionBehavior. It works in single or multiple selection mode, and each mode accepts only
    /// its own parameters.
    /// </summary>
    public class EditableListBox : ComponentBase
    {
        internal const string DisabledListClass = "editablelistbox-disabled";
        internal const string SelectedListItemClass = "editablelistbox-selected";

        private readonly List<string> _items = new List<string>();
        private SelectionBehavior _selectionBehavior;

        /// <summary>
        /// Allow the user to specify a specific box styling
        /// </summary>
        [Parameter]
        public string ContainerClass { get; set; }

        /// <summary>
        /// An action to perform when the add button is clicked
        /// </summary>
        [Parameter]
        public EventCallback OnClickAdd { get; set; }

        /// <summary>
        /// Text displayed at the top the list
        /// </summary>
        [Parameter]
        public string Header { get; set; } = string.Empty;

        /// <summary>
        /// Custom HTML that is rendered in the header of the EditableListBox
        /// </summary>
        [Parameter]
        public RenderFragment CustomHeaderContent { get; set; }

        /// <summary>
        /// Enables edit controls that allow the user to modify the system packages list.
        /// </summary>
        [Parameter]
        public bool CanEdit { get; set; } = true;

        /// <summary>
        /// Determines whether the Add button on the listbox is active
        /// </summary>
        [Parameter]
        public bool CanAdd { get; set; } = true;

        /// <summary>
        /// Determines whether the Remove button on the listbox is active
        /// </summary>
        [Parameter]
        public bool CanRemove { get; set; } = true;

        /// <summary>
        /// Determines whether the Add and Remove buttons on the listbox are enabled
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>
        /// Shows whether clicking one list item selects multiple items on the list.<br/>
        /// If this is <c>true</c>, the SelectedIndexes parameter should be bound instead of SelectedItem.
        /// </summary>
        [Parameter]
        public bool SupportMultipleSelection { get; set; }

        /// <summary>
        /// An action to perform when the remove button is clicked
        /// </summary>
        [Parameter]
        public EventCallback OnClickRemove { get; set; }

        /// <summary>
        /// The items in the editable list box 
        /// </summary>
        [Parameter]
        public IEnumerable<string> Items
        {
            get => _items;
            set
            {
                // The copy is replaced only when the contents differ, so a new enumerable with the
                // same strings keeps the existing list. A null value throws from SequenceEqual.
                if (!_items.SequenceEqual(value))
                {
                    _items.Clear();
                    _items.AddRange(value);
                }
            }
        }

        /// <summary>
        /// The currently selected item in the editable list box.
        /// </summary>
        [Parameter]
        public string SelectedItem { get; set; }

        /// <summary>
        /// A callback that is run whenever the SelectedItem property changes.
        /// </summary>
        [Parameter]
        public EventCallback<string> SelectedItemChanged { get; set; }

        /// <summary>
        /// The indexes of the currently selected items. This parameter works in
        /// multiple selection mode.
        /// </summary>
        [Parameter]
        public IEnumerable<int> SelectedIndexes { get; set; }

        /// <summary>
        /// A callback that is run whenever the SelectedIndexes property changes.<br/>
        /// This parameter works in multiple selection mode.
        /// </summary>
        [Parameter]
        public EventCallback<IEnumerable<int>> SelectedIndexesChanged { get; set; }

        /// <summary>
        /// A collection containing the selected items.
        /// </summary>
        public IEnumerable<string> SelectedItems => _selectionBehavior.SelectedIndexes.Select(i => _items[i]);

        /// <summary>
        /// The number of items in the editable list box.
        /// </summary>
        public int Count => _items.Count;

        private string EnableDisableClass => Disabled ? DisabledListClass : string.Empty;

        /// <inheritdoc/>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // Mixing single and multiple selection bindings throws, so a parent cannot drive both
            // at once.
            if (SupportMultipleSelection)
            {
                if (!string.IsNullOrEmpty(SelectedItem))
                {
                    throw new System.InvalidOperationException("Cannot set SelectedItem when in multiple-selection mode.");
                }
                if (SelectedItemChanged.HasDelegate)
                {
                    throw new System.InvalidOperationException("Cannot handle SelectedItemChanged when in multiple-selection mode.");
                }

                // Indexes outside 0..Count-1 are dropped, so a stale selection after items are
                // removed is ignored. SelectedIndexes must be non-null in this mode, or Where
                // throws.
                _selectionBehavior = new SelectionBehavior(SelectedIndexes.Where(i => i >= 0 && i < Count));
            }
            else
            {
                if (SelectedIndexes != null)
                {
                    throw new System.InvalidOperationException("Cannot set SelectedIndexes when in single-selection mode.");
                }
                if (SelectedIndexesChanged.HasDelegate)
                {
                    throw new System.InvalidOperationException("Cannot handle SelectedIndexesChanged when in single-selection mode.");
                }

                // A null or missing SelectedItem gives -1. Duplicate strings always resolve to
                // their first occurrence.
                int selectedIndex = _items.IndexOf(SelectedItem);
                _selectionBehavior = new SelectionBehavior(selectedIndex);
            }
        }

        private string GetItemText(int index) => _items[index];

        /// <summary>
        /// Gets a string containing the value for the class attribute on the item at
        /// the given index.
        /// </summary>
        private string GetItemClass(int index) =>
            _selectionBehavior.SelectedIndexes.Contains(index)
                ? SelectedListItemClass
                : string.Empty;

        /// <summary>
        /// The index is captured per item, so each li reports its own position when clicked.
        /// </summary>
        private EventCallback<MouseEventArgs> GetItemClickHandler(int index) =>
            new EventCallback<MouseEventArgs>(this, (System.Func<MouseEventArgs, Task>)((MouseEventArgs e) => OnItemClickAsync(index, e)));

        private Task OnItemClickAsync(int index, MouseEventArgs args)
        {
            // While Disabled, clicks change neither the selection nor the bound parameters.
            if (Disabled)
            {
                return Task.CompletedTask;
            }

            _selectionBehavior.OnItemClick(index, args);

            if (SupportMultipleSelection)
            {
                // A new list is made so the parent receives a snapshot, not the live selection
                // state.
                SelectedIndexes = _selectionBehavior.SelectedIndexes.ToList();
                return SelectedIndexesChanged.InvokeAsync(SelectedIndexes);
            }
            else
            {
                // The clicked item becomes SelectedItem whatever SelectionBehavior decided, so a
                // second click on it still reports that item.
                SelectedItem = _items[index];
                return SelectedItemChanged.InvokeAsync(SelectedItem);
            }
        }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // A null ContainerClass becomes an empty string in the concatenation, which leaves
            // only extra spaces in the class attribute.
            builder.AddAttribute(1, "class", "editablelistbox-container labeled-box " + ContainerClass + " " + EnableDisableClass);
            builder.AddMarkupContent(2, "\r\n    ");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "editablelistbox-header");
            builder.AddMarkupContent(5, "\r\n        ");
            builder.OpenElement(6, "label");
            builder.AddContent(7, Header);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n");

            if (CanEdit)
            {
                builder.AddContent(9, "            ");
                builder.OpenComponent<Button>(10);
                builder.AddAttribute(11, "Class", "listbox-edit-button");
                builder.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickAdd));
                // Add is disabled when either CanAdd is false or the whole box is Disabled.
                builder.AddAttribute(13, "Disabled", !CanAdd || Disabled);
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(addContent =>
                    addContent.AddMarkupContent(15, "\r\n                <div class=\"ni-icon add-icon\"></div>\r\n            ")));
                builder.CloseComponent();
                builder.AddMarkupContent(16, "\r\n            ");

                builder.OpenComponent<Button>(17);
                builder.AddAttribute(18, "Class", "listbox-edit-button");
                builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickRemove));
                builder.AddAttribute(20, "Disabled", !CanRemove || Disabled);
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(removeContent =>
                    removeContent.AddMarkupContent(22, "\r\n                <div class=\"ni-icon subtract-icon\"></div>\r\n            ")));
                builder.CloseComponent();
                builder.AddMarkupContent(23, "\r\n");
            }

            builder.AddContent(24, "        ");
            builder.AddContent(25, CustomHeaderContent);
            builder.AddMarkupContent(26, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n    ");

            builder.OpenElement(28, "ul");
            builder.AddMarkupContent(29, "\r\n");
            // Every li reuses sequence numbers 30 to 35. Items have no keys, so they are diffed by
            // position.
            for (int index = 0; index < Count; index++)
            {
                string itemText = GetItemText(index);
                builder.AddContent(30, "            ");
                builder.OpenElement(31, "li");
                builder.AddAttribute(32, "class", GetItemClass(index));
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetItemClickHandler(index)));
                builder.AddContent(34, itemText);
                builder.CloseElement();
                builder.AddMarkupContent(35, "\r\n");
            }
            builder.AddContent(36, "    ");
            builder.CloseElement();

            builder.AddMarkupContent(37, "\r\n");
            builder.CloseElement();
        }
    }
}
