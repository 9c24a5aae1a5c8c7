using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// This service provides all the functionality that Windows CF Client has.
    /// </summary>
    public interface ICompileFarmClientService
    {
        /// <summary>
        /// Gets whether this service can be used.
        /// This is not the same as <see cref="IsConnected"/> which means this service is communicating with CF server.
        /// </summary>
        bool IsServiceAvailable { get; }

        /// <summary>
        /// Gets whether this service is communicating with CF server.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Initializes this service instance.
        /// </summary>
        /// <returns>A task that represents the asynchronous initialize operation.</returns>
        Task InitializeAsync();

        /// <summary>
        /// Populates the <see cref="Jobs"/>, <see cref="Workers"/>, <see cref="Users"/>, and <see cref="Sessions"/> collection properties from the CF server.
        /// Upon completion, raises <see cref="RefreshCompleted"/>.
        /// </summary>
        void BeginRefresh();

        /// <summary>
        /// Gets a list of the <see cref="Jobs"/> related to the collection properties, populated when <see cref="BeginRefresh()"/> is called.
        /// </summary>
        IReadOnlyList<Job> Jobs { get; }

        /// <summary>
        /// Gets a list of the <see cref="Worker"/>'s related to the collection properties, populated when <see cref="BeginRefresh()"/> is called.
        /// </summary>
        IReadOnlyList<Worker> Workers { get; }

        /// <summary>
        /// Gets a list of the <see cref="User"/>'s related to the collection properties, populated when <see cref="BeginRefresh()"/> is called.
        /// </summary>
        IReadOnlyList<User> Users { get; }

        /// <summary>
        /// Gets a list of the <see cref="Session"/>'s related to the collection properties, populated when <see cref="BeginRefresh()"/> is called.
        /// </summary>
        IReadOnlyList<Session> Sessions { get; }

        /// <summary>
        /// Gets whether we are connected to a compile farm server running on 'localhost'.
        /// </summary>
        bool IsLocalHost { get; }

        /// <summary>
        /// Gets any remote procedure call exception resulting from a call to <see cref="BeginRefresh()"/>.
        /// </summary>
        Exception ResponseException { get; }

        /// <summary>
        /// Gets whether clients can connect to a local host compile farm server.
        /// </summary>
        bool AllowExternalConnections { get; }

        /// <summary>
        /// Gets the maximum number of simultaneous compilations for the compile farm.
        /// </summary>
        int MaximumSimultaneousCompiles { get; }

        /// <summary>
        /// Raised when refresh is completed after <see cref="BeginRefresh()"/> is called.
        /// </summary>
        event EventHandler RefreshCompleted;

        /// <summary>
        /// Raised when this service connects or disconnects to the CF server.
        /// </summary>
        event EventHandler ConnectionStatusChanged;

        /// <summary>
        /// Raised when a farm error occurs.
        /// </summary>
        event EventHandler FarmErrorOccurred;

        /// <summary>
        /// Cancels the specified jobs on the CF server.
        /// </summary>
        /// <param name="jobIds">The <see cref="Job.Id"/>'s of the jobs to cancel.</param>
        /// <returns>A task that represents the asynchronous cancel operation.</returns>
        Task CancelJobsAsync(IEnumerable<string> jobIds);

        /// <summary>
        /// Deletes the specified jobs on the CF server.
        /// </summary>
        /// <param name="jobIds">The <see cref="Job.Id"/>'s of the job to delete.</param>
        /// <returns>A task that represents the asynchronous delete operation.</returns>
        Task DeleteJobsAsync(IEnumerable<string> jobIds);

        /// <summary>
        /// Sets whether clients can connect to a local host compile farm server.
        /// </summary>
        /// <param name="allowExternalConnection">Whether external connections are allowed.</param>
        /// <returns>A task that represents the asynchronous set operation.</returns>
        Task SetAllowExternalConnectionsAsync(bool allowExternalConnection);

        /// <summary>
        /// Moves the job down one position in the queue.
        /// </summary>
        /// <param name="jobId">The <see cref="Job.Id"/> of the job to move.</param>
        /// <returns>A task that represents the asynchronous move operation.</returns>
        Task MoveJobDownQueueAsync(string jobId);

        /// <summary>
        /// Moves the job to the end of the queue.
        /// </summary>
        /// <param name="jobId">The <see cref="Job.Id"/> of the job to move.</param>
        /// <returns>A task that represents the asynchronous move operation.</returns>
        Task MoveJobToBackOfQueueAsync(string jobId);

        /// <summary>
        /// Moves the job up one position in the queue.
        /// </summary>
        /// <param name="jobId">The <see cref="Job.Id"/> of the job to move.</param>
        /// <returns>A task that represents the asynchronous move operation.</returns>
        Task MoveJobUpQueueAsync(string jobId);

        /// <summary>
        /// Moves the job to the front of the queue.
        /// </summary>
        /// <param name="jobId">The <see cref="Job.Id"/> of the job to move.</param>
        /// <returns>A task that represents the asynchronous move operation.</returns>
        Task MoveJobToFrontOfQueueAsync(string jobId);

        /// <summary>
        /// Revert and requeue the specified running jobs.
        /// </summary>
        /// <param name="jobIds">The <see cref="Job.Id"/>'s of the jobs to revert.</param>
        /// <returns>A task that represents the asynchronous revert operation.</returns>
        Task RevertRunningJobsAsync(IEnumerable<string> jobIds);
    }
}
