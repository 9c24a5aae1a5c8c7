/*
 * Drives the Servers and Certificates pages, and some of their Razor views, as admin against the
 * device's web server settings. OpenAsync logs in, keeps the DialogViewModelProvider in _dialogs
 * and initializes the page. AnswerAsync polls a dialog until it opens, answers it and then waits
 * for the action; RefusedAsync and AddAsync build on it to read an error caption or to create a
 * certificate. Certificates made with AddAsync are removed at the end of each test, because the
 * refusal test expects the device to hold none. SignWithNewAuthority issues a certificate for a
 * signing request from a throwaway ECDSA authority.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.View.WebServerConfiguration;
using NationalInstruments.WebConfiguration.ViewModel;
using NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// The Servers and Certificates pages against the stand-in's web servers (stubs/Device/Data/webservers.json), logged in
/// as admin. Only these tests change the web servers; the tests that add certificates remove them.
/// </summary>
[Collection(DeviceCollection.Name)]
public class WebServerPagesTests : BunitContext
{
    /// <summary>
    /// Set by OpenAsync; the helpers that read it must run after OpenAsync.
    /// </summary>
    private DialogViewModelProvider _dialogs;

    [Fact]
    public async Task ServersPageSavesThePortAndVirtualHostsAndRestartsOnTheNewPort()
    {
        var page = await OpenAsync<ServersPageViewModel>();
        var name = "host-" + Guid.NewGuid().ToString("N")[..8];

        await page.SetHttpPortAsync("8080");
        await page.AddVirtualHostAsync();
        await page.SetSelectedVirtualHostNameAsync(name);
        await page.SetSelectedVirtualHostPortAsync("9443");
        // The save asks a question first, so it is started and then answered yes through
        // AnswerAsync.
        var save = page.SaveAsync();
        await AnswerAsync(save, _dialogs.MessageBox, _dialogs.MessageBox.OnClickYes);
        Assert.True(await save);
        // Once the save completes, the message box holds the restart notice.
        Assert.Equal("The changes take effect after the device restarts.", _dialogs.MessageBox.Message);
        // After the restart the browser is sent to the new port.
        Assert.Equal(8080, new Uri(Services.GetRequiredService<NavigationManager>().Uri).Port);

        // Revert reloads from the device, so these checks see the saved port and virtual host.
        await page.RevertAsync();
        Assert.Equal("8080", page.HttpPort);
        page.SelectVirtualHostByName(name);
        Assert.Equal("9443", page.SelectedVirtualHost.Port);

        // Removing the host must raise PropertyChanged for VirtualHostNames. This save's question
        // is answered no, and the revert still shows the host removed.
        await Assert.PropertyChangedAsync(page, nameof(page.VirtualHostNames), page.RemoveSelectedVirtualHostAsync);
        await AnswerAsync(page.SaveAsync(), _dialogs.MessageBox, _dialogs.MessageBox.OnClickNo);
        await page.RevertAsync();
        Assert.DoesNotContain(name, page.VirtualHostNames);
    }

    [Fact]
    public async Task ServersPageRefusesBadSettingsWithTheirCaptionsAndKeepsTheOldValues()
    {
        var page = await OpenAsync<ServersPageViewModel>();
        var port = page.HttpPort;

        // 70000 is above 65535, and 99999999999 does not even fit in an int, yet both give the
        // range caption; a non-digit gives the number caption.
        Assert.StartsWith("The port must be from 1 to 65535.", await RefusedAsync(() => page.SetHttpPortAsync("70000")));
        Assert.StartsWith("The port must be from 1 to 65535.", await RefusedAsync(() => page.SetHttpPortAsync("99999999999")));
        Assert.StartsWith("A port must be a number.", await RefusedAsync(() => page.SetHttpPortAsync("80a")));
        // None of the refusals changed the port.
        Assert.Equal(port, page.HttpPort);

        // The device holds no certificate (the tests that add one remove it).
        Assert.StartsWith("Select a certificate to enable SSL.", await RefusedAsync(() => page.SetSslEnabledAsync(true)));
        Assert.False(page.SslEnabled);

        await page.AddVirtualHostAsync();
        var first = page.SelectedVirtualHostName;
        await page.AddVirtualHostAsync();
        Assert.StartsWith("A virtual host with that name already exists.", await RefusedAsync(() => page.SetSelectedVirtualHostNameAsync(first)));
        // Two added hosts start with different names; giving the second host the first one's name
        // is refused, and it keeps its own name.
        Assert.NotEqual(first, page.SelectedVirtualHostName);
        // Not a port caption: the address checks come after the port-parsing ones.
        await page.SetSelectedVirtualHostListenOnAllInterfacesAsync(false);
        // With listening on all interfaces turned off, an IPv6 address is refused by its family.
        Assert.StartsWith("The IP address family is not supported.", await RefusedAsync(() => page.SetSelectedVirtualHostIpAddressAsync("::1")));
    }

    [Fact]
    public void AnInputTextBoxBoundToANullStringTakesTheNextValue()
    {
        // The box first renders with a null Value and then receives "8080"; the input must show
        // the new value.
        var box = Render<InputTextBox>(p => p.Add(b => b.Value, null));

        box.Render(p => p.Add(b => b.Value, "8080"));

        Assert.Equal("8080", box.Find("input").GetAttribute("value"));
    }

    [Fact]
    public async Task ApplicationHttpCheckboxLooksDisabledOnlyWhileHttpCannotBeTurnedOff()
    {
        var certificates = await OpenAsync<CertificatesPageViewModel>();
        // A self-signed certificate is made first so that a virtual host can turn SSL on.
        var certificate = await AddAsync(certificates, CertificateType.SelfSigned);
        var view = Render<ServersPage>();
        var page = Services.GetRequiredService<ServersPageViewModel>();
        // Waits until the Servers view model lists the new certificate.
        view.WaitForAssertion(() => Assert.Contains(certificate, page.CertificateNames));
        // The button in the advanced section is clicked before the virtual host's SSL checkbox is
        // looked up.
        view.Find("#" + ServersPage.AWSAdvancedSectionId + " button").Click();
        await view.InvokeAsync(page.AddVirtualHostAsync);
        var ssl = "#" + ServersPage.VirtualHostSslEnabledId + " input";
        // Checks whether the HTTP checkbox carries the disabled style class, retrying until the
        // view re-renders.
        void LooksDisabled(bool disabled) => view.WaitForAssertion(() => Assert.Equal(disabled,
            view.Find("#" + ServersPage.HttpEnabledCheckboxAWSId).ClassList.Contains(ServersPage.ApplicationWebServerCheckboxDisabledStyle)));

        // HTTP may be turned off only while a virtual host serves SSL.
        view.Find(ssl).Change(true);
        LooksDisabled(false);
        view.Find(ssl).Change(false);
        LooksDisabled(true);
        view.Find(ssl).Change(true);
        // Removing the host that served SSL brings the disabled look back.
        await view.InvokeAsync(page.RemoveSelectedVirtualHostAsync);
        LooksDisabled(true);

        // The certificate is removed so the other tests again find none on the device.
        certificates.SelectCertificateByName(certificate);
        await certificates.RemoveSelectedCertificateAsync();
    }

    [Fact]
    public async Task CertificatesPageCreatesInstallsForARequestAndRemoves()
    {
        var page = await OpenAsync<CertificatesPageViewModel>();
        var menu = Services.GetRequiredService<NavigationMenuViewModel>().Groups.SelectMany(g => g.Items);
        // The menu entry whose address is the page's address carries this display name.
        Assert.Equal("SSL Certificate Management", menu.Single(i => i.NavigationAddress == CertificatesPageViewModel.Address).DisplayName);
        var selfSigned = await AddAsync(page, CertificateType.SelfSigned);
        var request = await AddAsync(page, CertificateType.SigningRequest);
        Assert.Contains(selfSigned, page.CertificateNames);
        Assert.Contains(request, page.CertificateRequestNames);

        page.SelectCertificateByName(selfSigned);
        var selfSignedPem = page.SelectedCertificate.RawText;
        page.SelectCertificateRequestByName(request);
        // The request's PEM is parsed with SHA256 so that the test can sign it itself.
        var csr = CertificateRequest.LoadSigningRequestPem(page.SelectedCertificateRequest.RawText, HashAlgorithmName.SHA256);

        // A certificate for another key is refused with the device's reason.
        await page.InstallCertificateAsync(selfSignedPem);
        Assert.Equal("An error occurred: The certificate does not match the key of the signing request. Bad Request", _dialogs.Error.Caption);
        // The request stays in the request list after the refusal.
        Assert.Contains(request, page.CertificateRequestNames);

        page.SelectCertificateRequestByName(request);
        // A certificate for the request's own key is accepted: the request leaves the request list
        // and appears, under the same name, among the certificates.
        await page.InstallCertificateAsync(SignWithNewAuthority(csr));
        Assert.DoesNotContain(request, page.CertificateRequestNames);
        Assert.Contains(request, page.CertificateNames);

        // Both entries are removed so that no certificate stays on the device.
        foreach (var name in new[] { selfSigned, request })
        {
            page.SelectCertificateByName(name);
            await page.RemoveSelectedCertificateAsync();
            Assert.DoesNotContain(name, page.CertificateNames);
        }
    }

    [Fact]
    public async Task CertificateDialogSubmitsOnEnterOnlyWithACommonNameAndUsesTheNameJustTyped()
    {
        var page = await OpenAsync<CertificatesPageViewModel>();
        var view = Render<CertificatesPage>();
        var count = page.CertificateNames.Count();
        var commonName = "cn-" + Guid.NewGuid().ToString("N")[..8];

        // The first edit button opens the add dialog; the click task stays pending until the
        // dialog is answered.
        var adding = view.FindAll("button.listbox-edit-button")[0].ClickAsync(new MouseEventArgs());
        view.WaitForAssertion(() => Assert.False(view.Find("#" + AddCertificateDialog.WindowId).HasAttribute("hidden")));
        view.Find("#" + AddCertificateDialog.CommonNameId).Input(string.Empty);
        await view.Find("#" + AddCertificateDialog.WindowId).KeyPressAsync(new KeyboardEventArgs { Key = "Enter" });
        Assert.True(_dialogs.AddCertificate.IsOpened);
        // Enter with an empty common name leaves the dialog open and adds nothing.
        Assert.Equal(count, page.CertificateNames.Count());

        view.Find("#" + AddCertificateDialog.CommonNameId).Input(commonName);
        await view.Find("#" + AddCertificateDialog.WindowId).KeyPressAsync(new KeyboardEventArgs { Key = "Enter" });
        // Enter right after typing submits the typed name, and the click task then completes
        // within ten seconds.
        await adding.WaitAsync(TimeSpan.FromSeconds(10));
        // A new entry's display name is its common name followed by a space and more text.
        var name = Assert.Single(page.CertificateNames, n => n.StartsWith(commonName + " "));

        page.SelectCertificateByName(name);
        await page.RemoveSelectedCertificateAsync();
    }

    /// <summary>Logs in as admin, joins the services as Program does and opens the page's view model.</summary>
    private async Task<TPage> OpenAsync<TPage>()
        where TPage : RevertiblePageViewModel
    {
        await TestApp.StartAsync(this, "admin");
        _dialogs = Services.GetRequiredService<DialogViewModelProvider>();
        var page = Services.GetRequiredService<TPage>();
        await page.InitializeAsync();
        return page;
    }

    /// <summary>Waits for the dialog that the action opens, answers it and waits for the action.</summary>
    private static async Task AnswerAsync(Task action, DialogViewModel dialog, Action answer)
    {
        var timeout = Task.Delay(TimeSpan.FromSeconds(10));
        // Polls every 10 ms for up to ten seconds. If the dialog never opens, the answer runs
        // anyway and the action's own ten-second wait fails the test.
        while (!dialog.IsOpened && !timeout.IsCompleted)
            await Task.Delay(10);
        answer();
        await action.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>Runs a change the page refuses and gives the caption of its error dialog, closed afterwards.</summary>
    private async Task<string> RefusedAsync(Func<Task> change)
    {
        string caption = null;
        await AnswerAsync(change(), _dialogs.Error, () =>
        {
            // Read before closing the dialog, because the close is what lets the refused change
            // finish.
            caption = _dialogs.Error.Caption;
            _dialogs.Error.IsOpened = false;
        });
        return caption;
    }

    /// <summary>Creates a certificate or signing request with a unique common name through the dialog; gives its display name.</summary>
    private async Task<string> AddAsync(CertificatesPageViewModel page, CertificateType type)
    {
        var commonName = "cn-" + Guid.NewGuid().ToString("N")[..8];
        await AnswerAsync(page.AddNewCertificateAsync(type), _dialogs.AddCertificate, () =>
        {
            _dialogs.AddCertificate.CommonName = commonName;
            _dialogs.AddCertificate.OnClickYes();
        });
        // Searches certificates and requests alike, since the type decides which list gets the
        // entry; Single fails if the common name matches no entry or several.
        return page.CertificateNames.Concat(page.CertificateRequestNames).Single(n => n.StartsWith(commonName + " "));
    }

    /// <summary>Signs the request as a new certificate authority does; gives the certificate's PEM text.</summary>
    private static string SignWithNewAuthority(CertificateRequest csr)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var authorityRequest = new CertificateRequest("CN=Test Authority", key, HashAlgorithmName.SHA256);
        // Marks the authority key as a certificate authority with a critical basic-constraints
        // extension, so the certificate it signs has an issuer that can sign.
        authorityRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        // Valid from one day ago for thirty days; the signed certificate uses the same window.
        using var authority = authorityRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        // The byte array is the serial number of the issued certificate.
        using var signed = csr.Create(authority, authority.NotBefore, authority.NotAfter, [1, 2, 3, 4]);
        return signed.ExportCertificatePem();
    }
}
