// Stands in for Smart.Blazor's Window: a titled <div> with a close button, hidden until Open(), that reports when it closes.
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Smart.Blazor
{
    public class Window : BaseComponent
    {
        private bool _opened;

        /// <summary>Gets or sets the title.</summary>
        [Parameter]
        public string Label { get; set; }

        [Parameter]
        public bool Modal { get; set; }

        [Parameter]
        public bool DisableSnap { get; set; }

        [Parameter]
        public bool CloseOnMaskClick { get; set; }

        /// <summary>Gets or sets whether the window ignores the mouse; key presses still arrive.</summary>
        [Parameter]
        public bool Unfocusable { get; set; }

        /// <summary>Gets or sets the handler of key presses inside the window.</summary>
        [Parameter]
        public EventCallback<KeyboardEventArgs> OnKeyPress { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>Raised when an open window closes, by Close() or by the user's click on its close button.</summary>
        public event EventHandler Closed;

        public void Open()
        {
            if (!_opened)
            {
                _opened = true;
                RefreshState();
            }
        }

        public void Close()
        {
            if (_opened)
            {
                _opened = false;
                RefreshState();
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void RenderElement(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, AdditionalAttributes);
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", CssClass("smart-window"));
            builder.AddAttribute(4, "hidden", !_opened);
            if (Modal)
            {
                builder.AddAttribute(5, "role", "dialog");
                builder.AddAttribute(6, "aria-modal", "true");
            }
            if (Unfocusable)
            {
                builder.AddAttribute(7, "style", "pointer-events: none");
            }
            builder.AddAttribute(8, "onkeypress", OnKeyPress);
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "smart-window-header");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "smart-window-label");
            builder.AddContent(13, Label);
            builder.CloseElement();
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "smart-window-close-button");
            builder.AddAttribute(17, "aria-label", "Close");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create(this, Close));
            builder.AddContent(19, "\u00D7");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "smart-window-content");
            builder.AddContent(22, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
