using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.CompileFarm
{
    public class PendingJobsPageViewModel : CompileFarmJobsPageViewModel
    {
        public const string Address = "pending-jobs";

        public PendingJobsPageViewModel(ICompileFarmClientService compileFarmClient, IStringLocalizer<LocalizedStrings> localizer, DialogViewModelProvider dialogProvider)
            : base(compileFarmClient, localizer, dialogProvider)
        {
        }

        public override string NavigationMenuDisplayName
            => IsConnected
                ? Localize("PendingJobs_TitleWithCount", DisplayItems.Count)
                : Localize("PendingJobs_Title");

        protected override bool HandlesJobState(JobState jobState) => jobState == JobState.Queued;

        public override string PageAddress => Address;

        /// <summary>
        /// A consecutive block touching the top cannot move, but a gapped selection can, because
        /// its lower items can still close the gaps. Min and Max are only reached when the
        /// selection is non-empty.
        /// </summary>
        public bool CanMoveItemsUp => SelectedIndexes.Count > 0 && (!AreSelectedIndexesConsecutive() || SelectedIndexes.Min() > 0);

        public bool CanMoveItemsDown => SelectedIndexes.Count > 0 && (!AreSelectedIndexesConsecutive() || SelectedIndexes.Max() < DisplayItems.Count - 1);

        public async Task MoveJobsToTopAsync()
        {
            // Sorted so jobs go to the front in reverse order, leaving the selected jobs in their
            // original relative order at the top.
            var sortedIndexes = GetSortedSelectedIndexes();

            // Moving the lowest selected job first and the highest last: for selections 2 and 5,
            // job 5 moves, then job 2 lands ahead of it.
            for (int selectedIndex = sortedIndexes.Count - 1; selectedIndex >= 0; selectedIndex--)
            {
                string jobId = CachedItems[sortedIndexes[selectedIndex]].JobId;
                await CompileFarmClient.MoveJobToFrontOfQueueAsync(jobId);
            }

            CompileFarmClient.BeginRefresh();
        }

        public async Task MoveJobsToBottomAsync()
        {
            var sortedIndexes = GetSortedSelectedIndexes();

            // Ascending order sends the highest job to the back first, so the selected jobs keep
            // their relative order at the bottom.
            foreach (int sortedIndex in sortedIndexes)
            {
                string jobId = CachedItems[sortedIndex].JobId;
                await CompileFarmClient.MoveJobToBackOfQueueAsync(jobId);
            }

            CompileFarmClient.BeginRefresh();
        }

        public async Task MoveJobsUpAsync()
        {
            var shouldMoveUp = true;
            var sortedIndexes = GetSortedSelectedIndexes();

            // Walks top to bottom so each move is issued before the item beneath it; indexes are
            // the positions from the last refresh, not the server's current order.
            for (int i = 0; i < sortedIndexes.Count; i++)
            {
                int sortedIndex = sortedIndexes[i];

                // If this index is the min value in the selection, or is consecutive with the previous selected index and the previous selected index
                // could not be moved up, do not move it up.
                // The previous selected index that could not be moved is virtually placed back in its spot which has the net effect of preventing
                // selected items from changing their order when they are moved up together. Since they are being moved up, they cannot occupy the index
                // of the previous selected item as it has not been moved up yet.
                if (sortedIndex == 0 || (!shouldMoveUp && sortedIndex == sortedIndexes[i - 1] + 1))
                {
                    shouldMoveUp = false;
                    continue;
                }

                string jobId = CachedItems[sortedIndex].JobId;
                await CompileFarmClient.MoveJobUpQueueAsync(jobId);
                // Reset so a later item that is not adjacent to a blocked one can still move.
                shouldMoveUp = true;
            }

            CompileFarmClient.BeginRefresh();
        }

        public async Task MoveJobsDownAsync()
        {
            var shouldMoveDown = true;
            var sortedIndexes = GetSortedSelectedIndexes();

            // Walks bottom to top, mirroring MoveJobsUpAsync; uses CachedItems.Count for the last
            // position, which equals DisplayItems.Count on this page.
            for (int i = sortedIndexes.Count - 1; i >= 0; i--)
            {
                int sortedIndex = sortedIndexes[i];

                // If this index is the max value in the selection, or is consecutive with the next selected index and the next selected index
                // could not be moved down, do not move it down.
                // The previous selected index that could not be moved is virtually placed back in its spot which has the net effect of preventing
                // selected items from changing their order when they are moved down together. Since they are being moved down, they cannot occupy the
                // index of the previous selected item as it has not been moved down yet.
                if (sortedIndex == CachedItems.Count - 1 || (!shouldMoveDown && sortedIndex == sortedIndexes[i + 1] - 1))
                {
                    shouldMoveDown = false;
                    continue;
                }

                string jobId = CachedItems[sortedIndex].JobId;
                await CompileFarmClient.MoveJobDownQueueAsync(jobId);
                shouldMoveDown = true;
            }

            CompileFarmClient.BeginRefresh();
        }

        /// <summary>
        /// With distinct indexes, the span equals count minus one only when there are no gaps:
        /// 3,4,5 spans 2 with count 3. Throws on an empty selection, so callers check Count first.
        /// </summary>
        private bool AreSelectedIndexesConsecutive()
        {
            int fullRange = SelectedIndexes.Max() - SelectedIndexes.Min();
            return fullRange == SelectedIndexes.Count - 1;
        }

        private IReadOnlyList<int> GetSortedSelectedIndexes()
        {
            // Copied before sorting so the public SelectedIndexes order is left alone.
            int[] sortedIndexes = SelectedIndexes.ToArray();
            Array.Sort(sortedIndexes);
            return sortedIndexes;
        }
    }
}
