using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// Starts the device stand-in on free loopback ports once for all tests; the tests join the app's
/// services to it as Program does.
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

[CollectionDefinition(Name)]
public class DeviceCollection : ICollectionFixture<DeviceFixture>
{
    public const string Name = "Device";
}
