/*
 * Page listing jobs that are Finished, Canceled or AbortedError, with a menu title that carries
 * the item count while connected. Deletion sends the job IDs at the selected indexes to the
 * client.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.CompileFarm
{
    public class CompletedJobsPageViewModel : CompileFarmJobsPageViewModel
    {
        public const string Address = "completed-jobs";

        /// <summary>
        /// A job appears on this page only if its state is in this set.
        /// </summary>
        public static readonly IReadOnlyCollection<JobState> HandledJobStates = new[]
        {
            JobState.Finished,
            JobState.Canceled,
            JobState.AbortedError
        };

        public CompletedJobsPageViewModel(ICompileFarmClientService compileFarmClient, IStringLocalizer<LocalizedStrings> localizer, DialogViewModelProvider dialogProvider)
            : base(compileFarmClient, localizer, dialogProvider)
        {
        }

        public override string PageAddress => Address;

        /// <summary>
        /// The count comes from DisplayItems, so it reflects the last UpdateItems and not the live
        /// client list.
        /// </summary>
        public override string NavigationMenuDisplayName
            => IsConnected
                ? Localize("CompletedJobsPage_TitleWithCount", DisplayItems.Count)
                : Localize("CompletedJobsPage_Title");

        protected override bool HandlesJobState(JobState jobState)
        {
            return HandledJobStates.Contains(jobState);
        }

        public Task DeleteJobsAsync()
        {
            // No BeginRefresh is called after deletion here, so the list changes only when a
            // refresh completes.
            return CompileFarmClient.DeleteJobsAsync(SelectedIndexes.Select(i => CachedItems[i].JobId));
        }
    }
}
