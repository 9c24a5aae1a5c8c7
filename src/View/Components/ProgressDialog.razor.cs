/*
 * Renders a non-interactive DialogWindow with the view model's title, two sliding progress boxes,
 * a caption paragraph, and a localized Cancel button that is rendered disabled. Constants hold the
 * ids and CSS classes used in the markup. The rendered window is stored in the inherited
 * DialogWindow property.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Smart.Blazor;
using NationalInstruments.WebConfiguration.ViewModel;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// A generic ProgressDialog.
    /// </summary>
    public class ProgressDialog : DialogBase<ProgressDialogViewModel>
    {
        internal const string WindowId = "progress-dialog-window-id";
        internal const string CancelId = "progress-dialog-cancel";
        internal const string CaptionId = "progress-dialog-caption";
        internal const string SlidingBox1Class = "sliding-progress-box1";
        internal const string SlidingBox2Class = "sliding-progress-box2";
        internal const string DialogContentId = "progress-dialog-content";

        /// <summary>
        /// Looked up under the Dialog_Cancel key each time it is read, so each render uses the
        /// current localization.
        /// </summary>
        private string CancelButtonText { get => Localize("Dialog_Cancel"); }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DialogWindow>(0);
            builder.AddAttribute(1, "WindowClasses", "progress-dialog-window");
            builder.AddAttribute(2, "WindowId", WindowId);
            builder.AddAttribute(3, "Title", ViewModel.Title);
            // IsInteractive is false, which is passed on to DialogWindow for this progress-only
            // window.
            builder.AddAttribute(4, "IsInteractive", false);
            builder.AddAttribute(5, "DialogContentId", DialogContentId);
            builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(7, "\r\n        ");
                content.OpenElement(8, "div");
                content.AddMarkupContent(9, "\r\n            ");
                content.OpenElement(10, "div");
                // Both boxes share the base class, and each adds its own class so the two can be
                // styled separately.
                content.AddAttribute(11, "class", "sliding-progress-box " + SlidingBox1Class);
                content.CloseElement();
                content.AddMarkupContent(12, "\r\n            ");
                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "sliding-progress-box " + SlidingBox2Class);
                content.CloseElement();
                content.AddMarkupContent(15, "\r\n            ");
                content.OpenElement(16, "p");
                content.AddAttribute(17, "id", CaptionId);
                // The caption is read from the view model when the content fragment runs, so a
                // re-render shows the latest caption.
                content.AddContent(18, ViewModel.Caption);
                content.CloseElement();
                content.AddMarkupContent(19, "\r\n        ");
                content.CloseElement();
                content.AddMarkupContent(20, "\r\n    ");
            }));
            builder.AddAttribute(21, "FooterContent", (RenderFragment)(footer =>
            {
                footer.AddMarkupContent(22, "\r\n        ");
                footer.OpenComponent<Button>(23);
                footer.AddAttribute(24, "id", CancelId);
                // The button is always disabled and has no OnClick, so the dialog offers no way to
                // cancel from here.
                footer.AddAttribute(25, "Disabled", true);
                footer.AddAttribute(26, "ChildContent", (RenderFragment)(buttonContent =>
                {
                    buttonContent.AddMarkupContent(27, "\r\n            ");
                    buttonContent.AddContent(28, CancelButtonText);
                    buttonContent.AddMarkupContent(29, "\r\n        ");
                }));
                footer.CloseComponent();
                footer.AddMarkupContent(30, "\r\n    ");
            }));
            // Stores the rendered window in the inherited DialogWindow property.
            builder.AddComponentReferenceCapture(31, value => DialogWindow = (DialogWindow)value);
            builder.CloseComponent();
        }
    }
}
