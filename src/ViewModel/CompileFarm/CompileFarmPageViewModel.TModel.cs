/*
 * Keeps a snapshot of source models and the strings shown for them, and rebuilds both after each
 * client refresh. UpdateItems reads SourceItems, filters it with ShouldDisplayItem and formats it
 * with FormatDisplayItem. Only when the resulting strings differ does it remap the selection,
 * replace DisplayItems and raise change notices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.CompileFarm
{
    public abstract class CompileFarmPageViewModel<TModel> : CompileFarmPageViewModel
    {
        protected CompileFarmPageViewModel(ICompileFarmClientService compileFarmClient, IStringLocalizer<LocalizedStrings> localizer, DialogViewModelProvider dialogProvider)
            : base(compileFarmClient, localizer, dialogProvider)
        {
            UpdateItems();
        }

        internal IReadOnlyList<TModel> CachedItems { get; private set; }

        protected abstract IReadOnlyList<TModel> SourceItems { get; }

        protected virtual bool ShouldDisplayItem(TModel item)
        {
            return true;
        }

        internal abstract string FormatDisplayItem(TModel item);

        protected override void OnRefreshCompleted()
        {
            UpdateItems();
        }

        protected void UpdateItems()
        {
            // A null SourceItems becomes an empty array, so the steps below always have a source.
            CachedItems = SourceItems ?? Array.Empty<TModel>();

            List<string> updatedDisplayItems = CachedItems
                .Where(ShouldDisplayItem)
                .Select(FormatDisplayItem)
                .ToList();

            if (!updatedDisplayItems.SequenceEqual(DisplayItems))
            {
                // Must run before DisplayItems is replaced, because UpdateSelectedIndexes reads
                // the old DisplayItems to recover the selected strings.
                SelectedIndexes = UpdateSelectedIndexes(updatedDisplayItems);
                DisplayItems = updatedDisplayItems;
                OnPropertyChanged(nameof(DisplayItems));
                OnPropertyChanged(nameof(NavigationMenuDisplayName));
            }
        }

        private IReadOnlyList<int> UpdateSelectedIndexes(IReadOnlyList<string> updatedDisplayItems)
        {
            var oldSelectedItems = SelectedIndexes
                .Where(i => i >= 0 && i < DisplayItems.Count)
                .Select(i => DisplayItems[i])
                .ToHashSet();

            // Selection follows text rather than position, and removing from the set lets each old
            // string mark only its first match; for example, an old selection of "a" and a new
            // list "a","b","a" give indexes [0].
            return updatedDisplayItems
                .Select((item, index) => (item, index))
                .Where(i => oldSelectedItems.Remove(i.item))
                .Select(i => i.index)
                .ToList();
        }
    }
}
