using System.Xml.Serialization;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.ViewModel;
using NationalInstruments.WebConfiguration.ViewModel.CompileFarm;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// The compile farm pages against the stand-in's farm (stubs/Device/Data/farm.json). Only these tests change the farm,
/// but they may run in any order, so each reads the lists as it finds them.
/// </summary>
[Collection(DeviceCollection.Name)]
public class CompileFarmTests : BunitContext
{
    /// <summary>
    /// Set by OpenAsync; RefreshedAfterAsync and Job both use it, so they fail if called before
    /// OpenAsync.
    /// </summary>
    private ICompileFarmClientService _client;

    [Fact]
    public async Task PendingJobsMoveInTheQueueAndCancelLeavesIt()
    {
        var page = await OpenAsync<PendingJobsPageViewModel>();
        var jobs = page.DisplayItems.ToList();
        Assert.True(jobs.Count >= 3);
        Assert.Equal($"Pending Jobs ({jobs.Count})", page.NavigationMenuDisplayName);

        // Moving the last job to the top rotates the queue, and the selection follows the job. For
        // example, [A, B, C] with index 2 selected becomes [C, A, B] with [0] selected.
        page.SelectedIndexes = [jobs.Count - 1];
        await RefreshedAfterAsync(page.MoveJobsToTopAsync);
        Assert.Equal([jobs[^1], .. jobs[..^1]], page.DisplayItems);
        Assert.Equal([0], page.SelectedIndexes);

        // A block at the top cannot move up, but a selected job below a gap still can.
        jobs = page.DisplayItems.ToList();
        page.SelectedIndexes = [0, 1, 2];
        Assert.False(page.CanMoveItemsUp);
        // Index 0 cannot rise, while index 2 swaps with index 1. For example, [A, B, C, D] becomes
        // [A, C, B, D].
        page.SelectedIndexes = [0, 2];
        await RefreshedAfterAsync(page.MoveJobsUpAsync);
        Assert.Equal([jobs[0], jobs[2], jobs[1], .. jobs[3..]], page.DisplayItems);

        page.SelectedIndexes = [0];
        await page.CancelSelectedJobsAsync();
        // Cancel removes the job at index 0, which is jobs[0] after the move-up. The menu count
        // drops by one from the length of the re-read list.
        Assert.Equal([jobs[2], jobs[1], .. jobs[3..]], page.DisplayItems);
        Assert.Equal($"Pending Jobs ({jobs.Count - 1})", page.NavigationMenuDisplayName);
    }

    [Fact]
    public async Task RunningJobsCancelAndRevertToPending()
    {
        var page = await OpenAsync<RunningJobsPageViewModel>();
        var running = page.CachedItems.Select(j => j.JobId).ToList();
        Assert.Equal(2, running.Count);
        Assert.Equal("Running Jobs (2)", page.NavigationMenuDisplayName);

        page.SelectedIndexes = [0];
        await page.CancelSelectedJobsAsync();
        Assert.Equal([running[1]], page.CachedItems.Select(j => j.JobId));
        // A canceled job leaves the running list, and the farm's own record of it shows the
        // Canceled state.
        Assert.Equal(JobState.Canceled, Job(running[0]).JobState);

        page.SelectedIndexes = [0];
        // After the first job was canceled, index 0 is the remaining running job, so reverting it
        // leaves the page empty.
        await RefreshedAfterAsync(page.RevertToPendingJobsAsync);
        Assert.Empty(page.DisplayItems);
        // Back at the end of the queue, and the workers are free again.
        Assert.Equal(Job(running[1]), _client.Jobs.Last(j => j.JobState == JobState.Queued));
        Assert.DoesNotContain(_client.Workers, w => w.WorkerState == WorkerState.Working);
    }

    [Fact]
    public async Task CompletedJobsDeleteRemovesTheSelectedJobs()
    {
        var page = await OpenAsync<CompletedJobsPageViewModel>();
        var completed = page.CachedItems.Select(j => j.JobId).ToList();
        Assert.Contains("1002", completed);
        // Each display line reads "Job id (user): project · target · VI".
        Assert.Contains("Job 1002 (mgarcia): DAQ Streaming.lvproj · cRIO-9049 · Acquisition.vi", page.DisplayItems);

        page.SelectedIndexes = [0, completed.IndexOf("1002")];
        await page.DeleteJobsAsync();
        // The selection holds positions in CachedItems, so index 0 and the index of "1002" delete
        // exactly those two job ids.
        Assert.Equal(completed.Except([completed[0], "1002"]), page.CachedItems.Select(j => j.JobId));
        Assert.DoesNotContain(_client.Jobs, j => j.JobId == "1002");
        Assert.Equal($"Completed Jobs ({completed.Count - 2})", page.NavigationMenuDisplayName);
    }

    [Fact]
    public async Task WorkersAreFilteredByStateWithCounts()
    {
        var page = await OpenAsync<WorkersPageViewModel>();
        // Each worker line reads "address (State): name · tool · memory".
        const string offline = "10.0.8.24 (Offline): build-04 · Vivado 2021.1 · 32 GB";
        Assert.Equal(2, page.MaximumSimultaneousCompiles);
        Assert.Equal(1, page.GetWorkerStateCount(WorkerState.Offline));
        Assert.Equal(1, page.GetWorkerStateCount(WorkerState.Blocked));
        // Only the sum is checked, because other tests move workers between Working and
        // ReadyToWork; the running-jobs test, for one, expects no worker left Working.
        Assert.Equal(3, page.GetWorkerStateCount(WorkerState.Working) + page.GetWorkerStateCount(WorkerState.ReadyToWork));
        // At first only working, offline and service-required workers show.
        Assert.Contains(offline, page.DisplayItems);
        Assert.DoesNotContain(page.DisplayItems, w => w.Contains("(Idle)") || w.Contains("(Blocked)") || w.Contains("(Disabled)"));
        var shown = page.DisplayItems.Count;

        page.SetIsWorkerStateVisible(WorkerState.Offline, false);
        Assert.DoesNotContain(offline, page.DisplayItems);
        // GetWorkerStateCount counts every worker, shown or not, while the menu name counts only
        // the shown lines.
        Assert.Equal(1, page.GetWorkerStateCount(WorkerState.Offline));
        Assert.Equal($"Workers ({shown - 1})", page.NavigationMenuDisplayName);
        page.SetIsWorkerStateVisible(WorkerState.Blocked, true);
        Assert.Contains("10.0.8.26 (Blocked): build-06 · Vivado 2023.2 · 16 GB", page.DisplayItems);
    }

    [Fact]
    public async Task FarmRefusalDisconnectsAndShowsTheError()
    {
        var page = await OpenAsync<PendingJobsPageViewModel>();
        var console = Services.GetRequiredService<CompileFarmConsoleViewModel>();
        var errorDialog = Services.GetRequiredService<ErrorDialogViewModel>();

        // An unknown job is no error.
        await _client.MoveJobToFrontOfQueueAsync("no-such-job");
        Assert.True(page.IsConnected);
        Assert.False(console.HasError);

        var finished = _client.Jobs.First(j => j.JobState == JobState.Finished).JobId;
        // Moving a finished job is refused by the farm. The client then disconnects, keeps the
        // exception, and opens the error dialog with the farm's message, and the menu name loses
        // its count.
        await _client.MoveJobToFrontOfQueueAsync(finished);
        Assert.False(page.IsConnected);
        Assert.True(console.HasError);
        Assert.IsType<CompileFarmException>(_client.ResponseException);
        Assert.True(errorDialog.IsOpened);
        Assert.Equal($"The compile farm reported an error: Job {finished} is finished, which does not allow this request.", errorDialog.Caption);
        Assert.Equal("Pending Jobs", page.NavigationMenuDisplayName);

        // The next login opens a session again and clears the error.
        var announced = new List<string>();
        // The handler is attached before the login so the test can check that the cleared error
        // was announced, not only that HasError changed.
        console.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);
        // The login opens a new session, which starts a refresh, so the checks wait for it before
        // running.
        await RefreshedAfterAsync(() => Services.GetRequiredService<ILoginService>().LogInAsync("admin", string.Empty));
        Assert.True(page.IsConnected);
        Assert.False(console.HasError);
        Assert.Contains(nameof(console.HasError), announced);
    }

    [Fact]
    public void TheInternalUndefinedErrorCodeIsReadFromAReply()
    {
        // The test expects the numeric Result in a farm reply to deserialize to the matching
        // FarmResult member.
        var reply = new XmlSerializer(typeof(ResponseArgs)).Deserialize(new StringReader("<Response><Result>-123398</Result></Response>"));
        Assert.Equal(FarmResult.InternalUndefinedError, ((ResponseArgs)reply).Result);
    }

    /// <summary>Joins the services as Program does and gives the page's view model after a refresh of the farm.</summary>
    private async Task<TPage> OpenAsync<TPage>()
        where TPage : CompileFarmPageViewModel
    {
        // No user is given, so the app starts without logging in.
        await TestApp.StartAsync(this);
        _client = Services.GetRequiredService<ICompileFarmClientService>();
        var page = Services.GetRequiredService<TPage>();
        // A refresh started by the session's opening may still run; then BeginRefresh adds none and this waits for it.
        await RefreshedAfterAsync(() => { _client.BeginRefresh(); return Task.CompletedTask; });
        Assert.True(page.IsConnected);
        return page;
    }

    /// <summary>Runs the action and waits for the refresh it starts.</summary>
    private async Task RefreshedAfterAsync(Func<Task> action)
    {
        // RunContinuationsAsynchronously keeps the awaiting test from running inside the client's
        // RefreshCompleted handler.
        var refreshed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler completed = (sender, e) => refreshed.TrySetResult();
        // The handler is attached before the action runs, so a refresh that finishes during the
        // action is still seen. TrySetResult ignores any later refreshes.
        _client.RefreshCompleted += completed;
        await action();
        // If no refresh completes within 10 seconds, the wait throws a TimeoutException and fails
        // the test instead of hanging.
        await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        _client.RefreshCompleted -= completed;
    }

    /// <summary>
    /// Single throws when no job or more than one job has the id, for example after that job has
    /// been deleted.
    /// </summary>
    private Job Job(string jobId) => _client.Jobs.Single(j => j.JobId == jobId);
}
