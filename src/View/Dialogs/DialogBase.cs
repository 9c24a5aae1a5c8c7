using Microsoft.AspNetCore.Components.Rendering;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel;
using Smart.Blazor;

namespace NationalInstruments.WebConfiguration.View
{
    /// <summary>
    /// Provides a base class for the dialogs.
    /// </summary>
    public class DialogBase : ViewBase
    {
        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }
    }

    /// <summary>
    /// A dialog whose window follows the view model's <see cref="DialogViewModel.IsOpened"/>.
    /// </summary>
    public abstract class DialogBase<TViewModel> : ViewBase<TViewModel>
        where TViewModel : DialogViewModel
    {
        protected const string EnterKey = "Enter";

        private bool _windowOpened;

        /// <summary>
        /// The window of the dialog, set by reference capture.
        /// </summary>
        protected DialogWindow DialogWindow { get; set; }

        /// <summary>
        /// The component that gets the focus when the dialog opens.
        /// </summary>
        protected virtual BaseComponent FocusComponent => null;

        internal virtual void Open()
        {
            ViewModel.IsOpened = true;
        }

        internal virtual void Close()
        {
            ViewModel.IsOpened = false;
        }

        protected virtual void OnWindowClosed()
        {
        }

        /// <summary>
        /// Opens or closes the window when <see cref="DialogViewModel.IsOpened"/> no longer matches it.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            var window = DialogWindow?.Window;
            if (firstRender && window != null)
            {
                // Closing the window itself, without a button, closes the dialog too.
                window.Closed += (sender, e) => { if (ViewModel.IsOpened) Close(); };
            }
            if (window == null || ViewModel.IsOpened == _windowOpened)
            {
                return;
            }
            _windowOpened = ViewModel.IsOpened;
            if (_windowOpened)
            {
                window.Open();
                FocusComponent?.Focus();
            }
            else
            {
                window.Close();
                OnWindowClosed();
            }
        }
    }
}
