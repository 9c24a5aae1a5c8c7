using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace NationalInstruments.WebConfiguration.Tests;

/// <summary>
/// Starts the device stand-in on loopback once for all tests, and joins the app's services to it as
/// Program does.
/// </summary>
public sealed class DeviceFixture : IAsyncLifetime
{
    public const int PagePort = 5180;

    public static readonly Uri BaseAddress = new($"http://127.0.0.1:{PagePort}/");

    private WebApplication _device;

    public async Task InitializeAsync()
    {
        _device = Device.Program.Build([$"--Device:PagePort={PagePort}"]);
        await _device.StartAsync();
    }

    public async Task DisposeAsync() => await _device.DisposeAsync();
}

[CollectionDefinition(Name)]
public class DeviceCollection : ICollectionFixture<DeviceFixture>
{
    public const string Name = "Device";
}
