// Stands in for Smart.Blazor's TreeItem: a selectable leaf <div>, hidden while its group is collapsed.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Smart.Blazor
{
    public class TreeItem : BaseComponent
    {
        [CascadingParameter]
        internal TreeItemsGroup Group { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private void Select() => Group.Tree.Select(Group.PathOf(this));

        protected override void OnInitialized() => Group.AddChild(this);

        protected override void Dispose(bool disposing) => Group.RemoveChild(this);

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            var selected = Group.Tree.IsSelected(Group.PathOf(this));
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", CssClass("smart-tree-item", selected ? "selected" : null));
            builder.AddAttribute(4, "hidden", !Group.Expanded);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create(this, Select));
            // A click on an item does not toggle its group.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }
    }
}
