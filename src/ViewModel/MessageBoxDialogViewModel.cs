using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// Represents a modal dialog with a message and "Ok/Cancel" options.
    /// </summary>
    public class MessageBoxDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Non-null only while a ShowAsync call is awaiting a result.
        /// </summary>
        private TaskCompletionSource<MessageBoxResult> _resultSource;
        private string _yesButtonText;
        private string _noButtonText;

        /// <summary>
        /// Gets the title of this modal dialog.
        /// </summary>
        public string Title { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets the message to be displayed in the modal dialog.
        /// </summary>
        public string Message { get; protected set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxDialogViewModel"/> class.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        public MessageBoxDialogViewModel(IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer)
        {
        }

        /// <summary>
        /// Gets the text of the "Yes" button.
        /// </summary>
        public string YesButtonText
        {
            get => _yesButtonText;
            protected set => SetValue(ref _yesButtonText, value);
        }

        /// <summary>
        /// Gets the text of the "No" button.
        /// </summary>
        public string NoButtonText
        {
            get => _noButtonText;
            protected set => SetValue(ref _noButtonText, value);
        }

        /// <summary>
        /// Shows the modal dialog asynchronously.
        /// </summary>
        /// <param name="title">The title of this modal dialog.</param>
        /// <param name="message">The message to be displayed in the dialog.</param>
        public Task<MessageBoxResult> ShowAsync(string title, string message)
        {
            // Uses the localized OK and Cancel labels for the two buttons.
            return ShowAsync(title, message, Localize("Dialog_OK"), Localize("Dialog_Cancel"));
        }

        /// <summary>
        /// Shows the modal dialog asynchronously.
        /// </summary>
        /// <param name="title">The title of this modal dialog.</param>
        /// <param name="message">The message to be displayed in the dialog.</param>
        /// <param name="yesButtonText">Text of the "Yes" button.</param>
        /// <param name="noButtonText">Text of the "No" button.</param>
        public Task<MessageBoxResult> ShowAsync(string title, string message, string yesButtonText, string noButtonText)
        {
            Title = title;
            Message = message;
            YesButtonText = yesButtonText;
            NoButtonText = noButtonText;

            return ShowAsync();
        }

        /// <summary>
        /// Extensible method for derived types that may need to show things whenever the the window
        /// is told to open.
        /// </summary>
        protected virtual async Task<MessageBoxResult> ShowAsync()
        {
            // A new source replaces any pending one; an earlier caller whose source is replaced
            // would never complete.
            IsOpened = true;
            _resultSource = new TaskCompletionSource<MessageBoxResult>();
            var result = await _resultSource.Task;
            // Closing here also triggers OnClosed, whose TrySetResult has no effect because the
            // result is already set.
            IsOpened = false;
            _resultSource = null;
            return result;
        }

        /// <summary>
        /// Handle events when the dialog is closed.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();
            // Closing without a button press, for example by dismissing the window, resolves the
            // result as Cancel.
            _resultSource?.TrySetResult(MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Handle events when the user clicks the "Ok" button.
        /// </summary>
        internal virtual void OnClickYes()
        {
            _resultSource?.TrySetResult(MessageBoxResult.Yes);
        }

        /// <summary>
        /// Handle events when the user clicks the "Cancel" button.
        /// </summary>
        internal virtual void OnClickNo()
        {
            _resultSource?.TrySetResult(MessageBoxResult.No);
        }
    }
}
