/*
 * Page listing jobs in the Running state, with a count in its menu title while connected.
 * Reverting sends the selected job IDs to the client and then starts a refresh, so the list is
 * rebuilt from new client data.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.CompileFarm
{
    public class RunningJobsPageViewModel : CompileFarmJobsPageViewModel
    {
        public const string Address = "running-jobs";

        public RunningJobsPageViewModel(ICompileFarmClientService compileFarmClient, IStringLocalizer<LocalizedStrings> localizer, DialogViewModelProvider dialogProvider)
            : base(compileFarmClient, localizer, dialogProvider)
        {
        }

        public override string PageAddress => Address;

        public override string NavigationMenuDisplayName
            => IsConnected
                ? Localize("RunningJobs_TitleWithCount", DisplayItems.Count)
                : Localize("RunningJobs_Title");

        protected override bool HandlesJobState(JobState jobState) => jobState == JobState.Running;

        public async Task RevertToPendingJobsAsync()
        {
            // The LINQ query is deferred: it reads SelectedIndexes and CachedItems when the client
            // enumerates it, not at this line.
            var selectedJobIds = SelectedIndexes.Select(x => CachedItems[x].JobId);

            await CompileFarmClient.RevertRunningJobsAsync(selectedJobIds);
            CompileFarmClient.BeginRefresh();
        }
    }
}
