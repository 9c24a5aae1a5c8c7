/*
 * Page listing compile farm workers, with a visibility flag and a count for each worker state.
 * _filters holds that pair for each of the six states. ShouldDisplayItem consults it during
 * UpdateItems, and toggling a state's visibility rebuilds the list at once. After each refresh the
 * base rebuilds the list, counts are recomputed from CachedItems, WorkerStateCountChanged is
 * raised if any count changed, and the maximum simultaneous compile setting is copied from the
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.CompileFarm
{
    public class WorkersPageViewModel : CompileFarmPageViewModel<Worker>
    {
        public const string Address = "workers";
        public const int NoSimultaneousCompiles = 0;

        public static readonly IReadOnlyList<WorkerState> AllWorkerStates = new[]
        {
            WorkerState.Working,
            WorkerState.ReadyToWork,
            WorkerState.Offline,
            WorkerState.Blocked,
            WorkerState.Disabled,
            WorkerState.ServiceRequired
        };

        /// <summary>
        /// Every state starts at count zero; GenerateInitialFilter decides which states start
        /// visible.
        /// </summary>
        private readonly Dictionary<WorkerState, (bool IsVisible, int Count)> _filters = AllWorkerStates.ToDictionary(state => state, GenerateInitialFilter);

        private int _maximumSimultaneousCompiles;

        public WorkersPageViewModel(ICompileFarmClientService compileFarmClient, IStringLocalizer<LocalizedStrings> localizer, DialogViewModelProvider dialogProvider)
            : base(compileFarmClient, localizer, dialogProvider)
        {
            // The base constructor has already filled CachedItems, so counts are correct from the
            // start rather than only after the first refresh.
            UpdateStateCounts();
        }

        public override string PageAddress => Address;

        public event EventHandler? WorkerStateCountChanged;

        protected override IReadOnlyList<Worker> SourceItems => CompileFarmClient.Workers;

        /// <summary>
        /// The count covers visible workers only, because DisplayItems holds the filtered list.
        /// </summary>
        public override string NavigationMenuDisplayName
            => IsConnected
                ? Localize("Workers_TitleWithCount", DisplayItems.Count)
                : Localize("Workers_Title");

        public int MaximumSimultaneousCompiles
        {
            get => _maximumSimultaneousCompiles;
            protected set => SetValue(ref _maximumSimultaneousCompiles, value);
        }

        public int GetWorkerStateCount(WorkerState state)
        {
            // States outside AllWorkerStates have no entry and report zero.
            if (!_filters.TryGetValue(state, out var stateInfo)) return 0;

            return stateInfo.Count;
        }

        public bool IsWorkerStateVisible(WorkerState state)
        {
            return _filters.TryGetValue(state, out var stateInfo) && stateInfo.IsVisible;
        }

        /// <summary>
        /// Indexing _filters throws KeyNotFoundException for a state outside AllWorkerStates,
        /// unlike the two getters above.
        /// </summary>
        public void SetIsWorkerStateVisible(WorkerState state, bool visible)
        {
            (bool IsVisible, int Count) stateInfo = _filters[state];

            // The list is rebuilt only on a real change; hiding a state drops its workers from
            // DisplayItems, and UpdateItems keeps the selection on rows still listed.
            if (visible != stateInfo.IsVisible)
            {
                _filters[state] = (visible, stateInfo.Count);
                UpdateItems();
            }
        }

        protected override bool ShouldDisplayItem(Worker item)
        {
            return IsWorkerStateVisible(item.WorkerState);
        }

        internal override string FormatDisplayItem(Worker item)
        {
            return Localize("Workers_WorkerListItemFormat", GetIpAddress(item.SessionId), GetStateString(item.WorkerState), item.Description);
        }

        protected override void OnRefreshCompleted()
        {
            base.OnRefreshCompleted();
            // Runs after base.OnRefreshCompleted so the counts read the CachedItems snapshot just
            // taken.
            UpdateStateCounts();
            MaximumSimultaneousCompiles = CompileFarmClient.MaximumSimultaneousCompiles;
        }

        private void UpdateStateCounts()
        {
            // Counts cover all cached workers, including those in hidden states.
            ILookup<WorkerState, Worker> statesToWorkers = CachedItems.ToLookup(worker => worker.WorkerState);

            var countChanged = false;

            foreach (WorkerState workerState in AllWorkerStates)
            {
                (bool IsVisible, int Count) currentStateInfo = _filters[workerState];

                // For example, workers Working, Working and Offline give Working 2, Offline 1 and
                // zero for the other four states.
                int actualCount = statesToWorkers.Contains(workerState) ? statesToWorkers[workerState].Count() : 0;

                if (actualCount != currentStateInfo.Count)
                {
                    _filters[workerState] = (currentStateInfo.IsVisible, actualCount);
                    countChanged = true;
                }
            }

            // A single event covers any number of changed states; listeners read the new values
            // through GetWorkerStateCount.
            if (countChanged)
            {
                WorkerStateCountChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static (bool IsVisible, int Count) GenerateInitialFilter(WorkerState state)
        {
            // Working, Offline and ServiceRequired start visible; ReadyToWork, Blocked and
            // Disabled start hidden.
            return (state == WorkerState.Working || state == WorkerState.Offline || state == WorkerState.ServiceRequired, 0);
        }

        private string GetIpAddress(string? sessionId)
        {
            Session? session = CompileFarmClient.Sessions.FirstOrDefault(s => s.SessionId == sessionId);
            // Shows the raw session ID when no session matches, and an empty string when the ID is
            // null.
            return session?.IpAddress ?? sessionId ?? string.Empty;
        }

        private string GetStateString(WorkerState state)
        {
            string resultKey = string.Empty;

            switch (state)
            {
                case WorkerState.ReadyToWork:
                    resultKey = "Workers_IdleItemState";
                    break;

                case WorkerState.Working:
                    resultKey = "Workers_WorkingItemState";
                    break;

                case WorkerState.Offline:
                    resultKey = "Workers_OfflineItemState";
                    break;

                case WorkerState.ServiceRequired:
                    resultKey = "Workers_ServiceRequiredItemState";
                    break;

                case WorkerState.Blocked:
                    resultKey = "Workers_BlockedItemState";
                    break;

                case WorkerState.Disabled:
                    resultKey = "Workers_DisabledItemState";
                    break;

                // Any state not listed above, such as an undefined enum value, gets a generic
                // unknown label.
                default:
                    resultKey = "Workers_StateUnknownItemState";
                    break;
            }

            return Localize(resultKey);
        }
    }
}
