/*
 * Checks the web services page as admin: listing services, selecting one and seeing its methods,
 * pausing, resuming and unpublishing Calculator, and the error shown when requests go out without
 * web service security. Each test gets the view model from LoggedInPageAsync and calls
 * InitializeAsync itself, so the second test can change the manager's setting before the page
 * loads.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using NationalInstruments.WebConfiguration.Model.WebServiceManagement;
using NationalInstruments.WebConfiguration.ViewModel;
using NationalInstruments.WebConfiguration.ViewModel.WebServicesManagement;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// The web services page against the stand-in's application web server (stubs/Device/Data/webservices.json), logged in
/// as admin. Only these tests change the web services.
/// </summary>
[Collection(DeviceCollection.Name)]
public class WebServicesTests : BunitContext
{
    [Fact]
    public async Task SelectedServiceShowsItsMethodsPausesResumesAndIsUnpublished()
    {
        var page = await LoggedInPageAsync();
        await page.InitializeAsync();
        Assert.Contains(page.WebServices, s => s.DisplayName == "DataLogger (64-bit)" && s.DisplayStatus == "Paused");

        // Selecting Calculator by its index in the list must raise PropertyChanged for
        // CanPauseSelectedWebService.
        Assert.PropertyChanged(page, nameof(page.CanPauseSelectedWebService), () => page.SelectWebServices(page.WebServices.ToList().FindIndex(s => s.WebService.Name == "Calculator")));
        var calculator = Assert.Single(page.SelectedWebServices);
        Assert.Equal(WebServiceStatus.Running, calculator.Status);
        Assert.Contains(page.WebMethods, m => m.Mapping == "/Calculator/reset" && m.HttpMethod == "POST" && m.PermissionsString == "CalculatorAdmin");

        // Pausing sets the service to Paused and raises the change for
        // CanResumeSelectedWebService.
        await Assert.PropertyChangedAsync(page, nameof(page.CanResumeSelectedWebService), page.OnPauseAsync);
        Assert.Equal(WebServiceStatus.Paused, calculator.Status);
        await page.OnResumeAsync();
        Assert.Equal(WebServiceStatus.Running, calculator.Status);

        await page.OnUnpublishAsync();
        // Unpublishing removes the service from the list; the refresh below checks that the server
        // also dropped it while DataLogger remains.
        Assert.DoesNotContain(page.WebServices, s => s.WebService.Name == "Calculator");
        await page.RefreshAsync();
        Assert.DoesNotContain(page.WebServices, s => s.WebService.Name == "Calculator");
        Assert.Contains(page.WebServices, s => s.WebService.Name == "DataLogger");
    }

    [Fact]
    public async Task UnsignedRequestIsRefusedAndShowsTheError()
    {
        var page = await LoggedInPageAsync();
        ((WebServiceManager)page.WebServiceManager).UseWebServiceSecurity = false;
        var errorDialog = Services.GetRequiredService<ErrorDialogViewModel>();

        // Initialization is left pending while the loop polls for up to ten seconds for the error
        // dialog, which must be closed before the load finishes.
        var open = page.InitializeAsync();
        var timeout = Task.Delay(TimeSpan.FromSeconds(10));
        while (!errorDialog.IsOpened && !timeout.IsCompleted)
            await Task.Delay(10);
        Assert.StartsWith("An error occurred:", errorDialog.Caption);
        errorDialog.IsOpened = false;
        await open.WaitAsync(TimeSpan.FromSeconds(10));

        // After the refusal the list is empty but refresh is still allowed.
        Assert.Empty(page.WebServices);
        Assert.True(page.CanRefresh);
    }

    /// <summary>Joins the services as Program does, logs in as admin and gives the page's view model.</summary>
    private async Task<WebServiceManagementPageViewModel> LoggedInPageAsync()
    {
        await TestApp.StartAsync(this, "admin");
        return Services.GetRequiredService<WebServiceManagementPageViewModel>();
    }
}
