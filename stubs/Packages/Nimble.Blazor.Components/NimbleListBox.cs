// Stands in for the Nimble.Blazor.Components NimbleListBox: a multi-select <ul> of strings with count labels and a header.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Nimble.Blazor.Components
{
    /// <summary>
    /// A list of strings in which a click selects or unselects an item.
    /// </summary>
    public class NimbleListBox : ComponentBase
    {
        private readonly SortedSet<int> _selectedIndexes = new();

        [Parameter]
        public IReadOnlyList<string> Items { get; set; } = Array.Empty<string>();

        /// <summary>Gets or sets the format of the label above the list; {0} is the item count.</summary>
        [Parameter]
        public string ListCountLabelFormat { get; set; }

        /// <summary>Gets or sets the format of the label below the list; {0} is the selected count.</summary>
        [Parameter]
        public string CurrentlySelectedLabelFormat { get; set; }

        /// <summary>Gets or sets content shown above the list, next to the count label.</summary>
        [Parameter]
        public RenderFragment HeaderContent { get; set; }

        /// <summary>Raised when the user changes the selection and by SelectAll and SelectNone.</summary>
        public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;

        private int ItemCount => Items?.Count ?? 0;

        public void SelectAll() => SetSelection(Enumerable.Range(0, ItemCount), true);

        public void SelectNone() => SetSelection(Enumerable.Empty<int>(), true);

        /// <summary>Selects exactly the given items, without raising SelectedItemsChanged.</summary>
        public void SelectItems(int[] indexes) => SetSelection(indexes, false);

        private void Toggle(int index)
        {
            var indexes = new SortedSet<int>(_selectedIndexes);
            if (!indexes.Remove(index))
            {
                indexes.Add(index);
            }
            SetSelection(indexes, true);
        }

        private void SetSelection(IEnumerable<int> indexes, bool raiseEvent)
        {
            var selected = indexes.ToArray();
            _selectedIndexes.Clear();
            _selectedIndexes.UnionWith(selected);
            // Raised before the list renders again, so the header content renders with the new selection.
            if (raiseEvent)
            {
                SelectedItemsChanged?.Invoke(this, new SelectedItemsChangedEventArgs(selected));
            }
            InvokeAsync(StateHasChanged);
        }

        private static string FormatLabel(string format, int count) => format is null ? null : string.Format(format, count);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "nimble-list-box");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "nimble-list-box-header");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "nimble-list-box-count");
            builder.AddContent(6, FormatLabel(ListCountLabelFormat, ItemCount));
            builder.CloseElement();
            builder.AddContent(7, HeaderContent);
            builder.CloseElement();
            builder.OpenElement(8, "ul");
            builder.AddAttribute(9, "class", "nimble-list-box-items");
            for (var i = 0; i < ItemCount; i++)
            {
                var index = i;
                builder.OpenElement(10, "li");
                builder.AddAttribute(11, "class", _selectedIndexes.Contains(index) ? "nimble-list-box-item selected" : "nimble-list-box-item");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create(this, () => Toggle(index)));
                builder.AddContent(13, Items[index]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "nimble-list-box-selected-count");
            builder.AddContent(16, FormatLabel(CurrentlySelectedLabelFormat, _selectedIndexes.Count(i => i < ItemCount)));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    public class SelectedItemsChangedEventArgs : EventArgs
    {
        public SelectedItemsChangedEventArgs(IEnumerable<int> selectedIndexes) => SelectedIndexes = selectedIndexes;

        public IEnumerable<int> SelectedIndexes { get; }
    }
}
