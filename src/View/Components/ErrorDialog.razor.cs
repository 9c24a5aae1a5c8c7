/*
 * Shows an error as a modal DialogWindow. The window title and the caption paragraph come from the
 * inherited ErrorDialogViewModel, and the footer holds one button labelled with the localized
 * ErrorDialog_Close text. Both that button and the Enter key call the inherited Close. The
 * rendered DialogWindow instance is stored in the inherited DialogWindow property.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Smart.Blazor;

namespace NationalInstruments.WebConfiguration.View.Components
{
    public class ErrorDialog : DialogBase<ViewModel.ErrorDialogViewModel>
    {
        /// <summary>
        /// Fixed ids passed to the window and its elements so the dialog, caption and close button
        /// can be found in the page. DialogContentId replaces the default content id of
        /// DialogWindow.
        /// </summary>
        internal static readonly string DialogContentId = "error-dialog-content";
        public static readonly string WindowId = "error-dialog-window-id";
        public static readonly string CloseId = "error-dialog-close";
        public static readonly string CaptionId = "error-dialog-caption";

        /// <summary>
        /// Looked up through the inherited Localize with the ErrorDialog_Close key each time the
        /// footer renders.
        /// </summary>
        private string CloseButtonText => Localize("ErrorDialog_Close");

        /// <summary>
        /// Only a key equal to the inherited EnterKey value closes the dialog; any other key is
        /// ignored.
        /// </summary>
        private void OnKeyPress(KeyboardEventArgs args)
        {
            if (args.Key == EnterKey)
            {
                Close();
            }
        }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DialogWindow>(0);
            builder.AddAttribute(1, "WindowId", WindowId);
            builder.AddAttribute(2, "Title", ViewModel.Title);
            builder.AddAttribute(3, "OnKeyPress", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
            builder.AddAttribute(4, "DialogContentId", DialogContentId);
            builder.AddAttribute(5, "DialogContent", (RenderFragment)BuildDialogContent);
            // Sequence 12 follows the 6 to 11 used inside BuildDialogContent. The footer fragment
            // uses 13 to 21, and the capture uses 22.
            builder.AddAttribute(12, "FooterContent", (RenderFragment)BuildFooterContent);
            // Sets the inherited DialogWindow property once the child component has been created
            // during rendering.
            builder.AddComponentReferenceCapture(22, reference => DialogWindow = (DialogWindow)reference);
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder content)
        {
            content.AddMarkupContent(6, "\r\n        ");
            content.OpenElement(7, "p");
            content.AddAttribute(8, "id", CaptionId);
            content.AddAttribute(9, "class", "caption");
            // The caption is added as text content, so any markup in it is encoded rather than
            // interpreted.
            content.AddContent(10, ViewModel.Caption);
            content.CloseElement();
            content.AddMarkupContent(11, "\r\n    ");
        }

        private void BuildFooterContent(RenderTreeBuilder footer)
        {
            footer.AddMarkupContent(13, "\r\n        ");
            footer.OpenComponent<Button>(14);
            footer.AddAttribute(15, "id", CloseId);
            // The button click runs the same Close that the Enter key reaches through OnKeyPress.
            footer.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            footer.AddAttribute(17, "ChildContent", (RenderFragment)(buttonContent =>
            {
                buttonContent.AddMarkupContent(18, "\r\n            ");
                buttonContent.AddContent(19, CloseButtonText);
                buttonContent.AddMarkupContent(20, "\r\n        ");
            }));
            footer.CloseComponent();
            footer.AddMarkupContent(21, "\r\n    ");
        }
    }
}
