/*
 * Code-behind for the page served at the completed-jobs route, built on the compile farm page base
 * with its view model, supplying element ids and localized labels to the markup.
 */
using Microsoft.AspNetCore.Components;
using Nimble.Blazor.Components;
using NationalInstruments.WebConfiguration.ViewModel.CompileFarm;
using Smart.Blazor;

namespace NationalInstruments.WebConfiguration.View.CompileFarm
{
  [Route("completed-jobs")]
  public partial class CompletedJobsPage : CompileFarmPageBase<CompletedJobsPageViewModel>
  {
    internal const string DeleteButtonId = "completed-jobs-delete-button";
    internal const string SelectAllButtonId = "completed-jobs-select-all-button";
    internal const string SelectNoneButtonId = "completed-jobs-select-none-button";

    private string PageTitle => Localize("CompletedJobsPage_Title");
    /// <summary>
    /// This is a format string rather than final text, and the job count still has to be
    /// substituted into it.
    /// </summary>
    private string CompletedJobsCountLabelFormat => Localize("CompletedJobsPage_TitleWithCount");
    private string DeleteButtonLabel => Localize("CompletedJobsPage_DeleteButton");

  }
}
