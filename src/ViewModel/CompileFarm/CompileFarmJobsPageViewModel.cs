/*
 * Narrows the client's job list to the states a derived page accepts through HandlesJobState and
 * renders each job as a localized line of ID, user name and description. Jobs pages keep the
 * default ShouldDisplayItem, so every cached job is listed and display indexes line up with
 * CachedItems.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.CompileFarm
{
    public abstract class CompileFarmJobsPageViewModel : CompileFarmPageViewModel<Job>
    {
        protected CompileFarmJobsPageViewModel(ICompileFarmClientService compileFarmClient, IStringLocalizer<LocalizedStrings> localizer, DialogViewModelProvider dialogProvider)
            : base(compileFarmClient, localizer, dialogProvider)
        {
        }

        protected override IReadOnlyList<Job> SourceItems => CompileFarmClient.Jobs.Where(j => HandlesJobState(j.JobState)).ToList();

        internal override string FormatDisplayItem(Job item)
        {
            return Localize("CompileFarmPage_JobListItemFormat", item.JobId, GetUserName(item.ClientUserId), item.Description);
        }

        private string GetUserName(string? userId)
        {
            User? user = CompileFarmClient.Users.FirstOrDefault(u => u.UserId == userId);
            // Falls back to the raw user ID when no user matches, and to an empty string when the
            // ID is null.
            return user?.UserName ?? userId ?? string.Empty;
        }

        protected abstract bool HandlesJobState(JobState jobState);

        public virtual Task CancelSelectedJobsAsync()
        {
            // Uses CachedItems as taken at the last UpdateItems, so the selected indexes refer to
            // that snapshot and not the client's live list.
            return CompileFarmClient.CancelJobsAsync(SelectedIndexes.Select(x => CachedItems[x].JobId));
        }
    }
}
