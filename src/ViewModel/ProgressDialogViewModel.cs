using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// Represents a modal dialog that shows progress.
    /// </summary>
    public class ProgressDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Gets the title of this modal dialog.
        /// </summary>
        public string Title { get; protected set; } = string.Empty;

        /// <summary>
        /// Gets the message to be displayed in the modal dialog.
        /// </summary>
        public string Caption { get; protected set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressDialogViewModel"/> class.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        public ProgressDialogViewModel(IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer)
        {
        }

        /// <summary>
        /// Test constructor with no localizer; Title and Caption are still set by the caller.
        /// </summary>
        internal ProgressDialogViewModel()
            : base(null)
        {
        }

        /// <summary>
        /// Shows the modal dialog asynchronously. Waits for the operationTask to finish.
        /// </summary>
        /// <param name="title">The title of this modal dialog.</param>
        /// <param name="caption">The message to be displayed in the dialog.</param>
        /// <param name="operationTask">The operation underway that the dialog is waiting to finish.</param>
        public virtual async Task ShowAsync(string title, string caption, Task operationTask)
        {
            Title = title;
            Caption = caption;

            // The dialog opens before awaiting, so it is visible for the whole operation.
            IsOpened = true;
            try
            {
                await operationTask;
            }
            finally
            {
                // The dialog closes even when the operation faults; the exception still reaches
                // the caller.
                IsOpened = false;
            }
        }
    }
}
