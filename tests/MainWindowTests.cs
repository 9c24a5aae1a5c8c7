using System.Net;
using Bunit;
using NationalInstruments.WebConfiguration.View.Components;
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

        mainWindow.WaitForAssertion(() => Assert.Contains(Dns.GetHostName(), mainWindow.Find("#top-bar-menu").TextContent));
        var menu = mainWindow.Find("#NavigationMenu").TextContent;
        foreach (var text in new[] { "Security Configuration", "Users", "Web Server Configuration", "API Key",
            "Web Services Management", "FPGA Compile Farm Console", "Workers" })
        {
            Assert.Contains(text, menu);
        }
    }
}
