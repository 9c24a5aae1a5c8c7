/*
 * Renders the main layout and checks that the host name and the navigation entries appear. It also
 * checks that device information still gets the local host name when its second HTTP client points
 * at a port that cannot be reached, and that closing the error dialog once completes every pending
 * ShowAsync.
 */
using System.Net;
using Bunit;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

[Collection(DeviceCollection.Name)]
public class MainWindowTests : BunitContext
{
    [Fact]
    public async Task MainWindowShowsTheHostNameAndTheNavigationMenu()
    {
        await TestApp.StartAsync(this);

        var mainWindow = Render<MainLayout>();

        // WaitForAssertion retries as the layout re-renders, since the host name may arrive after
        // the first render.
        mainWindow.WaitForAssertion(() => Assert.Contains(Dns.GetHostName(), mainWindow.Find("#top-bar-menu").TextContent));
        var menu = mainWindow.Find("#NavigationMenu").TextContent;
        foreach (var text in new[] { "Security Configuration", "Users", "Web Server Configuration", "API Key",
            "Web Services Management", "FPGA Compile Farm Console", "Workers" })
        {
            Assert.Contains(text, menu);
        }
    }

    [Fact]
    public async Task TheSystemApiGivesTheHostNameWhenTheSystemDetailsCannotBeReached()
    {
        var systemApi = new SystemApiService(new HttpClient { BaseAddress = DeviceFixture.BaseAddress });
        // Port 1 on the loopback address cannot be reached, so the system details fail and the
        // service must still initialize with the host name.
        var device = new DeviceInformationService(systemApi, new HttpClient { BaseAddress = new Uri("http://127.0.0.1:1/") });

        await device.InitializeAsync();

        Assert.Equal(InitializationStatus.Initialized, device.ServiceState);
        Assert.Equal(Dns.GetHostName(), device.Hostname);
    }

    [Fact]
    public async Task OneCloseOfTheErrorDialogEndsEveryWaitOnIt()
    {
        var error = new ErrorDialogViewModel();
        var first = error.ShowAsync("first", null);
        var second = error.ShowAsync("second", null);

        // Setting IsOpened to false is the close; both waits must finish, and the five-second
        // limit fails the test instead of letting it hang.
        error.IsOpened = false;

        await Task.WhenAll(first, second).WaitAsync(TimeSpan.FromSeconds(5));
    }
}
