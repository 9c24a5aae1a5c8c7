/*
 * Builds the localized restart prompts for a host, either as an error-style warning through the
 * error dialog or as a yes/no choice through the message box dialog, sharing one host-specific
 * title.
 */
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    public class RestartDialogViewModel : LocalizedViewModelBase
    {
        private readonly ErrorDialogViewModel _error;
        private readonly MessageBoxDialogViewModel _messageBox;

        /// <summary>
        /// Looked up again on every access, so the text follows the localizer's current culture.
        /// </summary>
        private string Message => Localize(nameof(Resources.LocalizedStrings.RestartDialog_Message));

        public RestartDialogViewModel(
            ErrorDialogViewModel error,
            MessageBoxDialogViewModel messageBox,
            Microsoft.Extensions.Localization.IStringLocalizer<WebConfiguration.Resources.LocalizedStrings> localizer) : base(localizer)
        {
            _error = error;
            _messageBox = messageBox;
        }

        /// <summary>
        /// A null or empty message falls back to the standard localized restart text.
        /// </summary>
        public virtual void ShowWarning(string hostname, string message = "") =>
            _error.Show(string.IsNullOrEmpty(message) ? Message : message, LocalizeTitle(hostname));

        /// <summary>
        /// Returns the message box task without awaiting it, so the caller receives the result.
        /// </summary>
        public virtual Task<MessageBoxResult> ShowWithOptionsAsync(string hostname) =>
            _messageBox.ShowAsync(
                LocalizeTitle(hostname),
                Message,
                Localize(nameof(Resources.LocalizedStrings.RestartDialog_YesButtonText)),
                Localize(nameof(Resources.LocalizedStrings.RestartDialog_NoButtonText)));

        /// <summary>
        /// The hostname is passed to the localizer with the title key.
        /// </summary>
        private string LocalizeTitle(string hostname) => Localize(nameof(Resources.LocalizedStrings.RestartDialog_Title), hostname);
    }
}
