// Stands in for Smart.Blazor's MenuItemsGroup: an <li> with a label and a nested <ul> of its items.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Smart.Blazor
{
    public class MenuItemsGroup : BaseComponent
    {
        [Parameter]
        public string Label { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", CssClass("smart-menu-items-group"));
            // The label takes keyboard focus, so CSS can show the items on :focus-within as well as on :hover.
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "smart-menu-items-group-label");
            builder.AddAttribute(6, "tabindex", "0");
            builder.AddContent(7, Label);
            builder.CloseElement();
            builder.OpenElement(8, "ul");
            builder.AddAttribute(9, "class", "smart-menu-items-group-items");
            builder.AddContent(10, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
