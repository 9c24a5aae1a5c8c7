// Part of the Smart.Blazor stand-in: the <input> shared by TextBox and PasswordTextBox.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Smart.Blazor
{
    /// <summary>
    /// A text <c>input</c> that reports every keystroke and shows <see cref="Value"/>.
    /// </summary>
    public abstract class TextInputBase : BaseComponent
    {
        private string _value;
        private bool _rendered;

        /// <summary>
        /// Gets or sets the shown text. The input's own edits update it; setting it from code
        /// re-renders the input.
        /// </summary>
        // Not an auto property: setting it from code has to re-render the input.
#pragma warning disable BL0007
        [Parameter]
        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                if (_rendered)
                {
                    RefreshState();
                }
            }
        }
#pragma warning restore BL0007

        [Parameter]
        public bool Readonly { get; set; }

        /// <summary>Gets or sets whether <see cref="BaseComponent.Focus"/> also selects the text.</summary>
        public bool SelectAllOnFocus { get; set; }

        protected override bool SelectOnFocus => SelectAllOnFocus;

        protected abstract string InputType { get; }

        protected abstract string ComponentClass { get; }

        /// <summary>Called on each keystroke with the whole text.</summary>
        protected abstract void OnChanging(string value);

        private void OnInput(ChangeEventArgs args)
        {
            _value = (string)args.Value;
            OnChanging(_value);
        }

        protected override void OnAfterRender(bool firstRender)
        {
            _rendered = true;
        }

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "type", InputType);
            builder.AddAttribute(3, "id", Id);
            builder.AddAttribute(4, "class", CssClass(ComponentClass));
            builder.AddAttribute(5, "value", Value);
            builder.AddAttribute(6, "readonly", Readonly);
            builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            builder.AddElementReferenceCapture(8, element => Element = element);
            builder.CloseElement();
        }
    }
}
