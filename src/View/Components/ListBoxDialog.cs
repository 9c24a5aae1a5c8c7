using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using NationalInstruments.WebConfiguration.ViewModel;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// List box dialog is an eidtable unordered list of items that supports single or multi-select
    /// </summary>
    public partial class ListBoxDialog : DialogBase<ListBoxDialogViewModel>
    {
        internal static readonly string WindowId = "listbox-dialog-window-id";
        internal static readonly string OkId = "listbox-ok-dialog-close";
        internal static readonly string CancelId = "listbox-cancel-dialog-close";
        internal static readonly string CaptionId = "listbox-dialog-caption";
        internal static readonly string WindowClasses = "listbox-dialog-window";
        internal static readonly string DialogContentId = "listbox-dialog-content";
        internal static readonly string ListBoxDialogListBoxClass = "listbox-dialog-listbox";

        private string OkButtonText => Localize("Dialog_OK");

        private string CancelButtonText => Localize("Dialog_Cancel");

        private void OnKeyPress(KeyboardEventArgs args)
        {
            // Enter submits the same way as the OK button; the view model's OnClickYes checks
            // CanSubmit, as the disabled OK button does.
            if (args.Key == EnterKey)
            {
                ViewModel.OnClickYes();
            }
        }
    }
}
