// Stands in for Smart.Blazor's Menu: a <ul> of menu items that reports each item click.
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Newtonsoft.Json.Linq;

namespace Smart.Blazor
{
    public class Menu : BaseComponent
    {
        /// <summary>Gets or sets the action called once, after the first render.</summary>
        [Parameter]
        public Action<Menu> OnReady { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>Raised when the user clicks any item; the item is given as {"id": itemId}.</summary>
        public event EventHandler<MenuItemClickedEventArgs> ItemClicked;

        internal void OnItemClicked(MenuItem item) =>
            ItemClicked?.Invoke(this, new MenuItemClickedEventArgs(new JObject { ["id"] = item.Id }));

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                OnReady?.Invoke(this);
            }
        }

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", CssClass("smart-menu"));
            builder.OpenComponent<CascadingValue<Menu>>(4);
            builder.AddAttribute(5, "Value", this);
            builder.AddAttribute(6, "IsFixed", true);
            builder.AddAttribute(7, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
