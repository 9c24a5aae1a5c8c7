/*
 * Presents the compile farm console's state to the UI and keeps it current by polling the client
 * service. When the service is available at construction, the view model subscribes to the
 * service's error and refresh-completed events and starts a timer that begins a refresh each
 * period while AutoRefresh is on. A completed refresh copies the service's external-connections
 * flag into the bindable property and re-announces HasError. An error re-announces HasError and
 * shows a localized dialog. Disposal detaches both handlers and stops the timer.
 */
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;

using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.CompileFarm
{
    /// <summary>
    /// Contains the ViewModel for the top level page in the compile farm tab.
    /// </summary>
    public class CompileFarmConsoleViewModel : NavigationGroupViewModel
    {
        /// <summary>
        /// Read only when the timer is created, so changing it later leaves existing timers at
        /// their old period.
        /// </summary>
        internal static TimeSpan AutoRefreshPeriod { get; set; } = TimeSpan.FromSeconds(5);

        private readonly ICompileFarmClientService _compileFarmClient;
        private readonly ErrorDialogViewModel _errorDialogViewModel;
        /// <summary>
        /// Stays null when the service was unavailable at construction, which is why disposal uses
        /// a null-conditional call.
        /// </summary>
        private readonly System.Threading.Timer? _autoRefreshTimer;

        private bool _allowExternalConnections;
        private bool _autoRefresh = true;

        /// <summary>
        /// Creates and intializes a new CompileFarmConsoleViewModel.
        /// </summary>
        public CompileFarmConsoleViewModel(
            ICompileFarmClientService compileFarmClient,
            RunningJobsPageViewModel runningJobsViewModel,
            PendingJobsPageViewModel pendingJobsViewModel,
            CompletedJobsPageViewModel completedJobsViewModel,
            WorkersPageViewModel workersViewModel,
            ErrorDialogViewModel errorDialogViewModel,
            IStringLocalizer<LocalizedStrings> localizer)
            : base(
            localizer,
            runningJobsViewModel,
            pendingJobsViewModel,
            completedJobsViewModel,
            workersViewModel)
        {
            _compileFarmClient = compileFarmClient;
            _errorDialogViewModel = errorDialogViewModel;

            // Without the service, no events are subscribed and no timer runs.
            if (_compileFarmClient.IsServiceAvailable)
            {
                _compileFarmClient.FarmErrorOccurred += FarmErrorOccurred;
                _compileFarmClient.RefreshCompleted += RefreshCompleted;
                // Due time and period are equal, so with 5 seconds the first tick comes 5 seconds
                // after construction and then every 5 seconds.
                _autoRefreshTimer = new System.Threading.Timer(RefreshCallback, null, AutoRefreshPeriod, AutoRefreshPeriod);
            }
        }

        /// <inheritdoc/>
        public override string Identifier => "CompileFarmConsole";

        /// <inheritdoc/>
        public override string DisplayName => Localize("NavigationMenuGroup_CompileFarmConsole");

        public bool HasError => _compileFarmClient.ResponseException != null;

        public bool AutoRefresh
        {
            get => _autoRefresh;
            set
            {
                SetValue(ref _autoRefresh, value);
            }
        }

        /// <summary>
        /// Starts a refresh of the compile farm state.
        /// </summary>
        public void BeginRefresh()
        {
            _compileFarmClient.BeginRefresh();
        }

        /// <summary>
        /// The checkbox is enabled only when the service is available and the client reports it is
        /// on the local host.
        /// </summary>
        public bool DisableAllowExternalConnectionsCheckbox => !_compileFarmClient.IsServiceAvailable
            || !_compileFarmClient.IsLocalHost;

        public bool AllowExternalConnections
        {
            get => _allowExternalConnections;
            set
            {
                SetValue(ref _allowExternalConnections, value);
            }
        }

        public virtual bool ShowHelpTopic => _compileFarmClient.IsServiceAvailable;

        /// <summary>
        /// Pushes the current local value to the service; the local value is overwritten from the
        /// service on the next completed refresh.
        /// </summary>
        public Task SetAllowExternalConnectionsAsync()
        {
            return _compileFarmClient.SetAllowExternalConnectionsAsync(AllowExternalConnections);
        }

        /// <inheritdoc/>
        protected override void DisposeManagedResources()
        {
            // Detaching stops the client's events from calling back into this instance once it is
            // disposed.
            _compileFarmClient.FarmErrorOccurred -= FarmErrorOccurred;
            _compileFarmClient.RefreshCompleted -= RefreshCompleted;
            _autoRefreshTimer?.Dispose();

            base.DisposeManagedResources();
        }

        private void FarmErrorOccurred(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(HasError));

            // Relies on ResponseException being set whenever this event fires; the null-forgiving
            // operator only silences the compiler warning.
            var caption = Localize(
                "CompileFarm_ErrorDialogCaption",
                _compileFarmClient.ResponseException!.Message);

            _errorDialogViewModel.Show(caption);
        }

        private void RefreshCallback(object? state)
        {
            // The timer keeps ticking when AutoRefresh is off; those ticks simply do nothing.
            if (AutoRefresh)
            {
                BeginRefresh();
            }
        }

        private void RefreshCompleted(object? sender, EventArgs e)
        {
            // Assigning through the property, not the field, raises change notification for bound
            // views.
            AllowExternalConnections = _compileFarmClient.AllowExternalConnections;
            OnPropertyChanged(nameof(HasError));
        }
    }
}
