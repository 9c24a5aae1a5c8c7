// Stands in for Smart.Blazor's CheckBox: a <label> holding a checkbox <input> and the label content.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Smart.Blazor
{
    public class CheckBox : BaseComponent
    {
        [Parameter]
        public bool Checked { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>Gets or sets the callback raised when the user checks the box.</summary>
        [Parameter]
        public EventCallback<Event> OnCheckValue { get; set; }

        /// <summary>Gets or sets the callback raised when the user unchecks the box.</summary>
        [Parameter]
        public EventCallback<Event> OnUncheckValue { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>Raised when the user toggles the box.</summary>
        public event EventHandler<CheckBoxChangedEventArgs> Changed;

        /// <summary>Re-renders the box, so its label content runs again.</summary>
        public new void StateHasChanged() => InvokeAsync(base.StateHasChanged);

        private Task OnChangeAsync(ChangeEventArgs args)
        {
            // The rendered state follows the input, so a parent that passes back its old value
            // puts the box back.
            Checked = (bool)args.Value;
            Changed?.Invoke(this, new CheckBoxChangedEventArgs(Checked));
            return (Checked ? OnCheckValue : OnUncheckValue).InvokeAsync(new Event());
        }

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", CssClass("smart-check-box"));
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            builder.AddAttribute(6, "checked", Checked);
            builder.AddAttribute(7, "disabled", Disabled);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeAsync));
            builder.AddElementReferenceCapture(9, element => Element = element);
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "smart-check-box-label");
            builder.AddContent(12, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
