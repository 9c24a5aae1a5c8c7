using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// Represents a modal dialog with a message and a multi-selection list box.
    /// </summary>
    public class ListBoxDialogViewModel : MessageBoxDialogViewModel
    {
        /// <summary>
        /// Starts empty rather than null, so CanSubmit and SelectedItems work before the dialog is
        /// first shown.
        /// </summary>
        private IReadOnlyList<object> _listItems = System.Array.Empty<object>();
        private IEnumerable<int> _selectedIndexes = Enumerable.Empty<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ListBoxDialogViewModel"/> class.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        public ListBoxDialogViewModel(IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer)
        {
        }

        internal ListBoxDialogViewModel()
            : base(null)
        {
        }

        /// <summary>
        /// Gets all of the items in the listbox.
        /// </summary>
        public IReadOnlyList<object> ListItems
        {
            get => _listItems;
            internal set => SetValue(ref _listItems, value);
        }

        /// <summary>
        /// Gets or sets the currently selected items in the dialog.
        /// </summary>
        internal virtual IEnumerable<int> SelectedIndexes
        {
            get => _selectedIndexes;
            set
            {
                // CanSubmit is compared before and after the change so the notification fires only
                // when submit availability flips.
                var lastCanSubmit = CanSubmit;
                _selectedIndexes = value;
                if (CanSubmit != lastCanSubmit)
                {
                    OnPropertyChanged(nameof(CanSubmit));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the dialog can be submitted based on whether
        /// a user made a valid selection in the dialog.
        /// </summary>
        public virtual bool CanSubmit
        {
            get
            {
                return SelectedIndexes.Any();
            }
        }

        /// <summary>
        /// Gets the items that are currently selected in the dialog.
        /// </summary>
        public virtual IEnumerable<object> SelectedItems
        {
            get
            {
                // Indexes are looked up in ListItems lazily, so they must stay within range of the
                // current items.
                return SelectedIndexes.Select(i => ListItems[i]);
            }
        }

        /// <summary>
        /// Shows the modal dialog asynchronously.
        /// </summary>
        /// <param name="title">The title of this modal dialog.</param>
        /// <param name="message">The message to be displayed in the dialog.</param>
        /// <param name="items">The list box items to display in this dialog.</param>
        public virtual Task<MessageBoxResult> ShowAsync(string title, string message, IReadOnlyList<object> items)
        {
            ListItems = items;
            // Writes the field directly, skipping the CanSubmit notification; the dialog is about
            // to reopen anyway.
            _selectedIndexes = Enumerable.Empty<int>();
            // Empty button texts are passed in, which replaces any earlier button labels.
            return ShowAsync(title, message, string.Empty, string.Empty);
        }

        internal override void OnClickYes()
        {
            // Yes is ignored while nothing is selected, so the awaiting task stays pending.
            if (CanSubmit)
            {
                base.OnClickYes();
            }
        }
    }
}
