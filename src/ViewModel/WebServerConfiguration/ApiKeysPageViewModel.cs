using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using System;
using System.Threading.Tasks;
using NationalInstruments.WebConfiguration.Model.WebServiceManagement;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    /// <summary>
    /// View model for the Web servers API Keys configuration page.
    /// </summary>
    public class ApiKeysPageViewModel : RevertiblePageViewModel
    {
        /// <summary>
        /// The page's address in the URL.
        /// </summary>
        public const string Address = "api-key";

        /// <summary>
        /// Reset compares against these values, so the key counts as default only while both match
        /// them exactly.
        /// </summary>
        internal const string DefaultAccessId = @"DEFAULT_ACCESS_ID_PLACEHOLDER";
        
        internal const string DefaultSecretId = @"DEFAULT_SECRET_ID_PLACEHOLDER";

        /// <summary>
        /// Overrides hold rejected input only while its error dialog is open, so the field still
        /// shows what the user typed; null means the stored value is shown.
        /// </summary>
        private string _accessIdOverride;
        private string _secretIdOverride;
        private string _validWindowInMinutesOverride;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiKeysPageViewModel" /> class.
        /// </summary>
        public ApiKeysPageViewModel(IApiKeyConfiguration apiKeyConfiguration, CoreServiceProvider serviceProvider, DialogViewModelProvider dialogProvider, IDeviceInformationService deviceInformation)
            : base(serviceProvider, dialogProvider)
        {
            ApiKeyConfiguration = apiKeyConfiguration;
            DeviceInformation = deviceInformation;
        }

        /// <summary>
        /// Gets the API Key configuration.
        /// </summary>
        protected IApiKeyConfiguration ApiKeyConfiguration { get; }
        
        protected IDeviceInformationService DeviceInformation { get; }

        /// <inheritdoc/>
        public override bool ShowInNavigationMenu => !DeviceInformation.HideWebServerPages;

        /// <inheritdoc/>
        public override string PageAddress => Address;

        /// <inheritdoc/>
        public override string NavigationMenuDisplayName => Localize("ApiKeysPage_Title");

        /// <summary>
        /// Gets the user's API Key access ID.
        /// </summary>
        public virtual string AccessId => _accessIdOverride ?? ApiKeyConfiguration.AccessId;

        /// <summary>
        /// Gets the user's API Key secret Id.
        /// </summary>
        public virtual string SecretId => _secretIdOverride ?? ApiKeyConfiguration.SecretId;

        /// <summary>
        /// Determines whether the user can edit or generate new keys.
        /// </summary>
        public virtual bool CanEditApiKey => HasPermission("SetWSAPIKey");

        /// <summary>
        /// Determines whether the user must log in before they can view or
        /// edit the API Keys.
        /// </summary>
        public virtual bool LoginRequired => !HasPermission("GetWSAPIKey");

        /// <summary>
        /// Gets the message shown to users when they are unable to view the
        /// API Keys until they log in.
        /// </summary>
        public string LoginRequiredMessage => Localize("ApiKeysPage_LoginRequiredMessage");

        /// <summary>
        /// Gets the time window in minutes, whithin which a generated auth token
        /// remains valid.
        /// </summary>
        public virtual string ValidWindowInMinutes => _validWindowInMinutesOverride ?? ApiKeyConfiguration.ValidWindowInMinutes;

        /// <summary>
        /// Determines whether the user is able to reset to the default values.
        /// Users need permission to edit the API Key, and the API Key and
        /// Secret ID must not be the default values.
        /// </summary>
        public virtual bool CanResetToDefault => CanEditApiKey && (AccessId != DefaultAccessId || SecretId != DefaultSecretId);

        /// <summary>
        /// Resets the Access ID and Secret ID to their default values.
        /// </summary>
        public virtual Task ResetToDefaultAsync()
        {
            // Does nothing without edit permission or when both IDs are already the defaults.
            if (!CanResetToDefault)
                return Task.CompletedTask;
            
            ApiKeyConfiguration.AccessId = DefaultAccessId;
            ApiKeyConfiguration.SecretId = DefaultSecretId;
            OnPropertyChanged(nameof(AccessId));
            OnPropertyChanged(nameof(SecretId));
            // Marks the page dirty so the reset values are written on the next save.
            return SetIsDirtyAsync(true);
        }

        /// <summary>
        /// Sets the new Access ID. If the string is not a Base64 encoded SHA-256 hash,
        /// an error is shown to the user.
        /// </summary>
        public virtual async Task SetAccessIdAsync(string accessId)
        {
            // Accepts only 44-character Base64 text; anything else is rejected and not stored.
            if (IsValidSHA256Base64Hash(accessId))
            {
                ApiKeyConfiguration.AccessId = accessId;
            }
            else
            {
                // The invalid text is shown until the dialog closes, then cleared so the stored
                // value reappears.
                _accessIdOverride = accessId;
                await ShowErrorDialogAsync("ApiKeysPage_InvalidIdMessage");
                _accessIdOverride = null;
            }
            
            // Raised on both paths so the view drops the rejected text after the error dialog.
            OnPropertyChanged(nameof(AccessId));
        }

        /// <summary>
        /// Sets the new secret ID. If the string is not a Base64 encoded SHA-256 hash,
        /// an error is shown to the user.
        /// </summary>
        public virtual async Task SetSecretIdAsync(string secretId)
        {
            if (IsValidSHA256Base64Hash(secretId))
            {
                ApiKeyConfiguration.SecretId = secretId;
            }
            else
            {
                _secretIdOverride = secretId;
                await ShowErrorDialogAsync("ApiKeysPage_InvalidIdMessage");
                _secretIdOverride = null;
            }

            OnPropertyChanged(nameof(SecretId));
        }

        /// <summary>
        /// Sets the time window in minutes, whithin which a generated auth token
        /// remains valid. If the value isn't an integer, or if it isn't between
        /// 0 and 35791394 (the maximum value of an autogenerated JWT), an error is
        /// shown to the user.
        /// </summary>
        public virtual async Task SetValidWindowInMinutesAsync(string minutesText)
        {
            // 35791394 minutes is about int.MaxValue milliseconds (35791394 × 60000 ≈ 2.147e9), so
            // larger windows would overflow; zero and negatives are rejected too.
            if (!Int32.TryParse(minutesText, out var minutes) || minutes <= 0 || minutes > 35791394)
            {
                _validWindowInMinutesOverride = minutesText;
                await ShowErrorDialogAsync("ApiKeysPage_InvalidTimestampMessage");
                _validWindowInMinutesOverride = null;
                return;
            }

            // Skips the write when the text equals the current value, so an unchanged field is not
            // pushed again.
            if (minutesText == ValidWindowInMinutes)
                return;

            ApiKeyConfiguration.SetValidWindowInMinutes(minutes);
        }

        /// <summary>
        /// Generates new Access and Secret IDs and sets the config object's dirty state so
        /// that they'll be saved the next time the page's form is submitted.
        /// </summary>
        public virtual Task GenerateKeysAsync()
        {
            // Each ID is announced right after it is set so the view updates even if the second
            // generation throws.
            ApiKeyConfiguration.AccessId = ApiKeyConfiguration.GenerateAccessId();
            OnPropertyChanged(nameof(AccessId));
            ApiKeyConfiguration.SecretId = ApiKeyConfiguration.GenerateSecretId();
            OnPropertyChanged(nameof(SecretId));
            return SetIsDirtyAsync(true);
        }

        /// <inheritdoc/>
        protected override async Task<bool> SaveCoreAsync()
        {
            // The key configuration is written before the base save so the base completion runs
            // only after it succeeds.
            await ApiKeyConfiguration.SaveAsync();
            return await base.SaveCoreAsync();
        }

        /// <inheritdoc/>
        protected override async Task RevertCoreAsync()
        {
            // Base revert runs first; the refresh below then reloads values from the device.
            await base.RevertCoreAsync();
            
            // No need to refresh if we didn't originally load the key
            if (LoginRequired)
                return;
            
            // Only the access ID and secret ID save when a save is triggered.
            await ApiKeyConfiguration.RefreshAsync();
            OnPropertyChanged(nameof(AccessId));
            OnPropertyChanged(nameof(SecretId));
            OnPropertyChanged(nameof(ValidWindowInMinutes));
        }

        /// <inheritdoc/>
        protected override void HandleException(Exception e)
        {
            // Show specific errors for each supported exception
            if (e is GetKeyFailureException)
            {
                DialogViewModels.Error.Show(Localize("WSAPIKey_GetKeyError"));
            }
            else if (e is SetKeyFailureException)
            {
                DialogViewModels.Error.Show(Localize("WSAPIKey_SetKeyError"));
            }
            // Any other exception uses the default errors.
            else
            {
                base.HandleException(e);
            }
        }

        /// <summary>
        /// A SHA-256 digest is 32 bytes, which Base64 encodes as 44 characters with one padding
        /// sign; a null id fails the length check.
        /// </summary>
        private bool IsValidSHA256Base64Hash(string id)
        {
            // Base64 encoded SHA256 hash is 44 characters
            if (id?.Length != WSAPIKey.SHA256Base64HashLength)
                return false;

            try
            {
                // Only decodability is checked; the decoded bytes are discarded.
                Convert.FromBase64String(id);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
