// Stands in for Smart.Blazor's Tree: a <div> of item groups with one selected leaf, addressed by "group.item" paths.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Smart.Blazor
{
    public class Tree : BaseComponent
    {
        private string[] _selectedPaths = Array.Empty<string>();

        /// <summary>Gets or sets the selected paths ("groupIndex.itemIndex"); applied on every parameter set.</summary>
        [Parameter]
        public IEnumerable<string> SelectedIndexes { get; set; }

        [Parameter]
        public TreeSelectionMode SelectionMode { get; set; }

        [Parameter]
        public TreeSelectionTarget SelectionTarget { get; set; }

        [Parameter]
        public TreeToggleMode ToggleMode { get; set; }

        /// <summary>Gets or sets the action called once, after the first render.</summary>
        [Parameter]
        public Action<Tree> OnReady { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>Raised when the user clicks a leaf item.</summary>
        public event EventHandler<TreeChangedEventArgs> Changed;

        public void ExpandAll()
        {
            foreach (TreeItemsGroup group in Children)
            {
                group.Expand();
            }
        }

        internal bool IsSelected(string path) => _selectedPaths.Contains(path);

        internal void Select(string path)
        {
            _selectedPaths = new[] { path };
            StateHasChanged();
            Changed?.Invoke(this, new TreeChangedEventArgs(_selectedPaths));
        }

        protected override void OnParametersSet()
        {
            _selectedPaths = SelectedIndexes?.ToArray() ?? Array.Empty<string>();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                OnReady?.Invoke(this);
            }
        }

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", CssClass("smart-tree"));
            builder.OpenComponent<CascadingValue<Tree>>(4);
            builder.AddAttribute(5, "Value", this);
            builder.AddAttribute(6, "IsFixed", true);
            builder.AddAttribute(7, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
