using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Resources;

// Ignore Spelling: Dialogs, wasmControl

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// Revert-able page view model.
    /// </summary>
    public abstract class RevertiblePageViewModel : PageViewModel
    {
        /// <summary>JavaScript interrop set isDirty method name.</summary>
        internal static readonly string JavaScriptSetIsDirtyMethodName = "setIsDirty";

        /// <summary>
        /// Kept in step with the page's unload guard through SetIsDirtyAsync; setting it directly
        /// leaves the browser side unaware.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Suppresses the automatic revert on login-state changes while a save or revert is already
        /// running, so a logout during save does not trigger a second revert.
        /// </summary>
        private bool _isSavingOrReverting;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevertiblePageViewModel"/> class.
        /// </summary>
        /// <param name="serviceProvider">service provider.</param>
        /// <param name="dialogProvider">dialog provider.</param>
        protected RevertiblePageViewModel(CoreServiceProvider serviceProvider, DialogViewModelProvider dialogProvider) : base(serviceProvider.Localizer, dialogProvider)
        {
            CoreServices = serviceProvider;
        }

        /// <summary>Core service provider.</summary>
        protected CoreServiceProvider CoreServices { get; }

        /// <summary>JavaScript runtime.</summary>
        internal IJSRuntime JavaScriptRuntime => CoreServices.JavaScriptRuntime;

        /// <summary>Gets the login service.</summary>
        protected ILoginService LoginService => CoreServices.LoginService;

        /// <summary>Gets a value indicating whether the user is logged in or not.</summary>
        public virtual bool IsUserLoggedIn => LoginService?.LoggedIn ?? false;

        /// <summary>Gets the header message stating login is required.</summary>
        public string LoginRequiredHeader => Localize(nameof(LocalizedStrings.LoginRequired_Header));

        /// <summary>log out warning flag. </summary>
        public bool ShowLogoutWarning
        {
            get; protected set;
        }

        /// <summary>This is used to track whether the page is currently initializing or not</summary>
        protected bool IsInitializing { get; set; }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public override async Task InitializeAsync()
        {
            // Set before handlers and the initial revert so subclasses can tell initial loading
            // apart from user-driven changes.
            IsInitializing = true;
            RegisterHandlers();
            // Loads the page data and clears the dirty state before the base initialization runs.
            await RevertAsync();
            await base.InitializeAsync();
            IsInitializing = false;
        }

        /// <summary>Set the dirty state to the given value. Does nothing if the current state is that given.</summary>
        /// <param name="isDirty">the new state.</param>
        public async Task SetIsDirtyAsync(bool isDirty = true)
        {
            // Skips the JavaScript round trip and the property-changed notification when nothing
            // changes.
            if (IsDirty == isDirty)
            {
                return;
            }

            // The runtime can be null, for example when no browser host is present, so only the
            // view-model state is updated then.
            if (JavaScriptRuntime != null)
            {
                await JavaScriptRuntime.InvokeVoidAsync(JavaScriptSetIsDirtyMethodName, isDirty);
            }

            // Updated after the JavaScript call, so if that call throws, IsDirty keeps its old
            // value.
            IsDirty = isDirty;
        }

        /// <summary>
        /// Gets a value indicating whether the current page has outstanding changes to save.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }

            protected set
            {
                SetValue(ref _isDirty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the web page is able to be saved, based on current changes and login state.
        /// </summary>
        public virtual bool CanSave
        {
            get
            {
                return IsDirty;
            }
        }

        /// <inheritdoc />
        public async Task<bool> SaveAsync()
        {
            // Set before the CanSave check so that a session change raised during any step of the
            // save is ignored.
            _isSavingOrReverting = true;
            try
            {
                if (!CanSave)
                {
                    return false;
                }

                PrepareForSave();

                var shouldLogout = false;
                // The user must confirm the logout warning first. Cancelling aborts the save, and
                // SaveCoreAsync never runs.
                if (ShowLogoutWarning)
                {
                    var continueToLogoutMessageResult = await ShowLogoutWarningDialogAsync();
                    shouldLogout = continueToLogoutMessageResult == MessageBoxResult.Yes;

                    if (!shouldLogout)
                    {
                        return false;
                    }
                }

                var saveResult = await SaveCoreAsync();
                // A false result leaves the page dirty and unchanged, so the user can retry or
                // revert.
                if (saveResult)
                {
                    await FinalizeSaveResultAsync(shouldLogout);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through the dialog and the method returns false instead of
                // throwing to the view.
                HandleException(ex);
            }
            finally
            {
                // Cleared in finally so every early return and exception path re-enables automatic
                // reverts.
                _isSavingOrReverting = false;
            }

            return false;
        }

        /// <summary>
        /// Show log out warning dialog.
        /// </summary>
        /// <returns> A task that represents the work queued to execute in the ThreadPool. The result of the task contains the result of the warning dialog .</returns>
        protected Task<MessageBoxResult> ShowLogoutWarningDialogAsync()
        {
            return DialogViewModels.MessageBox.ShowAsync(Localize(nameof(LocalizedStrings.LogOutWarning_Title)), Localize(nameof(LocalizedStrings.LogOutWarning_Message)), Localize(nameof(LocalizedStrings.LogOutWarning_YesButtonText)), Localize(nameof(LocalizedStrings.Dialog_Cancel)));
        }

        /// <summary>Reverts the web page to its loaded data.</summary>
        public virtual async Task RevertWithPromptAsync()
        {
            // Only an explicit Yes reverts. Any other dialog result keeps the pending edits.
            var answer = await DialogViewModels.MessageBox.ShowAsync(Localize(nameof(LocalizedStrings.RevertDialog_Title)), Localize(nameof(LocalizedStrings.RevertDialog_Message)));

            if (answer == MessageBoxResult.Yes)
            {
                await RevertAsync();
            }
        }

        /// <inheritdoc />
        public async Task RevertAsync()
        {
            _isSavingOrReverting = true;
            try
            {
                // The order matters: reload data, then clear dirty, then drop the logout warning,
                // then let subclasses finalize against the fresh state.
                await RevertCoreAsync();
                await SetIsDirtyAsync(false);
                ShowLogoutWarning = false;
                FinalizeRevertResult();
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            _isSavingOrReverting = false;
        }

        /// <summary>Execute additional steps before saving.</summary>
        protected virtual void PrepareForSave()
        {
        }

        /// <summary>Saves the current page data to the server.</summary>
        /// <returns>True if the save completed successfully, false otherwise.</returns>
        protected virtual Task<bool> SaveCoreAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>Reverts the current web page to its last saved data.</summary>
        /// <returns><see cref="Task"/> of the result of the revert operation.</returns>
        protected virtual Task RevertCoreAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>Finalizes the result of the revert from viewmodel.</summary>
        protected virtual void FinalizeRevertResult()
        {
        }

        /// <summary>Default handler for exceptions.</summary>
        /// <param name="e">The <see cref="Exception"/>.</param>
        protected virtual void HandleException(Exception e)
        {
            DialogViewModels.Error.Show(e);
        }

        /// <summary>Check that the session has a given permission.</summary>
        /// <param name="permission">permission to check for.</param>
        /// <returns>whether the session has that permssion.</returns>
        protected bool HasPermission(string permission)
        {
            // False when there is no login service, which the == true comparison guarantees.
            return LoginService?.Permissions.Any(p => p.Name == permission) == true;
        }

        private async Task FinalizeSaveResultAsync(bool shouldLogout)
        {
            // Logout happens before the revert, so the reloaded data reflects the logged-out
            // session.
            if (shouldLogout)
            {
                await LoginService.LogOutAsync();
            }
            await RevertAsync();
        }

        /// <summary>
        /// Login service session state changed.
        /// </summary>
        /// <param name="sender"> the event sender. </param>
        /// <param name="e"> the event arguments.</param>
        protected virtual void LoginServiceSessionStateChanged(object? sender, EventArgs e)
        {
            // Always raised, even during save or revert, so login-dependent bindings stay current.
            OnPropertyChanged(nameof(IsUserLoggedIn));

            if (!_isSavingOrReverting)
            {
                // Fire-and-forget. RevertAsync catches and reports its own exceptions, so nothing
                // is lost by not awaiting it.
                _ = RevertAsync();
            }
        }

        /// <summary>
        /// Shows a popup to inform the user of a client configuration error.
        /// </summary>
        /// <param name="errorMessage">The error message that describes the error.</param>
        /// <param name="args">Optional arguments for the message.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        protected virtual Task ShowErrorDialogAsync(string errorMessage, params object[] args)
        {
            var clientConfigurationError = Localize(nameof(LocalizedStrings.ServersPage_ConfigurationError));
            return DialogViewModels.Error.ShowAsync(Localize(errorMessage, args), clientConfigurationError);
        }

        public override void OnViewDisposed()
        {
            if (LoginService != null)
            {
                // Unsubscribing keeps the longer-lived login service from holding this view model
                // and reverting a disposed page.
                LoginService.SessionStateChanged -= LoginServiceSessionStateChanged;
            }

            base.OnViewDisposed();
        }

        private void RegisterHandlers()
        {
            if (LoginService != null)
            {
                // Subscribed once per InitializeAsync call. Initializing twice without disposing
                // would double-subscribe.
                LoginService.SessionStateChanged += LoginServiceSessionStateChanged;
            }
        }
    }
}
