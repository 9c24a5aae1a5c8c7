// Stands in for Smart.Blazor's Button: a plain <button> that raises OnClick unless disabled or read-only.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Smart.Blazor
{
    public class Button : BaseComponent
    {
        [Parameter]
        public EventCallback<MouseEventArgs> OnClick { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>Gets or sets whether the button is read-only; it then acts as disabled.</summary>
        [Parameter]
        public bool Readonly { get; set; }

        /// <summary>Gets or sets whether the button is left out of keyboard focus.</summary>
        [Parameter]
        public bool Unfocusable { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private Task OnClickAsync(MouseEventArgs args) =>
            Disabled || Readonly ? Task.CompletedTask : OnClick.InvokeAsync(args);

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "type", "button");
            builder.AddAttribute(3, "id", Id);
            builder.AddAttribute(4, "class", CssClass("smart-button"));
            builder.AddAttribute(5, "disabled", Disabled || Readonly);
            builder.AddAttribute(6, "readonly", Readonly);
            if (Unfocusable)
            {
                builder.AddAttribute(7, "tabindex", "-1");
            }
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickAsync));
            builder.AddElementReferenceCapture(9, element => Element = element);
            builder.AddContent(10, ChildContent);
            builder.CloseElement();
        }
    }
}
