using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using System;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// Represents a modal dialog that displays an error.
    /// </summary>
    public class ErrorDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Set by ShowAsync and completed by OnClosed. The plain Show overloads do not reset it, so
        /// an older source may still be stored here.
        /// </summary>
        private TaskCompletionSource<bool> _dialogCloseSource;

        /// <summary>
        /// Gets the title to display in a modal window on an error.
        /// </summary>
        public string Title { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets a string that shows the exact message to display in a modal window on an
        /// error.
        /// </summary>
        public string Caption { get; protected set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorDialogViewModel"/> class.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        public ErrorDialogViewModel(IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer)
        {
        }

        /// <summary>
        /// No localizer is set, so Localize returns an empty string and Show falls back to an empty
        /// title.
        /// </summary>
        internal ErrorDialogViewModel()
            : base(null)
        {
        }

        /// <summary>
        /// Opens a modal dialog window with the given caption.
        /// </summary>
        /// <param name="caption">Body text for the error message.</param>
        public virtual void Show(string caption)
        {
            Show(caption, Localize("ErrorDialog_Title"));
        }

        /// <summary>
        /// Opens a modal dialog window with the given caption.
        /// </summary>
        /// <param name="caption">Body text for the error message.</param>
        /// <param name="title">The title of the error message. If null, default title is used.</param>
        public virtual void Show(string caption, string title)
        {
            Title = title;
            // An empty title is treated like null and replaced with the localized default title.
            if (string.IsNullOrEmpty(Title))
            {
                Title = Localize("ErrorDialog_Title");
            }
            Caption = caption;
            IsOpened = true;
        }

        /// <summary>
        /// Opens a modal window that uses the given exception to generate the text displayed.
        /// </summary>
        /// <param name="exception">The exception for which to generate a message.</param>
        public virtual void Show(Exception exception)
        {
            // The exception text is formatted into the localized caption, for example
            // "ErrorDialog_DefaultCaption" with "Timeout".
            var message = Localize("ErrorDialog_DefaultCaption", exception.Message);
            Show(message);
        }

        /// <summary>
        /// Shows the modal error dialog and waits until it is closed.
        /// </summary>
        /// <param name="caption">Body text for the error message.</param>
        /// <param name="title">The title of the error message. If null, default title is used.</param>
        public virtual async Task ShowAsync(string caption, string title)
        {
            Show(caption, title);

            // The source is created after IsOpened is set, so a close that happens inside Show
            // would not complete it. A source still pending is kept, so one close completes every
            // caller that waits on the dialog.
            if (_dialogCloseSource == null || _dialogCloseSource.Task.IsCompleted)
            {
                _dialogCloseSource = new TaskCompletionSource<bool>();
            }
            await _dialogCloseSource.Task;
            // Setting IsOpened to false again after a close leaves the value unchanged.
            IsOpened = false;
        }

        /// <summary>
        /// Signal the awaited task when the dialog is closed.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();
            // TrySetResult tolerates a source that has already completed or was never created.
            _dialogCloseSource?.TrySetResult(true);
        }
    }
}
