using System.Net;
using System.Net.Sockets;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NationalInstruments.WebConfiguration.Model.Core;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// Starts the device stand-in on free loopback ports once for all tests; the tests join the app's
/// services to it with <see cref="TestApp"/>.
/// </summary>
public sealed class DeviceFixture : IAsyncLifetime
{
    public static readonly int PagePort = FreePort();

    public static readonly int AppServerPort = FreePort();

    public static readonly Uri BaseAddress = new($"http://127.0.0.1:{PagePort}/");

    private WebApplication _device;

    public async Task InitializeAsync()
    {
        _device = Device.Program.Build([$"--Device:PagePort={PagePort}", $"--Device:AppServerPort={AppServerPort}"]);
        await _device.StartAsync();
    }

    public async Task DisposeAsync() => await _device.DisposeAsync();

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>Joins the app's services to the device as Program does, then logs in when a user is given.</summary>
public static class TestApp
{
    public static async Task<ILoginService> StartAsync(BunitContext app, string user = null, string password = "")
    {
        app.JSInterop.Mode = JSRuntimeMode.Loose;
        app.Services.AddServices(DeviceFixture.BaseAddress);
        await Program.InitializeServicesAsync(app.Services);
        var login = app.Services.GetRequiredService<ILoginService>();
        if (user != null)
            Assert.True(await login.LogInAsync(user, password));
        return login;
    }
}

[CollectionDefinition(Name)]
public class DeviceCollection : ICollectionFixture<DeviceFixture>
{
    public const string Name = "Device";
}
