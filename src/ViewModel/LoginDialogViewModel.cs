using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Resources;
using System;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// Represents a modal dialog that allows a username/password combination to be submitted
    /// to the server for login.
    /// </summary>
    public class LoginDialogViewModel : DialogViewModel
    {
        private bool _showTextError;
        private bool _loginInProgress;
        private string _captionErrorMessage = string.Empty;
        private string _username = string.Empty;
        private string _password = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginDialogViewModel" /> class.
        /// </summary>
        /// <param name="loginService">The service that performs the login operations.</param>
        /// <param name="localizer">The localizer.</param>
        /// <param name="errorDialogViewModel">A viewmodel for an error dialog.</param>
        public LoginDialogViewModel(
            ILoginService loginService, 
            IStringLocalizer<LocalizedStrings> localizer,
            ErrorDialogViewModel errorDialogViewModel)
            : base(localizer)
        {
            LoginService = loginService;
            ErrorDialogViewModel = errorDialogViewModel;
        }

        /// <summary>
        /// These constructors pass a null localizer, so failure captions become empty strings.
        /// </summary>
        internal LoginDialogViewModel(ILoginService loginService)
            : this(loginService, null, null)
        {
        }

        internal LoginDialogViewModel(ILoginService loginService, ErrorDialogViewModel errorDialogViewModel)
            : this(loginService, null, errorDialogViewModel)
        {
        }

        /// <summary>
        /// Gets a value indicating whether to show the text detailing that the login failed.
        /// </summary>
        public bool ShowTextError
        {
            get => _showTextError;
            set => SetValue(ref _showTextError, value);
        }

        /// <summary>
        /// Gets or sets the caption that appears when the login failed.
        /// </summary>
        public string CaptionErrorMessage
        {
            get => _captionErrorMessage;
            set => SetValue(ref _captionErrorMessage, value);
        }

        /// <summary>
        /// Gets a value indicating whether the login can be performed.
        /// </summary>
        /// <remarks>
        /// Checks that the username string is not empty and that no login is in progress.
        /// </remarks>
        public bool CanLogin
        {
            // The in-progress flag blocks a second submit while a login call is pending.
            get => !string.IsNullOrEmpty(Username) && !_loginInProgress;
        }

        /// <summary>
        /// Gets the service that performs the login operations.
        /// </summary>
        public ILoginService LoginService { get; }

        private ErrorDialogViewModel ErrorDialogViewModel { get; }

        /// <summary>
        /// Gets or sets the username in the dialog.
        /// </summary>
        public string Username
        {
            get => _username;
            set => SetValue(ref _username, value);
        }

        /// <summary>
        /// Gets or sets the password in the dialog.
        /// </summary>
        internal virtual string Password
        {
            get => _password;
            set => SetValue(ref _password, value);
        }

        /// <summary>
        /// Asynchronously tries to log the user in with the credentials contained in this model.
        /// </summary>
        /// <returns>True if the login was successful; false otherwise.</returns>
        internal async Task<bool> TryLoginAsync()
        {
            if (!CanLogin)
            {
                return false;
            }

            try
            {
                // CanLogin is notified here so the view can disable submit during the call.
                _loginInProgress = true;
                OnPropertyChanged(nameof(CanLogin));
                var loginSuccessful = await LoginService.LogInAsync(Username, Password);
                if (!loginSuccessful)
                {
                    // Shown inline in the still-open dialog, unlike exceptions, which close it.
                    CaptionErrorMessage = Localize("LoginDialog_FailedLoginCaption");
                }
                else
                {
                    CaptionErrorMessage = string.Empty;
                }
                ShowTextError = !loginSuccessful;
                return loginSuccessful;
            }
            catch (Exception e)
            {
                // Intentionally not using HandleExceptionAsync.  That method would attempt to show another login dialog if
                // we got an exception due to invalid credentials.  Instead just show a generic error dialog.
                CaptionErrorMessage = string.Empty;
                // The login dialog is closed before the error dialog opens, so the two modals
                // never stack.
                IsOpened = false;
                // Throws if constructed without an error dialog view model.
                ErrorDialogViewModel.Show(e);
                return false;
            }
            finally
            {
                // The finally block re-enables login on success, failure and exception alike.
                _loginInProgress = false;
                OnPropertyChanged(nameof(CanLogin));
            }
        }
    }
}
