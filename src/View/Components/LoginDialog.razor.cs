using Smart.Blazor;
using Microsoft.AspNetCore.Components.Web;
using NationalInstruments.WebConfiguration.ViewModel;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// Defines the Login dialog.
    /// </summary>
    public partial class LoginDialog : DialogBase<LoginDialogViewModel>
    {
        /// <summary>
        /// Id of dialog window.
        /// </summary>
        public static readonly string WindowId = "login-dialog-window-id";

        /// <summary>
        /// Id of username textbox.
        /// </summary>
        public static readonly string UsernameId = "login-dialog-username";

        /// <summary>
        /// Id of password textbox.
        /// </summary>
        public static readonly string PasswordId = "login-dialog-password";

        /// <summary>
        /// Id of Ok button.
        /// </summary>
        public static readonly string OkId = "login-dialog-ok";

        /// <summary>
        /// Id of Cancel button.
        /// </summary>
        public static readonly string CancelId = "login-dialog-cancel";

        /// <summary>
        /// Classes of the dialog window.
        /// </summary>
        public static readonly string WindowClasses = "login-dialog-window";

        /// <summary>
        /// Id of dialog content.
        /// </summary>
        public static readonly string DialogContentId = "login-dialog-content";

        /// <summary>
        /// Id of caption text.
        /// </summary>
        public static readonly string CaptionId = "login-dialog-caption";

        /// <summary>
        /// Class of Username and Password input.
        /// </summary>
        public static readonly string TextInputClass = "text-input";

        /// <summary>
        /// Class indicating there was a validation error.
        /// </summary>
        public static readonly string TextErrorClass = "error";

        private TextBox _usernameTextBox;

        private string UsernameLabel => Localize("LoginDialog_Username");

        private string PasswordLabel => Localize("LoginDialog_Password");

        private string OKButtonText => Localize("Dialog_OK");

        private string CancelButtonText => Localize("Dialog_Cancel");

        private string Caption => DetermineCaptionText();

        private string Title => Localize("LoginDialog_Title");

        /// <summary>
        /// For example, with ShowTextError set this yields "text-input error"; both inputs share it
        /// so they highlight together.
        /// </summary>
        private string TextClasses
        {
            get
            {
                var classes = TextInputClass;
                if (ViewModel.ShowTextError)
                {
                    classes += " " + TextErrorClass;
                }
                return classes;
            }
        }

        private void OnUsernameReady(TextBox textBox)
        {
            // Subscribing in OnReady ensures the handler attaches once the underlying control
            // exists.
            textBox.Changing += UsernameChanging;
        }

        private void OnPasswordReady(PasswordTextBox passwordTextBox)
        {
            passwordTextBox.Changing += PasswordChanging;
        }

        /// <summary>
        /// Each keystroke copies the text into the view model and clears the error highlight, so
        /// the error shows only until the user edits.
        /// </summary>
        private void UsernameChanging(object sender, TextBoxChangingEventArgs e)
        {
            ViewModel.Username = e.Value;
            OnTextValueChanged();
        }

        private void PasswordChanging(object sender, PasswordTextBoxChangingEventArgs e)
        {
            ViewModel.Password = e.Value;
            OnTextValueChanged();
        }

        /// <summary>
        /// Enter calls the login directly, bypassing the disabled state of the OK button driven by
        /// CanLogin.
        /// </summary>
        internal async Task OnKeyPressAsync(KeyboardEventArgs args)
        {
            if (args.Key == EnterKey)
            {
                await OnClickOKAsync();
            }
        }

        internal void OnTextValueChanged()
        {
            ViewModel.ShowTextError = false;
        }

        /// <summary>
        /// Focuses on UsernameTextBox when dialog opens.
        /// </summary>
        protected override BaseComponent FocusComponent => _usernameTextBox;

        /// <summary>
        /// Resetting after base.Open clears a caption error and highlight left from a previous
        /// failed attempt.
        /// </summary>
        internal override void Open()
        {
            base.Open();
            ViewModel.CaptionErrorMessage = string.Empty;
            ViewModel.ShowTextError = false;
        }

        /// <summary>
        /// Credentials are wiped on every close, whether by cancel or successful login, so
        /// reopening never shows old input.
        /// </summary>
        internal override void Close()
        {
            base.Close();
            ViewModel.Username = string.Empty;
            ViewModel.Password = string.Empty;
        }

        /// <summary>
        /// Dispose of the UsernameTextBox
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The username box is not yet there if the dialog is disposed before it was rendered.
            _usernameTextBox?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The dialog stays open on a failed login so the view model's error caption and highlight
        /// remain visible.
        /// </summary>
        internal async Task OnClickOKAsync()
        {
            if (await ViewModel.TryLoginAsync())
            {
                Close();
            }
        }

        private void OnClickCancel()
        {
            Close();
        }

        /// <summary>
        /// A non-empty error message replaces the normal caption; an empty or null one falls back
        /// to the localized text.
        /// </summary>
        internal string DetermineCaptionText()
        {
            if (!string.IsNullOrEmpty(ViewModel.CaptionErrorMessage))
            {
                return ViewModel.CaptionErrorMessage;
            }
            return Localize("LoginDialog_Caption");
        }
    }
}
