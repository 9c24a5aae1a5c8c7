using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using NationalInstruments.WebServerConfiguration;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    /// A view model for a web-server configuration page.
    /// It contains custom logic which tells it how to get and set values to the model.
    public class ServersPageViewModel : WebServersPageViewModelBase
    {
        private bool _httpEnabled;
        private string _httpPort = string.Empty;
        private bool _sslEnabled;
        private string _sslPort = string.Empty;
        private IEnumerable<CertificateIdentifier> _certificateIdentifiers = Enumerable.Empty<CertificateIdentifier>();
        private CertificateIdentifier? _selectedCertificateIdentifier;

        private bool _use32BitApplicationWebServer;
        private bool _applicationWebServerHttpEnabled;
        private bool _applicationWebServerEnabled;
        private string _applicationWebServerHttpPort = string.Empty;
        private readonly List<VirtualHostViewModel> _virtualHosts = new List<VirtualHostViewModel>();
        private VirtualHostViewModel? _selectedVirtualHost;
        private string? _selectedVirtualHostNameOverride;
        private string? _selectedVirtualHostIpAddressOverride;

        private Servers _dirtyServers = Servers.None;

        /// The address of this page.
        public const string Address = "web-servers";

        public ServersPageViewModel(WebServerConfigurationServiceProvider serviceProvider, DialogViewModelProvider dialogProvider)
            : base(serviceProvider, dialogProvider)
        {
        }

        ///<inheritdoc/>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The 32-bit server is chosen whenever the 64-bit server is neither manual nor
            // automatic start. This includes the case where neither server is installed.
            Use32BitApplicationWebServer = !WebServerConfiguration.Is64BitApplicationWebServerManualOrAutoStart;
        }

        internal Servers DirtyServers { get { return _dirtyServers; } }

        /// <summary>
        /// Sets whether the page has unsaved changes.
        /// </summary>
        /// <returns>A task whose result is whether the dirty flag was successfully set.</returns>
        /// <param name="dirtyServers">Indicates whether there are changes which need to be saved and
        /// which type the unsaved changes are for</param>
        public Task SetIsDirtyAsync(Servers dirtyServers)
        {
            // None resets every flag. Any other value is OR-ed into the existing flags, so marking
            // System never clears a pending Application change.
            if (dirtyServers == Servers.None)
            {
                _dirtyServers = Servers.None;
                return base.SetIsDirtyAsync(false);
            }
            else
            {
                _dirtyServers |= dirtyServers;
                return base.SetIsDirtyAsync(true);
            }
        }

        /// Indicates whether the web server is enabled.
        public bool HttpEnabled
        {
            get => _httpEnabled;
            internal set
            {
                // The model is written before the local field is compared. So the model is updated
                // even when the value is unchanged, and the edit-permission properties are
                // refreshed only on a real change.
                this.WebServerConfiguration.SystemWebServerIsHttpEnabled = value;
                if (SetValue(ref _httpEnabled, value))
                    RefreshEditableProperties();
            }
        }

        /// Gets the HTTP port number property.
        public virtual string HttpPort { get => _httpPort; }

        /// Indicates whether SSL is enabled.
        public bool SslEnabled
        {
            get => _sslEnabled;
            internal set
            {
                // The model is written first. Edit permissions for the SSL port and certificate
                // may depend on this flag, so they are refreshed on a change.
                this.WebServerConfiguration.SystemWebServerIsSslEnabled = value;
                if (SetValue(ref _sslEnabled, value))
                    RefreshEditableProperties();
            }
        }

        /// Gets the SSL port number property.
        public virtual string SslPort { get => _sslPort; }

        /// Gets a value which indicates whether the http enable setting can be updated.
        public virtual bool CanEditHttpEnabled => WebServerConfiguration.SystemWebServerCanUpdateHttpEnabled;

        /// Gets a value which indicates whether the http port setting can be updated.
        public virtual bool CanEditHttpPort => WebServerConfiguration.SystemWebServerCanUpdateHttpPort;

        /// Gets a value which indicates whether the ssl enable setting can be updated.
        public virtual bool CanEditSslEnabled => WebServerConfiguration.SystemWebServerCanUpdateSslEnabled;

        /// Gets a value which indicates whether the ssl port and selected certificate setting can be updated.
        public virtual bool CanEditSslSettings => WebServerConfiguration.SystemWebServerCanUpdateSslSettings;

        /// Gets a value which indicates whether the application web server is installed, and therefore
        /// whether related properties are editable.
        public virtual bool IsApplicationWebServerInstalled => WebServerConfiguration.IsApplicationWebServerInstalled;

        /// Gets a value which indicates whether both the 32- and 64-bit application web servers are installed.
        public virtual bool HasBothApplicationWebServers => WebServerConfiguration.HasBothApplicationWebServers;

        ///<inheritdoc/>
        public override string PageAddress => Address;

        ///<inheritdoc/>
        public override string NavigationMenuDisplayName
        {
            get => Localize("ServersPage_Title");
        }

        /// Gets the display names of the certificates.
        public virtual IEnumerable<string> CertificateNames => _certificateIdentifiers.Select(i => i.DisplayName);

        /// Gets the currently selected certificate name.
        public virtual string SelectedCertificateName
        {
            get => SelectedCertificateIdentifier?.DisplayName ?? string.Empty;
        }

        /// Gets and sets whether to use the 32 bit application web server.
        public virtual bool Use32BitApplicationWebServer
        {
            get => _use32BitApplicationWebServer;
            set => SetValue(ref _use32BitApplicationWebServer, value);
        }

        /// Gets a value which indicates whether the application web server HTTP enabled setting can be updated.
        public virtual bool ApplicationWebServerCanEditHttpEnabled => WebServerConfiguration.ApplicationWebServerCanUpdateHttpEnabled;

        /// Indicates whether the application web server is enabled.
        public bool ApplicationWebServerHttpEnabled
        {
            get => _applicationWebServerHttpEnabled;
            internal set
            {
                this.WebServerConfiguration.ApplicationWebServerIsHttpEnabled = value;
                if (SetValue(ref _applicationWebServerHttpEnabled, value))
                    RefreshEditableProperties();
            }
        }

        /// Indicates whether the LabVIEW Web Server is enabled for application web server requests.
        public virtual bool ApplicationWebServerEnabled
        {
            get => _applicationWebServerEnabled;
            protected set
            {
                // There is no RefreshEditableProperties call here, unlike the other enable
                // setters.
                WebServerConfiguration.IsApplicationWebServerEnabled = value;
                SetValue(ref _applicationWebServerEnabled, value);
            }
        }

        /// Gets the application web server HTTP port number property.
        public virtual string ApplicationWebServerHttpPort { get => _applicationWebServerHttpPort; }

        /// Gets the names of web server host configurations.
        public virtual IEnumerable<string> VirtualHostNames
        {
            get => _virtualHosts.Select(x => x.Name);
        }

        /// Gets and sets the currently selected web server host configuration.
        public virtual VirtualHostViewModel SelectedVirtualHost
        {
            // The Empty instance stands in for no selection. Getters that go through
            // SelectedVirtualHost therefore never see null.
            get => _selectedVirtualHost ?? VirtualHostViewModel.Empty;
            set
            {
                if (SetValue(ref _selectedVirtualHost, value))
                {
                    OnPropertyChanged(nameof(SelectedVirtualHostName));
                    OnPropertyChanged(nameof(IsVirtualHostSelected));
                    OnPropertyChanged(nameof(VirtualHostCertificateNames));
                    OnPropertyChanged(nameof(SelectedVirtualHostCertificateName));
                }    
            }
        }

        /// Gets the name of the selected host configuration.
        public virtual string SelectedVirtualHostName
        {
            // While a rename is in progress, the pending text is shown instead of the stored name.
            get => _selectedVirtualHostNameOverride ?? SelectedVirtualHost.Name;
        }

        /// Gets the IP address of the selected host configuration.
        public virtual string SelectedVirtualHostIpAddress
        {
            get => _selectedVirtualHostIpAddressOverride ?? SelectedVirtualHost.IpAddress;
        }

        /// Gets a value indicating whether a virtual host is selected.
        public virtual bool IsVirtualHostSelected => SelectedVirtualHost != VirtualHostViewModel.Empty;

        /// Gets the display names of the certificates for hosts.
        public virtual IEnumerable<string> VirtualHostCertificateNames
        {
            get
            {
                if (!IsVirtualHostSelected)
                    return Enumerable.Empty<string>();

                return CertificateNames;
            }
        }

        /// Gets the currently selected certificate name for the selected virtual host.
        public virtual string SelectedVirtualHostCertificateName
        {
            get
            {
                // An empty string is returned when the host's certificate Id matches no known
                // identifier.
                var match = _certificateIdentifiers.FirstOrDefault(x => x.Id == SelectedVirtualHost.CertificateId);
                return match?.DisplayName ?? string.Empty;
            }
        }

        /// <summary>
        /// Sets the selected certificate name.
        /// </summary>
        /// <param name="newName">The new certificate name.</param>
        public virtual Task SetSelectedCertificateNameAsync(string newName)
        {
            if (!CanEditSslSettings)
                return Task.CompletedTask;

            var newCertIdentifier = _certificateIdentifiers.FirstOrDefault(x => x.DisplayName == newName);
            // Choosing a name with no match gives null. That clears the selection when one was
            // set.
            if (newCertIdentifier == SelectedCertificateIdentifier)
                return Task.CompletedTask;

            SelectedCertificateIdentifier = newCertIdentifier;
            return SetIsDirtyAsync(Servers.System);
        }

        /// <summary>
        /// Updates the selected virtual host by name.
        /// </summary>
        /// <param name="name">The name of a virtual host which is not empty.</param>
        public virtual void SelectVirtualHostByName(string name)
        {
            var match = _virtualHosts.FirstOrDefault(vh => vh.Name == name);
            // A name with no match sets the selection to null, which reads back as Empty.
            SelectedVirtualHost = match;
        }

        /// <summary>
        /// Sets the selected certificate name for the selected virtual host.
        /// </summary>
        /// <param name="name">The name of a certificate.</param>
        public virtual Task SetSelectedVirtualHostCertificateByNameAsync(string name)
        {
            if (!IsVirtualHostSelected)
                return Task.CompletedTask;

            // Get the certificate matching the specified name
            var match = _certificateIdentifiers.FirstOrDefault(x => x.DisplayName == name);

            // Only update the model if we found a match and the name has changed
            if (match == null || match.Id == SelectedVirtualHost.CertificateId)
                return Task.CompletedTask;

            // Update the model and mark the page as dirty
            var certificate = WebServerConfiguration.GetCertificate(match.Id);
            // If the model has no certificate for the Id, nothing changes and the page stays
            // clean.
            if (certificate == null)
                return Task.CompletedTask;

            SelectedVirtualHost.SetCertificate(certificate);
            return SetIsDirtyAsync(Servers.Application);
        }

        /// <summary>
        /// Sets whether the web server is enabled.
        /// </summary>
        /// <param name="httpEnabled">Whether the web server is enabled.</param>
        public virtual Task SetHttpEnabledAsync(bool httpEnabled)
        {
            if (!CanEditHttpEnabled)
                return Task.CompletedTask;

            HttpEnabled = httpEnabled;
            return SetIsDirtyAsync(Servers.System);
        }

        /// <summary>
        /// Sets the HTTP port number.
        /// </summary>
        /// <param name="newPort">The new port number.</param>
        public virtual Task SetHttpPortAsync(string newPort)
        {
            if (!CanEditHttpPort)
                return Task.CompletedTask;

            // updateModel reads HttpPort after updateViewModel has stored the new text. int.Parse
            // throws on non-numeric text, and the text is then restored.
            return UpdateTextBoxAndHandleErrorsAsync(
                HttpPort,
                newPort,
                updateModel: () => WebServerConfiguration.SystemWebServerHttpPort = ParsePortNumberString(HttpPort),
                updateViewModel: p => SetValue(ref _httpPort, p),
                Servers.System);
        }

        /// <summary>
        /// Sets whether the web server is using ssl.
        /// </summary>
        /// <param name="sslEnabled">Whether the web server is using ssl.</param>
        public virtual async Task SetSslEnabledAsync(bool sslEnabled)
        {
            if (!CanEditSslEnabled)
                return;

            // Save the original state in case the action fails
            bool originalEnableState = SslEnabled;

            SslEnabled = sslEnabled;
            // A certificate is chosen only when SSL is being turned on. If that choice throws, the
            // SSL flag goes back to its previous value and the page is not marked dirty. The model
            // flag was already written by the setter, so restoring SslEnabled writes the model
            // too.
            if (sslEnabled && !await UpdateAndHandleExceptionAsync(SetSelectedCertificateToDefault))
            {
                SslEnabled = originalEnableState;
                return;
            }

            await SetIsDirtyAsync(Servers.System);
        }

        /// <summary>
        /// Sets the SSL port number.
        /// </summary>
        /// <param name="newPort">The new port number.</param>
        public virtual Task SetSslPortAsync(string newPort)
        {
            if (!CanEditSslSettings)
                return Task.CompletedTask;

            return UpdateTextBoxAndHandleErrorsAsync(
                SslPort,
                newPort,
                updateModel: () => WebServerConfiguration.SystemWebServerSslPort = ParsePortNumberString(SslPort),
                updateViewModel: p => SetValue(ref _sslPort, p),
                Servers.System);
        }

        /// <summary>
        /// Sets whether the application web server is enabled.
        /// </summary>
        /// <param name="httpEnabled">Whether the web server is enabled.</param>
        public virtual Task SetApplicationWebServerHttpEnabledAsync(bool httpEnabled)
        {
            if (!ApplicationWebServerCanEditHttpEnabled)
                return Task.CompletedTask;

            ApplicationWebServerHttpEnabled = httpEnabled;
            return SetIsDirtyAsync(Servers.Application);
        }

        /// <summary>
        /// Sets whether the LabVIEW Web Server is enabled for application web server requests.
        /// </summary>
        /// <param name="enabled">Whether the LabVIEW Web Server is enabled for application web server requests.</param>
        public virtual Task SetApplicationWebServerEnabledAsync(bool enabled)
        {
            ApplicationWebServerEnabled = enabled;
            return SetIsDirtyAsync(Servers.Application);
        }

        /// <summary>
        /// Sets the application web server HTTP port number.
        /// </summary>
        /// <param name="newPort">The new port number.</param>
        public virtual Task SetApplicationWebServerHttpPortAsync(string newPort)
        {
            // This is gated on the HTTP enabled flag, not on a separate edit permission.
            if (!ApplicationWebServerHttpEnabled)
                return Task.CompletedTask;

            return UpdateTextBoxAndHandleErrorsAsync(
                ApplicationWebServerHttpPort,
                newPort,
                updateModel: () =>
                {
                    var port = ParsePortNumberString(ApplicationWebServerHttpPort);
                    WebServerConfiguration.ApplicationWebServerHttpPort = port;
                },
                updateViewModel: p => SetValue(ref _applicationWebServerHttpPort, p),
                Servers.Application);
        }

        /// <summary>
        /// Toggles the state of the application web server.
        /// </summary>
        /// <param name="bitness">The bitness of the web server to enable/disable.</param>
        public virtual async Task ToggleApplicationWebServerAsync(ApplicationWebServerBitness bitness)
        {
            var toggleWebServer = bitness == ApplicationWebServerBitness.Web32;

            // Choosing the bitness that is already in use does nothing, so no toggle dialog is
            // shown.
            if (Use32BitApplicationWebServer == toggleWebServer)
                return;

            Use32BitApplicationWebServer = toggleWebServer;

            var toggleTask = WebServerConfiguration.ToggleApplicationWebServerAsync(bitness);
            await ShowApplicationWebServerToggleProgressAsync(toggleTask);

            // The application server values are reloaded because the toggled server may hold
            // different settings.
            UpdateApplicationWebServerPropertiesFromModel();
        }

        /// <summary>
        /// Removes the currently selected web server host configuration.
        /// </summary>
        public virtual Task RemoveSelectedVirtualHostAsync()
        {
            if (!IsVirtualHostSelected)
                return Task.CompletedTask;

            WebServerConfiguration.RemoveVirtualHost(SelectedVirtualHost.Model);

            _virtualHosts.Remove(SelectedVirtualHost);
            OnPropertyChanged(nameof(VirtualHostNames));
            // Null makes the selection read as Empty again.
            SelectedVirtualHost = null!;
            // The removed host may have served SSL, on which the edit permissions depend.
            RefreshEditableProperties();

            return SetIsDirtyAsync(Servers.Application);
        }

        /// <summary>
        /// Adds a host configuration.
        /// </summary>
        public virtual Task AddVirtualHostAsync()
        {
            var item = WebServerConfiguration.AddVirtualHost();
            var virtualHostViewModel = CreateVirtualHostViewModel(item);
            _virtualHosts.Add(virtualHostViewModel);
            // A name-list notification is raised here because changing the selection does not
            // raise one.
            OnPropertyChanged(nameof(VirtualHostNames));

            SelectedVirtualHost = virtualHostViewModel;
            return SetIsDirtyAsync(Servers.Application);
        }

        /// <summary>
        /// Sets the name of the selected host configuration.
        /// </summary>
        /// <param name="newName">The new name.</param>
        public virtual async Task SetSelectedVirtualHostNameAsync(string newName)
        {
            if (!IsVirtualHostSelected || newName == SelectedVirtualHost.Name)
                return;

            var oldName = SelectedVirtualHost.Name;

            var updated = await UpdateTextBoxAndHandleErrorsAsync(
                oldName,
                newName,
                updateModel: () => SelectedVirtualHost.Name = newName,
                updateViewModel: n =>
                {
                    if (n == oldName)
                        return false;

                    _selectedVirtualHostNameOverride = n;
                    return true;
                },
                Servers.Application);
            // The override only needs to live while UpdateTextBoxAndHandleErrorsAsync runs. During
            // that time SelectedVirtualHostName shows the typed name before the model accepts it.
            // It is cleared whether or not the update succeeded.
            _selectedVirtualHostNameOverride = null;

            if (updated)
            {
                // Remove and recreate the view model with the new name.
                _virtualHosts.Remove(SelectedVirtualHost);

                var virtualHost = WebServerConfiguration.ApplicationWebServerVirtualHosts.First(vh => vh.Name == newName);
                var virtualHostViewModel = CreateVirtualHostViewModel(virtualHost);
                _virtualHosts.Add(virtualHostViewModel);

                // Selecting by name raises change notifications for the selected host and its
                // certificate. That only happens when the selection actually changes to the new
                // view model.
                SelectVirtualHostByName(newName);
                await SetIsDirtyAsync(Servers.Application);
            }
        }

        /// <summary>
        /// Sets the IP address of the selected host configuration.
        /// </summary>
        /// <param name="newAddress">The new IP address.</param>
        public virtual async Task SetSelectedVirtualHostIpAddressAsync(string newAddress)
        {
            // This runs even when no host is selected, in which case it edits the Empty instance.
            var oldAddress = SelectedVirtualHost.IpAddress;

            await UpdateTextBoxAndHandleErrorsAsync(
                oldAddress,
                newAddress,
                updateModel: () => SelectedVirtualHost.IpAddress = newAddress,
                updateViewModel: ip =>
                {
                    if (ip == oldAddress)
                        return false;

                    _selectedVirtualHostIpAddressOverride = ip;
                    return true;
                },
                Servers.Application);
            // The IP address override is cleared on every path, so after the call
            // SelectedVirtualHostIpAddress always reads from the selected host again.
            _selectedVirtualHostIpAddressOverride = null;
        }

        /// <summary>
        /// Sets the whether the LabVIEW Web Server listens on all interfaces for the
        /// selected host configuration.
        /// </summary>
        /// <param name="listenOnAll">Whether to listen on all interfaces.</param>
        public virtual Task SetSelectedVirtualHostListenOnAllInterfacesAsync(bool listenOnAll)
        {
            var originalValue = SelectedVirtualHost.ListenOnAllInterfaces;
            SelectedVirtualHost.ListenOnAllInterfaces = listenOnAll;

            // The comparison reads the value back after setting it, so a value the host refused or
            // left unchanged does not mark the page dirty.
            if (originalValue != SelectedVirtualHost.ListenOnAllInterfaces)
                return SetIsDirtyAsync(Servers.Application);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the port the LabVIEW Web Server listens on.
        /// </summary>
        /// <param name="newPort">The port the LabVIEW Web Server listens on.</param>
        public virtual Task SetSelectedVirtualHostPortAsync(string newPort)
        {
            if (!SelectedVirtualHost.CanEditPort)
                return Task.CompletedTask;

            return UpdateTextBoxAndHandleErrorsAsync(
                SelectedVirtualHost.Port,
                newPort,
                updateModel: () =>
                {
                    // The port is parsed from newPort after the host already holds the new text. A
                    // parse failure restores the old text.
                    var port = ParsePortNumberString(newPort);
                    SelectedVirtualHost.SetPort(port);
                    OnPropertyChanged(nameof(VirtualHostViewModel.Port));
                },
                updateViewModel: e =>
                {
                    if (SelectedVirtualHost.Port == e)
                        return false;

                    SelectedVirtualHost.Port = e;
                    OnPropertyChanged(nameof(VirtualHostViewModel.Port));
                    return true;
                },
                Servers.Application);
        }

        /// <summary>
        /// Sets whether the LabVIEW Web Server supports SSL for the
        /// selected host configuration.
        /// </summary>
        /// <param name="sslEnabled">The new flag.</param>
        public virtual async Task SetSelectedVirtualHostSslEnabledAsync(bool sslEnabled)
        {
            var originalValue = SelectedVirtualHost.SslEnabled;
            SelectedVirtualHost.SslEnabled = sslEnabled;

            // Select a certificate if we changed from not using ssl to using ssl
            if (!originalValue && SelectedVirtualHost.SslEnabled && !await UpdateAndHandleExceptionAsync(SetSelectedVirtualHostCertificateToDefault))
            {
                SelectedVirtualHost.SslEnabled = originalValue;
                return;
            }
            
            // Setting the same value again leaves the page clean. Otherwise the edit-permission
            // properties are refreshed, because they may depend on SSL state.
            if (originalValue != SelectedVirtualHost.SslEnabled)
            {
                await SetIsDirtyAsync(Servers.Application);
                RefreshEditableProperties();
            }
        }

        ///<inheritdoc/>
        protected override async Task<bool> SaveCoreAsync()
        {
            bool requiresRestart = false;

            // The application server is saved before the system server. Each flag is cleared as
            // soon as its save completes, so a later failure leaves only unsaved parts marked
            // dirty.
            if (_dirtyServers.HasFlag(Servers.Application))
            {
                // The bitness saved is the one currently chosen on the page.
                var bitness = Use32BitApplicationWebServer ? ApplicationWebServerBitness.Web32 : ApplicationWebServerBitness.Web64;
                var saveTask = WebServerConfiguration.SaveApplicationWebServerAsync(bitness);
                // When the application server can restart itself, the save runs behind a progress
                // dialog and its restart result is not added to requiresRestart. Otherwise the
                // returned flag decides whether a device restart is offered.
                if (WebServerConfiguration.CanRestartApplicationWebServer)
                    await ShowApplicationWebServerRestartProgressAsync(saveTask);
                else
                    requiresRestart |= await saveTask;
                _dirtyServers &= ~Servers.Application;
            }
            if (_dirtyServers.HasFlag(Servers.System))
            {
                requiresRestart |= await WebServerConfiguration.SaveSystemWebServerAsync();
                _dirtyServers &= ~Servers.System;
            }
            // A restart is only offered when a save reported one is needed. ShowRestartDialogAsync
            // returns true only when the user is permitted and answers Yes.
            if (requiresRestart && await ShowRestartDialogAsync())
            {
                try
                {
                    // Wrap the restart task in a dialog to prevent the user from interacting with the page
                    var restartTask = WebServerConfiguration.RestartAsync();
                    await ShowRestartProgressAsync(restartTask);
                }
                catch (TimeoutException)
                {
                    await DialogViewModels.Error.ShowAsync(Localize("Restart_TimeoutError_Message"), Localize("Restart_TimeoutError_Title"));
                }

                // The reload uses the freshly saved system server settings. This way the browser
                // reconnects on whichever protocol and port are now active.
                await SetIsDirtyAsync(Servers.None);

                // Divert the user to the system web server.
                ApplicationReload.ReloadWithSettings(HttpEnabled, SslEnabled, WebServerConfiguration.SystemWebServerHttpPort, WebServerConfiguration.SystemWebServerSslPort);
            }

            // This always returns true once no exception escapes, including when the user declines
            // the restart.
            return true;
        }

        ///<inheritdoc/>
        protected override async Task RevertCoreAsync()
        {
            // On a remote desktop connection revert does nothing, and the dirty state is kept.
            if (IsRemoteDesktopConnection)
                return;

            await WebServerConfiguration.RevertAsync();
            // The dirty flags are cleared here directly rather than through SetIsDirtyAsync, so
            // the base dirty state is not updated by this method.
            _dirtyServers = Servers.None;
            UpdateSystemWebServerPropertiesFromModel();
            UpdateApplicationWebServerPropertiesFromModel();
            RefreshEditableProperties();
        }

        /// <summary>
        /// Creates a VirtualHostViewModel based on a VirtualHost.
        /// Useful for overriding in a derived class.
        /// </summary>
        /// <param name="host">A virtual host to wrap in the view model.</param>
        protected virtual VirtualHostViewModel CreateVirtualHostViewModel(VirtualHost host)
        {
            return new VirtualHostViewModel(host);
        }

        private void UpdateSystemWebServerPropertiesFromModel()
        {
            _httpPort = WebServerConfiguration.SystemWebServerHttpPort.ToString(CultureInfo.InvariantCulture);
            HttpEnabled = WebServerConfiguration.SystemWebServerIsHttpEnabled;
            _sslPort = WebServerConfiguration.SystemWebServerSslPort.ToString(CultureInfo.InvariantCulture);
            SslEnabled = WebServerConfiguration.SystemWebServerIsSslEnabled;

            _certificateIdentifiers = WebServerConfiguration.CertificateIdentifiers;
            _selectedCertificateIdentifier = WebServerConfiguration.SelectedCertificateIdentifier;
        }

        private void UpdateApplicationWebServerPropertiesFromModel()
        {
            _applicationWebServerHttpEnabled = WebServerConfiguration.ApplicationWebServerIsHttpEnabled;
            _applicationWebServerEnabled = WebServerConfiguration.IsApplicationWebServerEnabled;
            _applicationWebServerHttpPort = WebServerConfiguration.ApplicationWebServerHttpPort.ToString(CultureInfo.InvariantCulture);

            UpdateVirtualHostPropertiesFromModel();
        }

        private void UpdateVirtualHostPropertiesFromModel()
        {
            // The name is captured before the list is cleared so the same host can be selected
            // again after the rebuild. If no host has that name, the selection becomes empty.
            var selectedItemName = SelectedVirtualHostName;

            _virtualHosts.Clear();
            var virtualHostViewModels = WebServerConfiguration.ApplicationWebServerVirtualHosts
                .Select(x => CreateVirtualHostViewModel(x));
            _virtualHosts.AddRange(virtualHostViewModels);
            SelectVirtualHostByName(selectedItemName);
        }

        /// Updates the model with the new text and reverts back to the original text on failure.
        private async Task<bool> UpdateTextBoxAndHandleErrorsAsync(string originalText, string newText,
            Action updateModel, Func<string, bool> updateViewModel, Servers dirtyServer)
        {
            // updateViewModel returns false when the text is unchanged. The model is then never
            // touched and the page is not marked dirty. The return value lets callers such as the
            // rename path skip their follow-up work.
            if (!updateViewModel(newText))
                return false;

            if (await UpdateAndHandleExceptionAsync(updateModel))
            {
                await SetIsDirtyAsync(dirtyServer);
                return true;
            }
            // On failure the view model is put back to the original text. The model is left as it
            // was, because updateModel either failed or changed nothing.
            updateViewModel(originalText);
            return false;
        }

        private async Task<bool> ShowRestartDialogAsync()
        {
            // When a restart is not permitted, only a warning is shown and false is returned.
            // Devices with model number 0 are treated as Windows desktops and are never restarted
            // from here.
            if (CanRestart)
            {
                var result = await DialogViewModels.Restart.ShowWithOptionsAsync(DeviceInformation.Hostname);
                return result == MessageBoxResult.Yes;
            }

            if (WebServerConfiguration.CanRestartApplicationWebServer)
                DialogViewModels.Restart.ShowWarning(DeviceInformation.Hostname, Localize("RestartDialog_SystemWebServerMessage"));
            else
                DialogViewModels.Restart.ShowWarning(DeviceInformation.Hostname, "");

            return false;
        }

        private Task ShowApplicationWebServerRestartProgressAsync(Task saveTask)
            => ShowProgressAsync(saveTask, "ApplicationWebServerDialog_Title", "ApplicationWebServerRestartDialog_Progress");

        private Task ShowRestartProgressAsync(Task restartTask)
            => ShowProgressAsync(restartTask, "RestartDialog_Title", "RestartDialog_Progress");

        private Task ShowApplicationWebServerToggleProgressAsync(Task toggleTask)
            => ShowProgressAsync(toggleTask, "ApplicationWebServerDialog_Title", "ApplicationWebServerToggleDialog_Progress");

        private Task ShowProgressAsync(Task task, string titleStringName, string progressStringName)
        {
            var title = Localize(titleStringName, DeviceInformation.Hostname);
            var message = Localize(progressStringName);

            return DialogViewModels.Progress.ShowAsync(title, message, task);
        }

        private CertificateIdentifier? SelectedCertificateIdentifier
        {
            get => _selectedCertificateIdentifier;
            set
            {
                WebServerConfiguration.SelectedCertificateIdentifier = value;
                // The model may adjust or reject the value it is given, so the view model reads
                // the identifier back from the model instead of storing the value it was passed.
                // This keeps the two in step.
                SetValue(ref _selectedCertificateIdentifier, WebServerConfiguration.SelectedCertificateIdentifier);
            }
        }

        private void RefreshEditableProperties()
        {
            OnPropertyChanged(nameof(CanEditHttpEnabled));
            OnPropertyChanged(nameof(CanEditHttpPort));
            OnPropertyChanged(nameof(CanEditSslEnabled));
            OnPropertyChanged(nameof(CanEditSslSettings));
            OnPropertyChanged(nameof(ApplicationWebServerCanEditHttpEnabled));
        }

        private void SetSelectedCertificateToDefault()
        {
            // An identifier with Id -1 is replaced just like a missing one. The first known
            // certificate is used, or null if the list is empty.
            if (SelectedCertificateIdentifier is null || SelectedCertificateIdentifier.Id == -1)
                SelectedCertificateIdentifier = _certificateIdentifiers.FirstOrDefault();
        }

        private void SetSelectedVirtualHostCertificateToDefault()
        {
            // A host that already has a recognised certificate keeps it.
            if (string.IsNullOrEmpty(SelectedVirtualHostCertificateName))
            {
                // -1 is passed when there are no certificates. What GetCertificate returns for
                // that Id is passed on unchanged.
                var certId = _certificateIdentifiers.FirstOrDefault()?.Id ?? -1;
                var certificate = WebServerConfiguration.GetCertificate(certId);
                SelectedVirtualHost.SetCertificate(certificate);
            }
        }

        private bool CanRestart => HasRebootPermission && !IsWindowsDesktop;
        private bool HasRebootPermission => HasPermission("Reboot");
        private bool IsWindowsDesktop => DeviceInformation.ModelNumber == 0;

        /// <summary>
        /// Invariant culture and integer style accept an optional sign and surrounding whitespace.
        /// Text such as "8080" gives 8080. No range check happens here.
        /// </summary>
        private int ParsePortNumberString(string port) => int.Parse(port, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

}
