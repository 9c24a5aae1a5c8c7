/*
 * Renders a yes/no dialog inside a DialogWindow, taking its title, message and two button labels
 * from the view model and sending button clicks to the view model's OnClickYes and OnClickNo. Each
 * render captures references to both buttons and to the window. When the view model reports a
 * change to a button's text, OnViewModelPropertyChanged maps the property name to the captured
 * button and refreshes only that button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Smart.Blazor;
using NationalInstruments.WebConfiguration.ViewModel;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// A MessageBox similar to the .NET WinForms one.
    /// </summary>
    public class MessageBox : DialogBase<MessageBoxDialogViewModel>
    {
        /// <summary>
        /// The identifier for the <see cref="MessageBox"/>.
        /// </summary>
        public static readonly string Id = "ni-message-box";

        /// <summary>
        /// Element ids for the two buttons, the message paragraph and the content area, passed into
        /// the render tree below.
        /// </summary>
        internal static readonly string YesButtonId = "message-box-yes-button-id";
        internal static readonly string NoButtonId = "message-box-no-button-id";
        internal static readonly string MessageId = "message-box-message-id";
        internal static readonly string DialogContentId = "message-box-dialog-content";

        /// <summary>
        /// Set by the reference captures during rendering and still null before the first render,
        /// which the null-conditional refresh call tolerates.
        /// </summary>
        private Button _yesButton;
        private Button _noButton;

        /// <inheritdoc />
        protected override void OnViewModelPropertyChanged(string propertyName)
        {
            base.OnViewModelPropertyChanged(propertyName);

            // Property names other than the two button texts map to null, so the refresh is
            // skipped; for example, a Title change refreshes neither button here.
            var controlToRefresh = GetControlToRefresh(propertyName);
            controlToRefresh?.RefreshState();
        }

        private BaseComponent GetControlToRefresh(string propertyName)
        {
            // Matching on nameof keeps these cases tied to the view-model property names if those
            // properties are renamed.
            return propertyName switch
            {
                nameof(ViewModel.YesButtonText) => _yesButton,
                nameof(ViewModel.NoButtonText) => _noButton,
                _ => null
            };
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position so the Blazor diff can match frames
            // between renders, so each must stay a constant and must not be reused.
            builder.OpenComponent<DialogWindow>(0);
            builder.AddAttribute(1, "WindowId", Id);
            builder.AddAttribute(2, "Title", ViewModel.Title);
            builder.AddAttribute(3, "WindowClasses", "message-box-window");
            builder.AddAttribute(4, "DialogContentId", DialogContentId);
            // DialogContent and FooterContent are delegates that run when DialogWindow renders
            // them, so they read ViewModel values at that moment.
            builder.AddAttribute(5, "DialogContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(6, "\r\n        ");
                content.OpenElement(7, "p");
                content.AddAttribute(8, "id", MessageId);
                content.AddContent(9, ViewModel.Message);
                content.CloseElement();
                content.AddMarkupContent(10, "\r\n    ");
            }));
            builder.AddAttribute(11, "FooterContent", (RenderFragment)(footer =>
            {
                footer.AddMarkupContent(12, "\r\n        ");
                footer.OpenComponent<Button>(13);
                footer.AddAttribute(14, "Id", YesButtonId);
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after the view-model handler runs.
                footer.AddAttribute<MouseEventArgs>(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OnClickYes));
                footer.AddAttribute(16, "ChildContent", (RenderFragment)(buttonContent =>
                {
                    buttonContent.AddMarkupContent(17, "\r\n            ");
                    buttonContent.AddContent(18, ViewModel.YesButtonText);
                    buttonContent.AddMarkupContent(19, "\r\n        ");
                }));
                // The captured Yes button is what GetControlToRefresh returns for YesButtonText
                // changes.
                footer.AddComponentReferenceCapture(20, value => _yesButton = (Button)value);
                footer.CloseComponent();
                footer.AddMarkupContent(21, "\r\n        ");
                footer.OpenComponent<Button>(22);
                footer.AddAttribute(23, "Id", NoButtonId);
                footer.AddAttribute<MouseEventArgs>(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OnClickNo));
                footer.AddAttribute(25, "ChildContent", (RenderFragment)(buttonContent =>
                {
                    buttonContent.AddMarkupContent(26, "\r\n            ");
                    buttonContent.AddContent(27, ViewModel.NoButtonText);
                    buttonContent.AddMarkupContent(28, "\r\n        ");
                }));
                footer.AddComponentReferenceCapture(29, value => _noButton = (Button)value);
                footer.CloseComponent();
                footer.AddMarkupContent(30, "\r\n    ");
            }));
            // Stores the rendered window in the inherited DialogWindow property.
            builder.AddComponentReferenceCapture(31, value => DialogWindow = (DialogWindow)value);
            builder.CloseComponent();
        }
    }
}
