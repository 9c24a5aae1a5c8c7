// Stands in for Smart.Blazor's TextBox: a text <input> raising Changing on every keystroke.
using System;
using Microsoft.AspNetCore.Components;

namespace Smart.Blazor
{
    public class TextBox : TextInputBase
    {
        /// <summary>Gets or sets the action called once, after the first render.</summary>
        [Parameter]
        public Action<TextBox> OnReady { get; set; }

        /// <summary>Raised on every keystroke with the whole text.</summary>
        public event EventHandler<TextBoxChangingEventArgs> Changing;

        protected override string InputType => "text";

        protected override string ComponentClass => "smart-text-box";

        protected override void OnChanging(string value) => Changing?.Invoke(this, new TextBoxChangingEventArgs(value));

        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            if (firstRender)
            {
                OnReady?.Invoke(this);
            }
        }
    }
}
