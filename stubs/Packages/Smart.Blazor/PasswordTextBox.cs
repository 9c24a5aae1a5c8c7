// Stands in for Smart.Blazor's PasswordTextBox: a password <input> raising Changing on every keystroke.
using System;
using Microsoft.AspNetCore.Components;

namespace Smart.Blazor
{
    public class PasswordTextBox : TextInputBase
    {
        /// <summary>Gets or sets the action called once, after the first render.</summary>
        [Parameter]
        public Action<PasswordTextBox> OnReady { get; set; }

        /// <summary>Raised on every keystroke with the whole text.</summary>
        public event EventHandler<PasswordTextBoxChangingEventArgs> Changing;

        protected override string InputType => "password";

        protected override string ComponentClass => "smart-password-text-box";

        protected override void OnChanging(string value) => Changing?.Invoke(this, new PasswordTextBoxChangingEventArgs(value));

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
