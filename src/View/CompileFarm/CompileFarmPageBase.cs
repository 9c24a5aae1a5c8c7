/*
 * Keeps a list box's selection and the view model's SelectedIndexes in step, in both directions.
 * Selection changes from the list box reach the view model through an event handler, after
 * out-of-range indexes are dropped. When DisplayItems changes, the stored indexes are pushed back
 * into the list box. Disposal detaches the handler and clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Nimble.Blazor.Components;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.ViewModel.CompileFarm;

namespace NationalInstruments.WebConfiguration.View.CompileFarm
{
    /// <summary>
    /// A generic base class for Compile Farm pages that have a list box component.
    /// </summary>
    /// <typeparam name="TViewModel">The type of view model.</typeparam>
    public abstract class CompileFarmPageBase<TViewModel> : ViewBase<TViewModel>
        where TViewModel : CompileFarmPageViewModel
    {
        private NimbleListBox _listBox;

        internal NimbleListBox ListBox
        {
            get => _listBox;
            set
            {
                // Returning early on the same instance keeps the handler from being subscribed
                // twice.
                if (_listBox == value)
                {
                    return;
                }
                // The handler moves from the old list box to the new one, so only the current box
                // updates the view model.
                if (_listBox != null)
                {
                    _listBox.SelectedItemsChanged -= ListBox_SelectedItemsChanged;
                }

                _listBox = value;

                if (_listBox != null)
                {
                    _listBox.SelectedItemsChanged += ListBox_SelectedItemsChanged;
                }
            }
        }

        [Inject]
        protected ICompileFarmClientService CompileFarmClient { get; private set; }

        protected string CurrentlySelectedLabelFormat => Localize("CompileFarmPage_ItemListCurrentlySelected");

        protected string SelectAllButtonLabel => Localize("CompileFarmPage_SelectAll");

        protected string SelectNoneButtonLabel => Localize("CompileFarmPage_SelectNone");

        protected void SelectAll()
        {
            // The view model is not set here; it changes only if the list box raises
            // SelectedItemsChanged.
            ListBox.SelectAll();
        }

        protected void SelectNone()
        {
            ListBox.SelectNone();
        }

        protected override void Dispose(bool disposing)
        {
            // Going through the setter removes the event subscription, so the disposed page stops
            // receiving selection changes.
            ListBox = null;
            ViewModel.SelectedIndexes = Array.Empty<int>();
            base.Dispose(disposing);
        }

        private void ListBox_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            List<int> indexes = e.SelectedIndexes.ToList<int>();
            // Once the items are inserted into child list, unrelated items might be selected.
            // For example, this could lead to item index -1 or item index 4 when the child list only contains 3 items.
            indexes.RemoveAll(x => x < 0 || x >= ViewModel.DisplayItems.Count);

            // With 3 display items, reported indexes {-1, 0, 2, 4} become {0, 2}.
            ViewModel.SelectedIndexes = indexes;
        }

        protected override void OnViewModelPropertyChanged(string propertyName)
        {
            base.OnViewModelPropertyChanged(propertyName);

            if (propertyName == nameof(ViewModel.DisplayItems))
            {
                // Reapplies the stored selection to the list box after its items have been
                // replaced.
                ListBox.SelectItems(ViewModel.SelectedIndexes.ToArray());
            }
        }
    }
}
