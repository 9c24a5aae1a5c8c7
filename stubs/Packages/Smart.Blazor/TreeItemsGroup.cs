// Stands in for Smart.Blazor's TreeItemsGroup: a <div> holding the group label and its items; a click on it toggles the items.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Smart.Blazor
{
    public class TreeItemsGroup : BaseComponent
    {
        [CascadingParameter]
        internal Tree Tree { get; set; }

        /// <summary>Gets or sets the label text followed by the group's items.</summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        internal bool Expanded { get; private set; }

        internal void Expand()
        {
            Expanded = true;
            RefreshState();
        }

        internal string PathOf(TreeItem item) => $"{Tree.IndexOfChild(this)}.{IndexOfChild(item)}";

        private void Toggle() => Expanded = !Expanded;

        protected override void OnInitialized() => Tree.AddChild(this);

        protected override void Dispose(bool disposing) => Tree.RemoveChild(this);

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", CssClass("smart-tree-items-group", Expanded ? "expanded" : null));
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, Toggle));
            builder.OpenComponent<CascadingValue<TreeItemsGroup>>(5);
            builder.AddAttribute(6, "Value", this);
            builder.AddAttribute(7, "IsFixed", true);
            builder.AddAttribute(8, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
