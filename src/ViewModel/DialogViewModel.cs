using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using System.Runtime.CompilerServices;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// A ViewModel for a dialog. Contains a property (IsOpened) that indicates if the dialog
    /// is opened. This property is observable, which allows the window to show/hide itself
    /// on the opened-ness for the dialog.
    /// </summary>
    public abstract class DialogViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Changed only through SetValue, so OnPropertyChanged fires and OnClosed runs on close.
        /// </summary>
        private bool _isOpened;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModel"/> class.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        protected DialogViewModel(IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this dialog is opened.
        /// </summary>
        internal virtual bool IsOpened
        {
            get => _isOpened;
            // Setting the same value again is presumed to raise no change, so OnClosed runs once
            // per close.
            set => SetValue(ref _isOpened, value);
        }

        /// <summary>
        /// Handle events when a property's value has changed. Overridden to run
        /// <see cref="OnClosed"/> when <see cref="IsOpened"/> is set to false.
        /// </summary>
        /// <param name="propertyName"> The name of the property that changed </param>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Listeners are notified before OnClosed runs, so the view hides before any cleanup
            // happens.
            base.OnPropertyChanged(propertyName);

            // Only a change to false triggers OnClosed; opening the dialog does nothing extra.
            if (propertyName == nameof(IsOpened) && !IsOpened)
            {
                OnClosed();
            }
        }

        /// <summary>
        /// Handle events when a dialog is closed.
        /// </summary>
        /// <remarks>
        /// If any work needs to be done from the viewmodel to clean up a dialog when it gets closed,
        /// it should be done in this method.
        /// </remarks>
        protected virtual void OnClosed()
        {
        }
    }
}
