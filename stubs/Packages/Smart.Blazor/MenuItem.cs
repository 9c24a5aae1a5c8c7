// Stands in for Smart.Blazor's MenuItem: a clickable <li> whose clicks its Menu reports.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Smart.Blazor
{
    public class MenuItem : BaseComponent
    {
        [CascadingParameter]
        internal Menu Menu { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private void OnClick() => Menu.OnItemClicked(this);

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", CssClass("smart-menu-item"));
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, OnClick));
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }
}
