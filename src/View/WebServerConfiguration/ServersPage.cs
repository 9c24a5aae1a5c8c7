/*
 * Renders the "web-servers" page, where the system web server and, when installed, the application
 * web server are configured, drawing all state from a ServersPageViewModel. BuildRenderTree first
 * checks three gates in a fixed order (hidden from navigation, remote desktop session, login
 * required), and each one renders a single replacement component and stops. Otherwise it draws a
 * button bar, the system server section and, when installed, the application server section, whose
 * collapsible advanced part gets its content from BuildVirtualHosts. Every control hands user
 * input straight to an async setter on the view model. A reference to the application server's
 * HTTP checkbox is captured during rendering so that OnViewModelPropertyChanged can toggle a CSS
 * class on it later.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration;
using NationalInstruments.WebServerConfiguration;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.View.WebServerConfiguration
{
    /// <summary>
    /// The ids and class names below are internal, so other code in the same assembly can refer to
    /// the exact element ids and class names this page renders.
    /// </summary>
    [Route("web-servers")]
    public class ServersPage
        : ViewBase<ServersPageViewModel>
    {
        internal const string RevertButtonId = "servers-page-revert-button";
        internal const string SaveButtonId = "servers-page-save-button";

        /// <summary>
        /// Constants ending in AWSId belong to the application web server section and keep its
        /// controls apart from the system server controls that share the same labels.
        /// </summary>
        internal const string HttpEnabledCheckboxId = "servers-page-http-enabled-checkbox";
        internal const string HttpEnabledCheckboxAWSId = "servers-page-http-enabled-checkbox-aws";
        internal const string AWSEnabledCheckboxId = "servers-page-aws-enabled-checkbox";
        internal const string HttpPortId = "servers-page-http-port";
        internal const string HttpPortAWSId = "servers-page-http-port-aws";
        internal const string SslEnabledCheckboxId = "servers-page-ssl-enabled-checkbox";
        internal const string SslPortId = "servers-page-ssl-port";

        /// <summary>
        /// Both bitness radio inputs use this value as their shared name attribute, which makes the
        /// browser treat them as one exclusive group.
        /// </summary>
        internal const string BitnessRadioButtonGroupId = "servers-page-radio-button-group";
        internal const string BitnessVersionLabelId = "servers-page-bitness-version-label";
        internal const string ThirtyTwoBitId = "servers-page-thirty-two-bit-button";
        internal const string SixtyFourBitId = "servers-page-sixty-four-bit-button";

        internal const string AWSHeaderClassName = "application-web-server-header";
        /// <summary>
        /// Passed as the ExpandableSectionID of the collapsible advanced section that holds the
        /// virtual host settings.
        /// </summary>
        internal const string AWSAdvancedSectionId = "application-web-server-advanced-section";

        /// <summary>
        /// Element ids for the inputs that BuildVirtualHosts renders for the selected virtual host.
        /// </summary>
        internal const string VirtualHostHostnameId = "virtual-host-hostname";
        internal const string VirtualHostListenId = "virtual-host-listen-on-all-interfaces";
        internal const string VirtualHostIpId = "virtual-host-ip";
        internal const string VirtualHostPortId = "virtual-host-port";
        internal const string VirtualHostSslEnabledId = "virtual-host-ssl-enabled";

        /// <summary>
        /// The indent and margin classes are applied only when both application web servers are
        /// present (see ApplicationWebServerSettingsIndent and ApplicationWebServerContentMargin).
        /// </summary>
        internal const string ApplicationWebServerIndent = "application-web-server-indent";
        internal const string ApplicationWebServerMargin = "application-web-server-content-margin";
        internal const string ApplicationWebServerContent = "application-web-server-content";
        internal const string ApplicationWebServerSettings = "application-web-server-settings";

        /// <summary>
        /// OnViewModelPropertyChanged adds this class to the captured application server HTTP
        /// checkbox and removes it again, following ApplicationWebServerCanEditHttpEnabled.
        /// </summary>
        internal const string ApplicationWebServerCheckboxDisabledStyle = "application-web-server-checkbox-disabled";

        /// <summary>
        /// Set by the component reference capture in BuildRenderTree, so it stays null until the
        /// application server section has rendered at least once, and it never renders when that
        /// server isn't installed.
        /// </summary>
        private Smart.Blazor.CheckBox _httpEnabledCheckbox;

        /// <summary>
        /// Each text property calls Localize with its resource key every time it is read, so every
        /// render picks up the current localized string.
        /// </summary>
        private string Title => Localize("ServersPage_Title");

        private string RevertText => Localize("RevertButton_Caption");

        private string SaveText => Localize("SaveButton_Caption");

        private string SystemWebServerHeader => Localize("ServersPage_SystemWebServer_Header");
        private string HttpEnabledLabel => Localize("ServersPage_HttpEnabledLabel");
        private string HttpPortLabel => Localize("ServersPage_SystemWebServer_HttpPortLabel");
        private string SecureSocketsEnabledLabel => Localize("ServersPage_SslEnabledLabel");
        private string SecureSocketsPortLabel => Localize("ServersPage_SystemWebServer_SslPortLabel");
        private string CertificateFileLabel => Localize("ServersPage_CertificateFileDropdownLabel");

        private string ApplicationWebServerHeader => Localize("ServersPage_ApplicationWebServer_Header");
        private string ThirtyTwoBitLabel => Localize("ServersPage_ApplicationWebServer_32BitLabel");
        private string SixtyFourBitLabel => Localize("ServersPage_ApplicationWebServer_64BitLabel");
        private string BitnessVersionLabel => Localize("ServersPage_ApplicationWebServer_VersionLabel");
        private string ApplicationWebServerEnabledLabel => Localize("ServersPage_ApplicationWebServer_EnabledLabel");
        private string AdvancedLabel => Localize("PageSectionLabel_Advanced");
        private string VirtualHostsLabel => Localize("ServersPage_ApplicationWebServer_VirtualHostsLabel");
        private string VirtualHostHostnameLabel => Localize("ServersPage_ApplicationWebServer_HostnameLabel");
        private string VirtualHostListenLabel => Localize("ServersPage_ApplicationWebServer_ListenLabel");
        private string VirtualHostIpLabel => Localize("ServersPage_ApplicationWebServer_IpLabel");
        private string VirtualHostPortLabel => Localize("ServersPage_ApplicationWebServer_PortLabel");
        /// <summary>
        /// Uses the same resource key as SecureSocketsEnabledLabel, so the system and virtual host
        /// SSL checkboxes show the same text.
        /// </summary>
        private string VirtualHostSslEnabledLabel => Localize("ServersPage_SslEnabledLabel");

        private string FailedToConnectHeader => Localize("FailedToConnectHeader");
        private string RemoteDesktopMessage => Localize("ServersPage_RemoteDesktopConnection_Message");

        /// <summary>
        /// Yields a class name or an empty string that is appended after a space, so with a single
        /// application server the class attribute becomes "application-web-server-settings " with a
        /// trailing space.
        /// </summary>
        private string ApplicationWebServerSettingsIndent => 
            this.ViewModel.HasBothApplicationWebServers ? ApplicationWebServerIndent : string.Empty;

        private string ApplicationWebServerContentMargin => 
            this.ViewModel.HasBothApplicationWebServers ? ApplicationWebServerMargin : string.Empty;

        /// <summary>
        /// Runs the base handling first, then reacts to the one property that controls how the
        /// captured checkbox is styled.
        /// </summary>
        protected override void OnViewModelPropertyChanged(string propertyName)
        {
            base.OnViewModelPropertyChanged(propertyName);

            // The null check skips this work when the property changes before the application
            // server section has ever rendered, for example when that server isn't installed.
            if (_httpEnabledCheckbox is object && propertyName == nameof(ViewModel.ApplicationWebServerCanEditHttpEnabled))
            {
                // The view model's value is read here, not the component's Disabled value, which
                // still holds the state the checkbox was last rendered with.
                if (!ViewModel.ApplicationWebServerCanEditHttpEnabled)
                {
                    // The class is changed directly on the component instance instead of through a
                    // render attribute, so it takes effect without this page building a new render
                    // tree.
                    _httpEnabledCheckbox.AddClass(ApplicationWebServerCheckboxDisabledStyle);
                }
                else
                {
                    _httpEnabledCheckbox.RemoveClass(ApplicationWebServerCheckboxDisabledStyle);
                }
            }
        }

        /// <summary>
        /// Blazor fills this property from dependency injection when it creates the component.
        /// </summary>
        [Inject]
        private IDeviceInformationService DeviceInformationService { get; set; }

        /// <summary>
        /// Returns the view model's task so the EventCallback that wraps this method can await it
        /// and only then re-render this page.
        /// </summary>
        Task OnSslPortChanged(string port)
        {
            return ViewModel.SetSslPortAsync(port);
        }

        /// <summary>
        /// Sequence numbers are literal constants tied to each source position, and they must stay
        /// the same from render to render so Blazor's diff can match frames. Blocks that render
        /// only sometimes keep their own numbers, and a new call needs a number that isn't used
        /// elsewhere in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // First gate: with the page hidden from navigation, even visiting the route directly
            // shows only PageNotFound.
            if (!ViewModel.ShowInNavigationMenu)
            {
                builder.OpenComponent<PageNotFound>(0);
                builder.CloseComponent();
                return;
            }

            // Checked before the login gate, so if both apply the remote desktop message wins and
            // the login prompt never appears.
            if (ViewModel.IsRemoteDesktopConnection)
            {
                builder.OpenComponent<ErrorMessage>(1);
                builder.AddAttribute(2, "Header", FailedToConnectHeader);
                builder.AddAttribute(3, "Message", RemoteDesktopMessage);
                builder.CloseComponent();
                return;
            }

            // The login header and message come from the view model, while the remote desktop
            // texts above are localized here.
            if (ViewModel.LoginRequired)
            {
                builder.OpenComponent<ErrorMessage>(4);
                builder.AddAttribute(5, "Message", ViewModel.LoginRequiredMessage);
                builder.AddAttribute(6, "Header", ViewModel.LoginRequiredHeader);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(7, "h1");
            builder.AddContent(8, Title);
            builder.CloseElement();

            // This grid div wraps every section below and is closed at the very end of the method.
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "servers-page-grid");

            // Button bar
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "servers-page-button-bar");

            // Revert is enabled only while the view model reports unsaved changes. Its handler is
            // created with this page as the receiver, so the page re-renders after
            // RevertWithPromptAsync finishes.
            builder.OpenComponent<Smart.Blazor.Button>(13);
            builder.AddAttribute(14, "id", RevertButtonId);
            builder.AddAttribute(15, "Disabled", !ViewModel.IsDirty);
            builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.RevertWithPromptAsync));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, RevertText)));
            builder.CloseComponent();

            // Save uses CanSave rather than IsDirty, so the two buttons can be enabled
            // independently.
            builder.OpenComponent<Smart.Blazor.Button>(19);
            builder.AddAttribute(20, "id", SaveButtonId);
            builder.AddAttribute(21, "Disabled", !ViewModel.CanSave);
            builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.SaveAsync));
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(content => content.AddContent(24, SaveText)));
            builder.CloseComponent();

            builder.CloseElement();

            // System web server
            builder.OpenElement(25, "h2");
            builder.AddAttribute(26, "class", "system-web-server-header");
            builder.AddContent(27, SystemWebServerHeader);
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "system-web-server-content");

            // Check and uncheck map to two callbacks that pass a fixed true or false, so the
            // Smart.Blazor.Event payload is ignored.
            builder.OpenComponent<Smart.Blazor.CheckBox>(30);
            builder.AddAttribute(31, "id", HttpEnabledCheckboxId);
            builder.AddAttribute(32, "Disabled", !ViewModel.CanEditHttpEnabled);
            builder.AddAttribute(33, "Checked", ViewModel.HttpEnabled);
            builder.AddAttribute(34, "OnCheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetHttpEnabledAsync(true)));
            builder.AddAttribute(35, "OnUncheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetHttpEnabledAsync(false)));
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(content => content.AddContent(37, HttpEnabledLabel)));
            builder.CloseComponent();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "labeled-box");
            builder.OpenElement(40, "label");
            builder.AddContent(41, HttpPortLabel);
            builder.CloseElement();
            // The numeric HttpPort is shown via ToString, and ValueChanged sends the raw text to
            // SetHttpPortAsync without parsing it here. OnInput calls SetIsDirtyAsync with
            // Servers.System, tagging the edit as belonging to the system server.
            builder.OpenComponent<InputTextBox>(42);
            builder.AddAttribute(43, "InputId", HttpPortId);
            builder.AddAttribute(44, "Value", ViewModel.HttpPort.ToString());
            builder.AddAttribute(45, "Disabled", !ViewModel.CanEditHttpPort);
            builder.AddAttribute(46, "ValueChanged", EventCallback.Factory.Create<string>(this, s => ViewModel.SetHttpPortAsync(s)));
            builder.AddAttribute(47, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.SetIsDirtyAsync(Servers.System)));
            builder.CloseComponent();
            builder.CloseElement();

            // Enabling SSL depends on CanEditSslEnabled, while the SSL port and certificate list
            // below depend on CanEditSslSettings.
            builder.OpenComponent<Smart.Blazor.CheckBox>(48);
            builder.AddAttribute(49, "id", SslEnabledCheckboxId);
            builder.AddAttribute(50, "Disabled", !ViewModel.CanEditSslEnabled);
            builder.AddAttribute(51, "Checked", ViewModel.SslEnabled);
            builder.AddAttribute(52, "OnCheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetSslEnabledAsync(true)));
            builder.AddAttribute(53, "OnUncheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetSslEnabledAsync(false)));
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(content => content.AddContent(55, SecureSocketsEnabledLabel)));
            builder.CloseComponent();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "labeled-box");
            builder.OpenElement(58, "label");
            builder.AddContent(59, SecureSocketsPortLabel);
            builder.CloseElement();
            // Port edits go through OnSslPortChanged instead of a direct lambda, but they reach
            // the same kind of view model setter as the HTTP port.
            builder.OpenComponent<InputTextBox>(60);
            builder.AddAttribute(61, "InputId", SslPortId);
            builder.AddAttribute(62, "Value", ViewModel.SslPort.ToString());
            builder.AddAttribute(63, "Disabled", !ViewModel.CanEditSslSettings);
            builder.AddAttribute(64, "ValueChanged", EventCallback.Factory.Create<string>(this, s => OnSslPortChanged(s)));
            builder.AddAttribute(65, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.SetIsDirtyAsync(Servers.System)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "id", "certificate-box");
            // CanEdit is false, so the list is used only to pick a certificate, and each pick is
            // passed to SetSelectedCertificateNameAsync.
            builder.OpenComponent<EditableListBox>(68);
            builder.AddAttribute(69, "ContainerClass", "servers-page-certificates");
            builder.AddAttribute(70, "CanEdit", false);
            builder.AddAttribute(71, "Header", CertificateFileLabel);
            builder.AddAttribute(72, "Items", ViewModel.CertificateNames);
            builder.AddAttribute(73, "SelectedItem", ViewModel.SelectedCertificateName);
            builder.AddAttribute(74, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, ViewModel.SetSelectedCertificateNameAsync));
            builder.AddAttribute(75, "Disabled", !ViewModel.CanEditSslSettings);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // Application web server
            if (ViewModel.IsApplicationWebServerInstalled)
            {
                builder.OpenElement(76, "h2");
                builder.AddAttribute(77, "class", "application-web-server-header application-web-server-left-align");
                builder.AddContent(78, ApplicationWebServerHeader);
                builder.CloseElement();

                builder.OpenElement(79, "div");
                // With both servers present the class becomes "application-web-server-content
                // application-web-server-content-margin", and with one it is the base class
                // followed by a space.
                builder.AddAttribute(80, "class", "application-web-server-content " + ApplicationWebServerContentMargin);

                // The bitness choice appears only when both the 32-bit and 64-bit application
                // servers are present.
                if (ViewModel.HasBothApplicationWebServers)
                {
                    builder.OpenElement(81, "label");
                    builder.AddAttribute(82, "id", BitnessVersionLabelId);
                    builder.AddAttribute(83, "class", "styled-label application-web-server-left-align");
                    builder.AddContent(84, BitnessVersionLabel);
                    builder.CloseElement();

                    builder.OpenElement(85, "div");
                    builder.AddAttribute(86, "class", "radio-button-container application-web-server-left-align");
                    builder.OpenElement(87, "input");
                    builder.AddAttribute(88, "type", "radio");
                    builder.AddAttribute(89, "id", ThirtyTwoBitId);
                    builder.AddAttribute(90, "name", BitnessRadioButtonGroupId);
                    // Each radio's onchange ignores its event args and passes a fixed bitness to
                    // ToggleApplicationWebServerAsync.
                    builder.AddAttribute(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.ToggleApplicationWebServerAsync(ApplicationWebServerBitness.ThirtyTwoBit)));
                    // The 64-bit radio below is bound to the negation of this flag, so exactly one
                    // of the two renders as checked.
                    builder.AddAttribute(92, "checked", ViewModel.Use32BitApplicationWebServer);
                    builder.CloseElement();
                    builder.OpenElement(93, "label");
                    builder.AddAttribute(94, "for", ThirtyTwoBitId);
                    builder.AddContent(95, ThirtyTwoBitLabel);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "radio-button-container application-web-server-left-align");
                    builder.OpenElement(98, "input");
                    builder.AddAttribute(99, "type", "radio");
                    builder.AddAttribute(100, "id", SixtyFourBitId);
                    builder.AddAttribute(101, "name", BitnessRadioButtonGroupId);
                    builder.AddAttribute(102, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.ToggleApplicationWebServerAsync(ApplicationWebServerBitness.SixtyFourBit)));
                    builder.AddAttribute(103, "checked", !ViewModel.Use32BitApplicationWebServer);
                    builder.CloseElement();
                    builder.OpenElement(104, "label");
                    builder.AddAttribute(105, "for", SixtyFourBitId);
                    builder.AddContent(106, SixtyFourBitLabel);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "application-web-server-settings " + ApplicationWebServerSettingsIndent);

                // No Disabled attribute is set, so this checkbox is editable whenever it is shown.
                builder.OpenComponent<Smart.Blazor.CheckBox>(109);
                builder.AddAttribute(110, "id", AWSEnabledCheckboxId);
                builder.AddAttribute(111, "Checked", ViewModel.ApplicationWebServerEnabled);
                builder.AddAttribute(112, "OnCheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetApplicationWebServerEnabledAsync(true)));
                builder.AddAttribute(113, "OnUncheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetApplicationWebServerEnabledAsync(false)));
                builder.AddAttribute(114, "ChildContent", (RenderFragment)(content => content.AddContent(115, ApplicationWebServerEnabledLabel)));
                builder.CloseComponent();

                builder.OpenComponent<Smart.Blazor.CheckBox>(116);
                builder.AddAttribute(117, "id", HttpEnabledCheckboxAWSId);
                // Bound to the same view model property that OnViewModelPropertyChanged watches to
                // add or remove ApplicationWebServerCheckboxDisabledStyle.
                builder.AddAttribute(118, "Disabled", !ViewModel.ApplicationWebServerCanEditHttpEnabled);
                builder.AddAttribute(119, "Checked", ViewModel.ApplicationWebServerHttpEnabled);
                builder.AddAttribute(120, "OnCheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetApplicationWebServerHttpEnabledAsync(true)));
                builder.AddAttribute(121, "OnUncheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetApplicationWebServerHttpEnabledAsync(false)));
                builder.AddAttribute(122, "ChildContent", (RenderFragment)(content => content.AddContent(123, HttpEnabledLabel)));
                // Blazor requires a reference capture to follow all of the component's attributes,
                // so it has to stay after the last AddAttribute and before CloseComponent.
                builder.AddComponentReferenceCapture(124, value => _httpEnabledCheckbox = (Smart.Blazor.CheckBox)value);
                builder.CloseComponent();

                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "labeled-box application-web-server-left-align");
                builder.OpenElement(127, "label");
                builder.AddContent(128, HttpPortLabel);
                builder.CloseElement();
                builder.OpenComponent<InputTextBox>(129);
                builder.AddAttribute(130, "InputId", HttpPortAWSId);
                // Passed as is, without the ToString used for the system port. The box is disabled
                // whenever the application server's HTTP checkbox is unchecked, not by a separate
                // can-edit flag.
                builder.AddAttribute(131, "Value", ViewModel.ApplicationWebServerHttpPort);
                builder.AddAttribute(132, "Disabled", !ViewModel.ApplicationWebServerHttpEnabled);
                builder.AddAttribute(133, "ValueChanged", EventCallback.Factory.Create<string>(this, s => ViewModel.SetApplicationWebServerHttpPortAsync(s)));
                // Typing here tags the edit with Servers.Application instead of Servers.System.
                builder.AddAttribute(134, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.SetIsDirtyAsync(Servers.Application)));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();

                // The section is passed Expanded false and draws its content with
                // BuildVirtualHosts, which is converted to a RenderFragment.
                builder.OpenComponent<ExpandableSection>(135);
                builder.AddAttribute(136, "ExpandableSectionID", AWSAdvancedSectionId);
                builder.AddAttribute(137, "IndentChildContent", false);
                builder.AddAttribute(138, "Expanded", false);
                builder.AddAttribute(139, "Header", AdvancedLabel);
                builder.AddAttribute(140, "ChildContent", (RenderFragment)BuildVirtualHosts);
                builder.CloseComponent();

                builder.CloseElement();
            }

            // Closes the servers-page-grid div opened right after the title.
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the child content of the advanced section. Its sequence numbers restart at 0
        /// because a RenderFragment gets its own builder scope. SelectedVirtualHost is dereferenced
        /// without a null check, so the view model must supply a non-null object even when no host
        /// is selected, or rendering throws.
        /// </summary>
        private void BuildVirtualHosts(RenderTreeBuilder section)
        {
            section.OpenElement(0, "div");
            section.AddAttribute(1, "class", "virtual-hosts-grid");

            // Removing is allowed only while a host is selected. Add and remove are bound to view
            // model methods with this page as the receiver, so the list re-renders after each one
            // completes.
            section.OpenComponent<EditableListBox>(2);
            section.AddAttribute(3, "Header", VirtualHostsLabel);
            section.AddAttribute(4, "Items", ViewModel.VirtualHostNames);
            section.AddAttribute(5, "SelectedItem", ViewModel.SelectedVirtualHostName);
            section.AddAttribute(6, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, x => ViewModel.SelectVirtualHostByName(x)));
            section.AddAttribute(7, "CanRemove", ViewModel.IsVirtualHostSelected);
            section.AddAttribute(8, "OnClickAdd", EventCallback.Factory.Create(this, ViewModel.AddVirtualHostAsync));
            section.AddAttribute(9, "OnClickRemove", EventCallback.Factory.Create(this, ViewModel.RemoveSelectedVirtualHostAsync));
            section.CloseComponent();

            section.OpenElement(10, "div");
            section.AddAttribute(11, "class", "virtual-hosts-settings");

            section.OpenElement(12, "div");
            section.AddAttribute(13, "class", "labeled-box virtual-hosts-left-align");
            section.OpenElement(14, "label");
            section.AddContent(15, VirtualHostHostnameLabel);
            section.CloseElement();
            // The hostname box shows the selected host's name and is the only virtual host field
            // disabled by IsVirtualHostSelected. The fields below depend on the selected host's
            // own CanEdit flags.
            section.OpenComponent<InputTextBox>(16);
            section.AddAttribute(17, "InputId", VirtualHostHostnameId);
            section.AddAttribute(18, "Disabled", !ViewModel.IsVirtualHostSelected);
            section.AddAttribute(19, "Value", ViewModel.SelectedVirtualHostName);
            // Editing the name goes through SetSelectedVirtualHostNameAsync, and that name is also
            // the entry the list above uses for SelectedItem.
            section.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, s => ViewModel.SetSelectedVirtualHostNameAsync(s)));
            section.CloseComponent();
            section.CloseElement();

            section.OpenComponent<Smart.Blazor.CheckBox>(21);
            section.AddAttribute(22, "id", VirtualHostListenId);
            // Reads and writes the listen flag on the selected host. Check and uncheck map to
            // fixed true and false values, like the other checkboxes.
            section.AddAttribute(23, "Checked", ViewModel.SelectedVirtualHost.ListenOnAllInterfaces);
            section.AddAttribute(24, "Disabled", !ViewModel.SelectedVirtualHost.CanEditListen);
            section.AddAttribute(25, "OnCheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetSelectedVirtualHostListenOnAllInterfacesAsync(true)));
            section.AddAttribute(26, "OnUncheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetSelectedVirtualHostListenOnAllInterfacesAsync(false)));
            section.AddAttribute(27, "ChildContent", (RenderFragment)(content => content.AddContent(28, VirtualHostListenLabel)));
            section.CloseComponent();

            section.OpenElement(29, "div");
            section.AddAttribute(30, "class", "labeled-box virtual-hosts-left-align");
            section.OpenElement(31, "label");
            section.AddContent(32, VirtualHostIpLabel);
            section.CloseElement();
            // Unlike the port box below, the IP and hostname boxes have no OnInput handler, so
            // typing in them doesn't call SetIsDirtyAsync until ValueChanged arrives.
            section.OpenComponent<InputTextBox>(33);
            section.AddAttribute(34, "InputId", VirtualHostIpId);
            section.AddAttribute(35, "Value", ViewModel.SelectedVirtualHostIpAddress);
            section.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<string>(this, x => ViewModel.SetSelectedVirtualHostIpAddressAsync(x)));
            section.AddAttribute(37, "Disabled", !ViewModel.SelectedVirtualHost.CanEditIp);
            section.CloseComponent();
            section.CloseElement();

            section.OpenElement(38, "div");
            section.AddAttribute(39, "class", "labeled-box virtual-hosts-left-align");
            section.OpenElement(40, "label");
            section.AddContent(41, VirtualHostPortLabel);
            section.CloseElement();
            // The port is passed through as the host's Port value, and commits go straight to
            // SetSelectedVirtualHostPortAsync as a method group.
            section.OpenComponent<InputTextBox>(42);
            section.AddAttribute(43, "InputId", VirtualHostPortId);
            section.AddAttribute(44, "Value", ViewModel.SelectedVirtualHost.Port);
            section.AddAttribute(45, "ValueChanged", EventCallback.Factory.Create<string>(this, ViewModel.SetSelectedVirtualHostPortAsync));
            section.AddAttribute(46, "Disabled", !ViewModel.SelectedVirtualHost.CanEditPort);
            // Keystrokes in the port box tag the application server as being edited, the same way
            // its HTTP port box does.
            section.AddAttribute(47, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ViewModel.SetIsDirtyAsync(Servers.Application)));
            section.CloseComponent();
            section.CloseElement();

            // Whether the SSL checkbox can be toggled depends only on the selected host's
            // CanEditSslEnabled.
            section.OpenComponent<Smart.Blazor.CheckBox>(48);
            section.AddAttribute(49, "id", VirtualHostSslEnabledId);
            section.AddAttribute(50, "Checked", ViewModel.SelectedVirtualHost.SslEnabled);
            section.AddAttribute(51, "Disabled", !ViewModel.SelectedVirtualHost.CanEditSslEnabled);
            section.AddAttribute(52, "OnCheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetSelectedVirtualHostSslEnabledAsync(true)));
            section.AddAttribute(53, "OnUncheckValue", EventCallback.Factory.Create<Smart.Blazor.Event>(this, e => ViewModel.SetSelectedVirtualHostSslEnabledAsync(false)));
            section.AddAttribute(54, "ChildContent", (RenderFragment)(content => content.AddContent(55, VirtualHostSslEnabledLabel)));
            section.CloseComponent();

            section.OpenElement(56, "div");
            section.AddAttribute(57, "class", "virtual-hosts-left-align");
            // Same read-only certificate picker as the system server, filled from the certificate
            // names offered for virtual hosts. Each choice goes to
            // SetSelectedVirtualHostCertificateByNameAsync.
            section.OpenComponent<EditableListBox>(58);
            section.AddAttribute(59, "CanEdit", false);
            section.AddAttribute(60, "ContainerClass", "servers-page-certificates");
            section.AddAttribute(61, "Header", CertificateFileLabel);
            section.AddAttribute(62, "Items", ViewModel.VirtualHostCertificateNames);
            section.AddAttribute(63, "SelectedItem", ViewModel.SelectedVirtualHostCertificateName);
            section.AddAttribute(64, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, ViewModel.SetSelectedVirtualHostCertificateByNameAsync));
            section.AddAttribute(65, "Disabled", !ViewModel.SelectedVirtualHost.CanEditCertificate);
            section.CloseComponent();
            section.CloseElement();

            // Closes the virtual-hosts-settings div. The next close ends the virtual-hosts-grid
            // div opened at the top of this method.
            section.CloseElement();

            section.CloseElement();
        }
    }
}
