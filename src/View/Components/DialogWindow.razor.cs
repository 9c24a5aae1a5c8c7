/*
 * Renders a modal dialog: a div with the ni-dialog-overlay class that holds a Smart.Blazor Window
 * whose body is split into a content area and a footer. Each area is filled from a caller-supplied
 * RenderFragment. BuildRenderTree forwards the parameters as attributes on the Window and passes
 * BuildWindowContent to it as the ChildContent fragment. After rendering, the Window instance is
 * captured into the Window property so callers can reach the live component.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Smart.Blazor;

namespace NationalInstruments.WebConfiguration.View.Components
{
    public class DialogWindow : ComponentBase
    {
        /// <summary>
        /// Always the first class on the window. WindowClasses starts as this value, and every
        /// accepted set puts it in front of the caller's classes.
        /// </summary>
        internal const string BaseDialogWindowClass = "dialog-window";

        /// <summary>
        ///     Window reference
        /// </summary>
        public Window Window { get; set; } = null!;

        /// <summary>
        ///     Title
        /// </summary>
        [Parameter]
        public string Title { get; set; } = string.Empty;

        /// <summary>
        ///     Custom dialog content
        /// </summary>
        [Parameter]
        public RenderFragment DialogContent { get; set; } = null!;

        /// <summary>
        ///     Footer content
        /// </summary>
        [Parameter]
        public RenderFragment FooterContent { get; set; } = null!;

        /// <summary>
        ///     Extra window CSS classes
        /// </summary>
        [Parameter]
        public string WindowClasses
        {
            get => _windowClasses;
            // Each set joins the constant base class with the new value, not with the previous
            // result. Setting "wide" twice still yields "dialog-window wide". A null or empty
            // value throws ArgumentException instead of resetting the classes to the base class.
            set
            {
                if (string.IsNullOrEmpty(value) || value == null)
                {
                    throw new ArgumentException("Window class cannot be null or empty string");
                }

                _windowClasses = string.Join(' ', BaseDialogWindowClass, value);
            }
        }

        /// <summary>
        ///     Shows whether the dialog window content responds to mouse events like clicks and drags.
        ///     Note: `false` does not stop OnKeyPress events through.
        /// </summary>
        [Parameter]
        public bool IsInteractive { get; set; } = true;

        /// <summary>
        ///     Window Id
        /// </summary>
        [Parameter]
        public string WindowId { get; set; } = null!;

        /// <summary>
        ///     DialogContent Id
        /// </summary>
        [Parameter]
        public string DialogContentId { get; set; } = BaseDialogContentId;

        /// <summary>
        ///     Handler for key presses on the dialog window
        /// </summary>
        [Parameter]
        public EventCallback<KeyboardEventArgs> OnKeyPress { get; set; }

        /// <summary>
        /// Static ids shared by every instance. DialogContentId defaults to the first one, while
        /// the footer div always uses the second.
        /// </summary>
        public static readonly string BaseDialogContentId = "dialog-content-id";
        public static readonly string FooterContentId = "footer-content-id";

        private string _windowClasses = BaseDialogWindowClass;

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ni-dialog-overlay");
            builder.AddMarkupContent(2, "\r\n    ");

            // The window is modal with snapping off, and CloseOnMaskClick is false, so clicking
            // the overlay does not dismiss it. Unfocusable is the inverse of IsInteractive.
            builder.OpenComponent<Window>(3);
            builder.AddAttribute(4, "class", WindowClasses);
            builder.AddAttribute(5, "id", WindowId);
            builder.AddAttribute(6, "DisableSnap", true);
            builder.AddAttribute(7, "Modal", true);
            builder.AddAttribute(8, "CloseOnMaskClick", false);
            builder.AddAttribute(9, "OnKeyPress", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
            builder.AddAttribute(10, "Unfocusable", !IsInteractive);
            builder.AddAttribute(11, "label", Title);
            // Sequence numbers continue from here into BuildWindowContent (13 to 31), and the
            // capture below resumes at 32. Each number must stay fixed for its frame so Blazor can
            // match frames between renders.
            builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildWindowContent);
            // Window stays null until this capture runs during rendering, so it cannot be used
            // before the first render.
            builder.AddComponentReferenceCapture(32, reference => Window = (Window)reference);
            builder.CloseComponent();

            builder.AddMarkupContent(33, "\r\n");
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the Window body: a dialog-content-wrapper div that holds the content div, with id
        /// DialogContentId and the DialogContent fragment, followed by the footer div, with id
        /// FooterContentId and the FooterContent fragment.
        /// </summary>
        private void BuildWindowContent(RenderTreeBuilder content)
        {
            content.AddMarkupContent(13, "\r\n        ");
            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "dialog-content-wrapper");
            content.AddMarkupContent(16, "\r\n            ");

            content.OpenElement(17, "div");
            content.AddAttribute(18, "id", DialogContentId);
            content.AddAttribute(19, "class", "dialog-content");
            content.AddMarkupContent(20, "\r\n                ");
            content.AddContent(21, DialogContent);
            content.AddMarkupContent(22, "\r\n            ");
            content.CloseElement();
            content.AddMarkupContent(23, "\r\n            ");

            content.OpenElement(24, "div");
            content.AddAttribute(25, "id", FooterContentId);
            content.AddAttribute(26, "class", "footer");
            content.AddMarkupContent(27, "\r\n                ");
            content.AddContent(28, FooterContent);
            content.AddMarkupContent(29, "\r\n            ");
            content.CloseElement();

            content.AddMarkupContent(30, "\r\n        ");
            content.CloseElement();
            content.AddMarkupContent(31, "\r\n    ");
        }
    }
}
