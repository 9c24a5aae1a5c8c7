using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using NationalInstruments.WebConfiguration.ViewModel.SecurityConfiguration;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// A class containing references to all the dialog viewmodels, to avoid injecting
    /// every viewmodel individually to pages.
    /// </summary>
    public class DialogViewModelProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModelProvider"/> class.
        /// </summary>
        /// <param name="loginDialogViewModel">A viewmodel for a login dialog.</param>
        /// <param name="errorDialogViewModel">A viewmodel for an error dialog.</param>
        /// <param name="listBoxDialogViewModel">A viewmodel for a list box dialog.</param>
        /// <param name="messageBoxDialogViewModel">A viewmodel for a message box dialog.</param>
        /// <param name="changePasswordDialogViewModel">A viewmodel for a change password dialog.</param>
        /// <param name="restartDialogViewModel">A viewmodel for a restart dialog.</param>
        /// <param name="progressDialogViewModel">A viewmodel for a progress dialog.</param>
        /// <param name="addCertificateDialogViewModel">A viewmodel for a certificate dialog.</param>
        public DialogViewModelProvider(
            LoginDialogViewModel loginDialogViewModel,
            ErrorDialogViewModel errorDialogViewModel,
            ListBoxDialogViewModel listBoxDialogViewModel,
            MessageBoxDialogViewModel messageBoxDialogViewModel,
            ChangePasswordDialogViewModel changePasswordDialogViewModel,
            WebServerConfiguration.RestartDialogViewModel restartDialogViewModel,
            ProgressDialogViewModel progressDialogViewModel,
            WebServerConfiguration.AddCertificateDialogViewModel addCertificateDialogViewModel)
        {
            // Every dialog view model is stored as given, so pages that share this provider share
            // the same dialog instances.
            Login = loginDialogViewModel;
            Error = errorDialogViewModel;
            ListBox = listBoxDialogViewModel;
            MessageBox = messageBoxDialogViewModel;
            ChangePassword = changePasswordDialogViewModel;
            Restart = restartDialogViewModel;
            Progress = progressDialogViewModel;
            AddCertificate = addCertificateDialogViewModel;
        }

        /// <summary>
        /// Gets a viewmodel for a login dialog.
        /// </summary>
        public LoginDialogViewModel Login { get; }

        /// <summary>
        /// Gets a viewmodel for an error dialog.
        /// </summary>
        public ErrorDialogViewModel Error { get; }

        /// <summary>
        /// Gets a viewmodel for a list box dialog.
        /// </summary>
        public ListBoxDialogViewModel ListBox { get; }

        /// <summary>
        /// Gets a viewmodel for a message box dialog.
        /// </summary>
        public MessageBoxDialogViewModel MessageBox { get; }

        /// <summary>
        /// Gets a viewmodel for a change password dialog.
        /// </summary>
        public ChangePasswordDialogViewModel ChangePassword { get; }

        /// <summary>
        /// Gets a viewmodel for a restart dialog.
        /// </summary>
        public WebServerConfiguration.RestartDialogViewModel Restart { get; }

        /// <summary>
        /// Gets a viewmodel for a progress dialog.
        /// </summary>
        public ProgressDialogViewModel Progress { get; }

        /// <summary>
        /// Gets a viewmodel for a certificate dialog.
        /// </summary>
        public WebServerConfiguration.AddCertificateDialogViewModel AddCertificate { get; }
    }
}
