// Stands in for the device's system information services: the NI System API search (POST /nisysapi/search, used
// by the SystemApiClient stand-in) and the system details (GET /nisysdetails/system), both describing this machine.
using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Device;

public static class SystemEndpoints
{
    /// <summary>What the machine cannot tell about itself; read from Data/system.json.</summary>
    private record Identity(string Comment, string Model, uint ModelNumber, string SerialNumber, string DeviceClass, string BootDetails);

    /// <summary>Filter: tag name to value; an item matches when it holds each tag with an equal value.</summary>
    private record SearchQuery(string TargetUri, Dictionary<string, JsonElement> Filter);

    private static readonly Identity Details = Program.LoadData<Identity>("system.json");

    /// <summary>Settings Device:FarmAvailable (true), Device:ShowIncompleteFeatures, Device:HideWebServicesPages and
    /// Device:HideWebServerPages (false) fill the webServerConfiguration part of the system details.</summary>
    public static void Map(WebApplication app)
    {
        // The system is the only item. A target "//name" must be its host name or an address it was reached by, exactly.
        app.MapPost("/nisysapi/search", (SearchQuery query, HttpContext context) =>
        {
            var item = SystemItem(context);
            var target = query.TargetUri ?? string.Empty;
            var names = new[] { Dns.GetHostName(), context.Request.Host.Host, (string)item["TcpAddrIP0"] };
            var found = target.Length == 0 || (target.StartsWith("//") && names.Contains(target[2..]));
            var matches = query.Filter == null || query.Filter.All(f =>
                item.TryGetValue(f.Key, out var value) && JsonSerializer.Serialize(value) == f.Value.GetRawText());
            return Results.Json(found && matches ? new[] { item } : []);
        });

        app.MapGet("/nisysdetails/system", () => Results.Json(new
        {
            system = new
            {
                hostName = Dns.GetHostName(),
                comment = Details.Comment,
                model = Details.Model,
                serialNumber = Details.SerialNumber,
                operatingSystem = OperatingSystemArch,
            },
            webServerConfiguration = new
            {
                farmAvailable = app.Configuration.GetValue("Device:FarmAvailable", true),
                showIncompleteFeatures = app.Configuration.GetValue("Device:ShowIncompleteFeatures", false),
                hideWebServicesPages = app.Configuration.GetValue("Device:HideWebServicesPages", false),
                hideWebServerPages = app.Configuration.GetValue("Device:HideWebServerPages", false),
            },
        }));
    }

    /// <summary>e.g. "Linux X64"; the app takes an architecture holding "Windows" for a Windows system.</summary>
    private static string OperatingSystemArch =>
        (OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsLinux() ? "Linux" : OperatingSystem.IsMacOS() ? "macOS" : "Unknown")
        + " " + RuntimeInformation.OSArchitecture;

    /// <summary>The system's properties, with the value types the app casts to (string, and uint for numbers).
    /// It offers service type 4, the one the app's search asks for.</summary>
    private static Dictionary<string, object> SystemItem(HttpContext context)
    {
        var address = context.Connection.LocalIpAddress;
        return new Dictionary<string, object>
        {
            ["ItemHasService"] = true,
            ["ServiceType0"] = 4u,
            ["DriverUserAlias0"] = Dns.GetHostName(),
            ["SystemUserComment"] = Details.Comment,
            ["ModelName"] = Details.Model,
            ["SystemDeviceClass"] = Details.DeviceClass,
            ["SerialNumber"] = Details.SerialNumber,
            ["ModelNumber"] = Details.ModelNumber,
            ["SystemBootDetails"] = Details.BootDetails,
            ["TcpAddrIP0"] = (address?.IsIPv4MappedToIPv6 == true ? address.MapToIPv4() : address)?.ToString() ?? string.Empty,
            ["OperatingSystemArch"] = OperatingSystemArch,
            ["OperatingSystemDesc"] = RuntimeInformation.OSDescription,
        };
    }
}
