/*
 * Renders a modal dialog in which the user types a new password twice, with the state held in a
 * ChangePasswordDialogViewModel. When each PasswordTextBox reports it is ready, a Changing handler
 * is attached to it, so every edit is sent on to the view model through SetNewPassword or
 * SetConfirmNewPassword. The OK button is enabled from ViewModel.CanSubmit, and both that button
 * and the Enter key call ViewModel.OnClickYes. When the window closes, both boxes are emptied
 * before the base class's close handling runs.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Smart.Blazor;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration;

namespace NationalInstruments.WebConfiguration.View.SecurityConfiguration
{
    public class ChangePasswordDialog : DialogBase<ChangePasswordDialogViewModel>
    {
        /// <summary>
        /// These strings are used as DOM ids, and the label "for" attributes point at NewPasswordId
        /// and ConfirmNewPasswordId, so each label and its text box must keep the same id.
        /// </summary>
        public static readonly string Id = "change-password-dialog";
        public static readonly string NewPasswordId = "new-password-text-box";
        public static readonly string ConfirmNewPasswordId = "confirm-new-password-text-box";
        public static readonly string DialogContentId = "change-password-dialog-content";

        /// <summary>
        /// Both are set by the reference captures in BuildDialogContent and stay null until the
        /// dialog has rendered once; OnWindowClosed and FocusComponent read them without a null
        /// check.
        /// </summary>
        private PasswordTextBox _newPasswordTextBox;
        private PasswordTextBox _confirmNewPasswordTextBox;

        private string Title => Localize("ChangePasswordDialog_Title");
        private string NewPasswordLabel => Localize("ChangePasswordDialog_NewPasswordLabel");
        private string ConfirmNewPasswordLabel => Localize("ChangePasswordDialog_ConfirmNewPasswordLabel");
        private string OkButtonLabel => Localize("Dialog_OK");
        private string CancelButtonLabel => Localize("Dialog_Cancel");

        /// <summary>
        /// Emptying the values first means a reopened dialog does not show the passwords typed last
        /// time.
        /// </summary>
        protected override void OnWindowClosed()
        {
            _newPasswordTextBox.Value = String.Empty;
            _confirmNewPasswordTextBox.Value = String.Empty;
            base.OnWindowClosed();
        }

        /// <summary>
        /// Gives the base class the new-password box as the component that takes focus.
        /// </summary>
        protected override BaseComponent FocusComponent => _newPasswordTextBox;

        /// <summary>
        /// EnterKey comes from the base class; any other key is ignored.
        /// </summary>
        private void OnKeyPress(KeyboardEventArgs args)
        {
            if (args.Key == EnterKey)
            {
                ViewModel.OnClickYes();
            }
        }

        /// <summary>
        /// Subscribing on OnReady rather than on submit means the view model receives the value
        /// after every change, so CanSubmit can follow the user's typing.
        /// </summary>
        private void OnNewPasswordReady(PasswordTextBox textBox)
        {
            textBox.Changing += OnNewPasswordChanging;
        }

        private void OnConfirmNewPasswordReady(PasswordTextBox textBox)
        {
            textBox.Changing += OnConfirmNewPasswordChanging;
        }

        /// <summary>
        /// Only e.Value is forwarded; the sender is not used.
        /// </summary>
        internal void OnNewPasswordChanging(object sender, PasswordTextBoxChangingEventArgs e)
        {
            ViewModel.SetNewPassword(e.Value);
        }

        internal void OnConfirmNewPasswordChanging(object sender, PasswordTextBoxChangingEventArgs e)
        {
            ViewModel.SetConfirmNewPassword(e.Value);
        }

        /// <summary>
        /// The root is a DialogWindow, and the body and footer are passed to it as render
        /// fragments. The numeric arguments are Blazor sequence numbers used for diffing, so each
        /// must stay unique and fixed for its position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Components.DialogWindow>(0);
            builder.AddAttribute(1, "WindowId", Id);
            builder.AddAttribute(2, "Title", Title);
            builder.AddAttribute(3, "OnKeyPress", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
            builder.AddAttribute(4, "DialogContentId", DialogContentId);
            builder.AddAttribute(5, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(27, "FooterContent", (RenderFragment)BuildFooterContent);
            // Stores the rendered window in the base class's DialogWindow property so the base
            // class can work with it after rendering.
            builder.AddComponentReferenceCapture(44, component => DialogWindow = (Components.DialogWindow)component);
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder content)
        {
            // The whitespace markup between elements only keeps the text layout in the emitted
            // HTML.
            content.AddMarkupContent(6, "\r\n        ");
            content.OpenElement(7, "label");
            content.AddAttribute(8, "class", "label");
            content.AddAttribute(9, "for", NewPasswordId);
            content.AddContent(10, NewPasswordLabel);
            content.CloseElement();
            content.AddMarkupContent(11, "\r\n        ");
            content.OpenComponent<PasswordTextBox>(12);
            // The cast to Action<PasswordTextBox> lets the method group be passed as the OnReady
            // parameter value.
            content.AddAttribute(13, "OnReady", (Action<PasswordTextBox>)OnNewPasswordReady);
            content.AddAttribute(14, "id", NewPasswordId);
            content.AddComponentReferenceCapture(15, component => _newPasswordTextBox = (PasswordTextBox)component);
            content.CloseComponent();
            content.AddMarkupContent(16, "\r\n        ");
            content.OpenElement(17, "label");
            content.AddAttribute(18, "class", "label");
            content.AddAttribute(19, "for", ConfirmNewPasswordId);
            content.AddContent(20, ConfirmNewPasswordLabel);
            content.CloseElement();
            content.AddMarkupContent(21, "\r\n        ");
            content.OpenComponent<PasswordTextBox>(22);
            content.AddAttribute(23, "OnReady", (Action<PasswordTextBox>)OnConfirmNewPasswordReady);
            content.AddAttribute(24, "id", ConfirmNewPasswordId);
            content.AddComponentReferenceCapture(25, component => _confirmNewPasswordTextBox = (PasswordTextBox)component);
            content.CloseComponent();
            content.AddMarkupContent(26, "\r\n    ");
        }

        private void BuildFooterContent(RenderTreeBuilder footer)
        {
            footer.AddMarkupContent(28, "\r\n        ");
            footer.OpenComponent<Button>(29);
            // Disabled is recomputed from CanSubmit on every render, so the button only changes
            // state when the dialog re-renders.
            footer.AddAttribute(30, "Disabled", !ViewModel.CanSubmit);
            // Creating the callback with this as receiver makes Blazor re-render this component
            // after OnClickYes runs.
            footer.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OnClickYes));
            footer.AddAttribute(32, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(33, "\r\n            ");
                label.AddContent(34, OkButtonLabel);
                label.AddMarkupContent(35, "\r\n        ");
            }));
            footer.CloseComponent();
            footer.AddMarkupContent(36, "\r\n        ");
            footer.OpenComponent<Button>(37);
            // Cancel calls Close directly and does not go through the view model.
            footer.AddAttribute(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            footer.AddAttribute(39, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(40, "\r\n            ");
                label.AddContent(41, CancelButtonLabel);
                label.AddMarkupContent(42, "\r\n        ");
            }));
            footer.CloseComponent();
            footer.AddMarkupContent(43, "\r\n    ");
        }
    }
}
