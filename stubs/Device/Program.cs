// The device stand-in: replaces the device's web servers. It hosts the built app on the page port and
// answers every endpoint the app calls, on the page port and on the application web server port.
using System.Text.Json;

namespace Device;

public class Program
{
    public static Task Main(string[] args) => Build(args).RunAsync();

    /// <summary>Settings: Device:Address (127.0.0.1), Device:PagePort (5080); the application web
    /// server listens on the Listen port of its config (8001), or Device:AppServerPort.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseStaticWebAssets();
        var address = builder.Configuration["Device:Address"] ?? "127.0.0.1";
        var pagePort = builder.Configuration.GetValue("Device:PagePort", 5080);
        WebServerEndpoints.Configure(builder.Configuration);
        var appPort = WebServerEndpoints.AppServerPort;
        builder.WebHost.UseUrls($"http://{address}:{pagePort}", $"http://{address}:{appPort}");

        var app = builder.Build();
        // The page calls the application web server from another origin, with credentials.
        app.Use(async (context, next) =>
        {
            if (context.Request.Headers.Origin.FirstOrDefault() is string origin)
            {
                context.Response.Headers.AccessControlAllowOrigin = origin;
                context.Response.Headers.AccessControlAllowCredentials = "true";
                context.Response.Headers.AccessControlAllowHeaders = "X-NI-AUTHENTICATION, X-NI-DATE, Cache-Control, Content-Type";
                context.Response.Headers.AccessControlAllowMethods = "GET, POST";
                if (HttpMethods.IsOptions(context.Request.Method))
                {
                    return;
                }
            }
            await next();
        });
        app.UseBlazorFrameworkFiles();
        app.UseStaticFiles();

        SystemEndpoints.Map(app);
        AuthEndpoints.Map(app);
        WebServerEndpoints.Map(app);
        WebServiceEndpoints.Map(app, appPort);
        FarmEndpoints.Map(app);

        app.MapFallbackToFile("index.html");
        return app;
    }

    private static readonly JsonSerializerOptions DataOptions = new(JsonSerializerOptions.Web) { ReadCommentHandling = JsonCommentHandling.Skip };

    /// <summary>Reads a starting state from Data/; each file says at its top what it holds.</summary>
    public static T LoadData<T>(string file) =>
        JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)), DataOptions);
}
