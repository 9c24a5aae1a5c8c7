using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Model.WebServiceManagement;
using NationalInstruments.WebConfiguration.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

// Ignore Spelling: ws, arg, apikey

namespace NationalInstruments.WebConfiguration.ViewModel.WebServicesManagement
{
    /// <summary>
    /// Provides a view model for the Web Service Management page.
    /// </summary>
    public class WebServiceManagementPageViewModel : RevertiblePageViewModel
    {
        /// <summary>Address of the Web Service Management page.</summary>
        public const string Address = "web-services";

        private bool _canRefresh;
        private bool _loading;

        internal IWebServiceManager WebServiceManager { get; }

        /// <summary>
        /// Starts empty rather than null so index lookups and selection work before the first
        /// refresh.
        /// </summary>
        private IReadOnlyList<WebServiceViewModel> _webServices = Array.Empty<WebServiceViewModel>();

        /// <summary>
        /// Holds view-model instances from the current WebServices. After WebServices is replaced,
        /// the selection must be rebuilt, which RefreshAsync does by Id.
        /// </summary>
        private readonly List<WebServiceViewModel> _selectedWebServices = new List<WebServiceViewModel>();

        private IReadOnlyList<WebMethodViewModel> _webMethods = Array.Empty<WebMethodViewModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceManagementPageViewModel"/> class.
        /// </summary>
        /// <param name="webServiceManager">
        /// A <see cref="IWebServiceManager"/> that manages the registered web services on a target.
        /// </param>
        /// <param name="serviceProvider">core service provider.</param>
        /// <param name="dialogProvider">dialog view model provider.</param>
        /// <param name="deviceInformation">The device information service.</param>
        public WebServiceManagementPageViewModel(
            IWebServiceManager webServiceManager,
            CoreServiceProvider serviceProvider,
            DialogViewModelProvider dialogProvider,
            IDeviceInformationService deviceInformation)
            : base(serviceProvider, dialogProvider)
        {
            WebServiceManager = webServiceManager;
            DeviceInformation = deviceInformation;
        }

        /// <inheritdoc />
        public override bool ShowInNavigationMenu
        {
            get
            {
                // Throws if no device information service was supplied.
                return !DeviceInformation.HideWebServicesPages;
            }
        }

        /// <inheritdoc />
        public override string PageAddress
        {
            get
            {
                return Address;
            }
        }

        /// <inheritdoc />
        public override string NavigationMenuDisplayName
        {
            get
            {
                return Localize(nameof(LocalizedStrings.WebServicesManagementPage_Title));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user is required to log in in order to view this page.
        /// </summary>
        public virtual bool LoginRequired
        {
            get
            {
                // Having the "GetWSAPIKey" permission is the test for being able to use the page
                // at all. Without it, refresh is skipped.
                return !HasPermission("GetWSAPIKey");
            }
        }

        /// <summary>
        /// Gets the message that informs users that they must log in to be able to use this page.
        /// </summary>
        public string LoginRequiredMessage
        {
            get
            {
                return Localize(nameof(LocalizedStrings.WebServicesManagementPage_LoginRequired_Message));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the refresh operation can be performed.
        /// </summary>
        public bool CanRefresh
        {
            get
            {
                return _canRefresh;
            }

            set
            {
                SetValue(ref _canRefresh, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the page is loading.
        /// </summary>
        public virtual bool Loading
        {
            get
            {
                return _loading;
            }

            set
            {
                SetValue(ref _loading, value);
            }
        }

        /// <inheritdoc />
        public override async Task InitializeAsync()
        {
            // Base initialization reverts first, then the selection is cleared and the service
            // list is loaded.
            Loading = true;
            await base.InitializeAsync();

            SelectWebServices(Array.Empty<int>());
            await RefreshAsync();

            Loading = false;
        }

        /// <summary>Gets a value indicating whether the Application Web Server feature is installed on the target.</summary>
        public virtual bool IsApplicationWebServerInstalled
        {
            get
            {
                return WebServiceManager.IsApplicationWebServerInstalled;
            }
        }

        /// <summary>Gets a value indicating whether the client is connecting to the target over SSL.</summary>
        public virtual bool IsCommunicatingOverSsl
        {
            get
            {
                return WebServiceManager.IsCommunicatingOverSsl;
            }
        }

        /// <summary>Gets a value indicating whether the webpage's connection with the target is a RDP connection or not.</summary>
        public virtual bool IsRemoteDesktopConnection
        {
            get
            {
                return WebServiceManager.IsRemoteDesktopConnection;
            }
        }

        /// <summary>Gets a value indicating whether an operation can be performed against currently selected web service.</summary>
        public virtual bool CanManageSelectedWebService
        {
            get
            {
                // Disabled while an operation runs (CanRefresh false), without the "ManageWS"
                // permission, or with nothing selected.
                return CanRefresh && HasPermission("ManageWS") && SelectedWebServices.Any();
            }
        }

        /// <summary>Gets a value indicating whether the 'Pause' operation can be performed against at least one of currently selected web services.</summary>
        public virtual bool CanPauseSelectedWebService
        {
            get
            {
                // Enabled when at least one selected service is running. Services in other states
                // are skipped by OnPauseAsync.
                return CanManageSelectedWebService && SelectedWebServices.Any(ws => ws.Status == WebServiceStatus.Running);
            }
        }

        /// <summary>Gets a value indicating whether the 'Resume' operation can be performed against at least one of currently selected web services.</summary>
        public virtual bool CanResumeSelectedWebService
        {
            get
            {
                return CanManageSelectedWebService && SelectedWebServices.Any(ws => ws.Status == WebServiceStatus.Paused);
            }
        }

        /// <summary>Gets a value indicating whether an unpublish operation can be performed against currently selected web service.</summary>
        public virtual bool CanUnpublishSelectedWebService
        {
            get
            {
                // Unpublishing needs the separate "UndeployWS" permission, not "ManageWS".
                return CanRefresh && HasPermission("UndeployWS") && SelectedWebServices.Any();
            }
        }

        /// <summary>Gets the collection of view models wrapping web services.</summary>
        public virtual IReadOnlyList<WebServiceViewModel> WebServices
        {
            get
            {
                return _webServices;
            }

            protected set
            {
                SetValue(ref _webServices, value);
            }
        }

        /// <summary>Gets the collection of selected web services.</summary>
        internal IEnumerable<WebServiceViewModel> SelectedWebServices
        {
            get
            {
                return _selectedWebServices;
            }
        }

        /// <summary>Gets the collection of indexes of currently selected web services.</summary>
        public IEnumerable<int> SelectedWebServiceIndexes
        {
            get
            {
                // Indexes are looked up in the current list. Selected items no longer present are
                // dropped instead of returning -1.
                return _selectedWebServices.Select(s => WebServices.IndexOf(s)).Where(i => i >= 0);
            }
        }

        /// <summary>Gets the collection of view models wrapping web methods of currently selected web service.</summary>
        public virtual IReadOnlyList<WebMethodViewModel> WebMethods
        {
            get
            {
                return _webMethods;
            }

            protected set
            {
                SetValue(ref _webMethods, value);
            }
        }

        /// <summary>Selects web services based on provided collection of indexes.</summary>
        /// <param name="indexes">Indexes of web services to be selected.</param>
        public void SelectWebServices(params int[] indexes)
        {
            SelectWebServices((IEnumerable<int>)indexes);
        }

        /// <summary>Selects web services based on provided collection of indexes.</summary>
        /// <param name="indexes">Indexes of web services to be selected.</param>
        public void SelectWebServices(IEnumerable<int> indexes)
        {
            // Replaces the whole selection, so an empty array clears it.
            _selectedWebServices.Clear();

            // Out-of-range indexes are ignored silently. For example, [0, 5] with 3 services
            // selects only the first. Duplicate indexes add the same service twice.
            var selectedServices = indexes
                .Where(i => i >= 0 && i < WebServices.Count) // only select real indexes
                .Select(i => WebServices[i]);

            _selectedWebServices.AddRange(selectedServices);

            OnSelectedWebServicesUpdated();
        }

        /// <summary>Performs a refresh operation.</summary>
        /// <returns>Task that completes when the operation is completed.</returns>
        public virtual async Task RefreshAsync()
        {
            // Users without the key permission, or pages without a manager, keep the current list
            // untouched.
            if (LoginRequired || WebServiceManager == null)
            {
                return;
            }

            // Selection is remembered by service Id, because the refresh creates new view-model
            // instances.
            var previouslySelectedWebServiceIds = ClearAndCacheSelectedWebServices();

            // Started before the progress dialog is shown, so the dialog only observes it.
            // Timeouts are not remapped for refresh (false).
            var refreshTask = RefreshCoreAsync();
            await ExecuteOperationAsync(() => DialogViewModels.Progress.ShowAsync(Localize(nameof(LocalizedStrings.WebServicesManagementPage_RefreshDialog_Title)), Localize(nameof(LocalizedStrings.WebServicesManagementPage_RefreshDialog_Progress)), refreshTask), false);

            // Services that vanished during the refresh simply drop out of the selection.
            SelectWebServicesWithIds(previouslySelectedWebServiceIds);
        }

        /// <summary>Performs a pause operation against all currently selected web services.</summary>
        /// <returns>Task that completes when the operation is completed.</returns>
        public virtual Task OnPauseAsync()
        {
            if (!CanPauseSelectedWebService)
            {
                return Task.CompletedTask;
            }

            // Only running services get a pause request, so mixed selections do not send invalid
            // transitions.
            return ChangeSelectedServiceStatusAsync(StatusChangeAction.Pause, s => s.Status == WebServiceStatus.Running);
        }

        /// <summary>Performs a resume operation against all currently selected web services.</summary>
        /// <returns>Task that completes when the operation is completed.</returns>
        public virtual Task OnResumeAsync()
        {
            if (!CanResumeSelectedWebService)
            {
                return Task.CompletedTask;
            }

            return ChangeSelectedServiceStatusAsync(StatusChangeAction.Resume, s => s.Status == WebServiceStatus.Paused);
        }

        /// <summary>Performs a restart operation against all currently selected web services.</summary>
        /// <returns>Task that completes when the operation is completed.</returns>
        public virtual Task OnRestartAsync()
        {
            if (!CanManageSelectedWebService)
            {
                return Task.CompletedTask;
            }

            return ChangeSelectedServiceStatusAsync(StatusChangeAction.Restart);
        }

        /// <summary>Performs an unpublish operation against all currently selected web services.</summary>
        /// <returns>Task that completes when the operation is completed.</returns>
        public virtual async Task OnUnpublishAsync()
        {
            if (!CanUnpublishSelectedWebService)
            {
                return;
            }

            // Timeouts are reported as change-status timeouts. The selection is cleared afterwards
            // whether or not undeploy succeeded.
            await ExecuteOperationAsync(() => WebServiceManager.UndeployWebServicesAsync(SelectedWebServices.Select(s => s.WebService)), true);

            SelectWebServices(Array.Empty<int>());
            // Rebuilds from the manager's cached list without reconnecting, so no progress dialog
            // is shown.
            RefreshWebServices();
        }

        /// <inheritdoc/>
        protected override Task RevertCoreAsync() => IsInitializing ? Task.CompletedTask : RefreshAsync();

        /// <inheritdoc/>
        public override Task HandleExceptionAsync(Exception e)
        {
            // Key retrieval failures get a dedicated localized message. Other exceptions go to the
            // base handler, which does nothing here.
            if (e is GetKeyFailureException)
            {
                return DialogViewModels.Error.ShowAsync(Localize(nameof(LocalizedStrings.WSAPIKey_GetKeyError)), Localize(nameof(LocalizedStrings.ErrorDialog_Title)));
            }

            return base.HandleExceptionAsync(e);
        }

        /// <summary>Device information service.</summary>
        protected IDeviceInformationService DeviceInformation { get; }

        private async Task ExecuteOperationAsync(Func<Task> operation, bool handleTimeouts = true)
        {
            try
            {
                // Disable refresh while operation is in progress
                CanRefresh = false;

                // Exceptions are handled rather than rethrown, so callers continue with their
                // follow-up steps after a failure.
                await operation();
            }
            catch (TaskCanceledException e) when (handleTimeouts)
            {
                // Timeout applies only to 'Pause' / 'Resume' / 'Restart' / 'Unpublish', not to 'Refresh'.
                var exception = new InvalidChangeStatusResponseException(NationalInstruments.WebConfiguration.Resources.LocalizedStrings.WebServicesManagementPage_ChangeStatusTimeoutMessage, e);
                await HandleExceptionAsync(exception);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }
            finally
            {
                // Always restored, even after errors, so the management buttons do not stay
                // disabled.
                CanRefresh = true;
            }
        }

        private async Task RefreshCoreAsync()
        {
            // Connecting refreshes the manager's state, and the dependent flags are re-announced
            // afterwards.
            await WebServiceManager.ConnectAsync();

            OnPropertyChanged(nameof(IsApplicationWebServerInstalled));
            OnPropertyChanged(nameof(IsRemoteDesktopConnection));

            RefreshWebServices();
        }

        private void RefreshWebServices()
        {
            // Sorted by display name. The selection indexes refer to this sorted order. A null
            // list from the manager becomes empty.
            WebServices = WebServiceManager.WebServices?
                .Select(ws => new WebServiceViewModel(ws, Localizer))
                .OrderBy(ws => ws.DisplayName).ToArray() ?? Array.Empty<WebServiceViewModel>();
        }

        private IReadOnlyList<WebMethodViewModel> GetWebMethodViewModels()
        {
            // Methods are shown only when exactly one service is selected.
            return _selectedWebServices.Count != 1
                ? Array.Empty<WebMethodViewModel>()
                : _selectedWebServices[0].WebMethods;
        }

        private Task ChangeSelectedServiceStatusAsync(StatusChangeAction action)
        {
            return ChangeSelectedServiceStatusAsync(action, s => true);
        }

        private async Task ChangeSelectedServiceStatusAsync(StatusChangeAction action, Func<WebServiceViewModel, bool> predicate)
        {
            // The query is deferred, so the status changes start inside ExecuteOperationAsync,
            // after refresh is disabled.
            var tasks = SelectedWebServices.Where(predicate)
                                           .Select(s => s.ChangeStatusAsync(action));

            await ExecuteOperationAsync(() => Task.WhenAll(tasks), true);
            // Raised so the list re-reads each service's updated Status. The collection itself is
            // unchanged. Pause and Resume depend on those statuses.
            OnPropertyChanged(nameof(WebServices));
            OnPropertyChanged(nameof(CanPauseSelectedWebService));
            OnPropertyChanged(nameof(CanResumeSelectedWebService));
        }

        private IReadOnlyCollection<string> ClearAndCacheSelectedWebServices()
        {
            // Collected as a HashSet so the later Contains check is fast and duplicates collapse.
            var selectedIds = _selectedWebServices.Select(s => s.WebService.Id).ToHashSet();
            SelectWebServices(Array.Empty<int>());
            return selectedIds;
        }

        private void SelectWebServicesWithIds(IReadOnlyCollection<string> previouslySelectedIds)
        {
            // Appends without clearing, relying on ClearAndCacheSelectedWebServices having emptied
            // the selection first.
            _selectedWebServices.AddRange(_webServices.Where(ws => previouslySelectedIds.Contains(ws.WebService.Id)));
            OnSelectedWebServicesUpdated();
        }

        private void OnSelectedWebServicesUpdated()
        {
            OnPropertyChanged(nameof(SelectedWebServices));
            OnPropertyChanged(nameof(SelectedWebServiceIndexes));
            OnPropertyChanged(nameof(CanManageSelectedWebService));
            OnPropertyChanged(nameof(CanPauseSelectedWebService));
            OnPropertyChanged(nameof(CanResumeSelectedWebService));
            OnPropertyChanged(nameof(CanUnpublishSelectedWebService));
            // Recomputed last, because the method list depends on the selection count just
            // updated.
            WebMethods = GetWebMethodViewModels();
        }
    }
}
