// Stands in for the application web server's service administration (LVWSSysAdmin) and deployment
// (LVWSDeploySvc) endpoints: the deployed web services, their status and routes, behind the API-key signature.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http.Features;

namespace Device;

public static class WebServiceEndpoints
{
    private record RoutingTemplate(string HttpMethod, string Template, string[] Permissions);

    private class Service
    {
        public string Name { get; set; }
        /// <summary>The raw status word the app reads: STARTED, STOPPED or CRASHED.</summary>
        public string Status { get; set; }
        /// <summary>Id of the process hosting the service, sent back as exeID when it is unpublished.</summary>
        public int Pid { get; set; }
        public RoutingTemplate[] RoutingTemplates { get; set; }
    }

    private static readonly List<Service> Services = Program.LoadData<List<Service>>("webservices.json");

    public static void Map(WebApplication app, int appPort)
    {
        // Only the application web server answers these, and only to requests signed with the current API key.
        var group = app.MapGroup("").RequireHost($"*:{appPort}").AddEndpointFilter(async (context, next) =>
            IsSigned(context.HttpContext) ? await next(context) : Results.StatusCode(StatusCodes.Status403Forbidden));

        group.MapGet("/LVWSSysAdmin/GetAllUserServices", () =>
        {
            lock (Services)
            {
                return Xml(new XElement("UserServices", Services.Select(s => new XElement("WSName", s.Name))));
            }
        });
        group.MapGet("/LVWSSysAdmin/GetServiceStatus/13/{id}", (string id) =>
            WithService(id, s => TerminalResponse("Status", s.Status)));
        // The routing templates go as an XML document in the text of the Value.
        group.MapGet("/LVWSSysAdmin/GetServiceRoutingTemplateInfo/11/{id}", (string id) =>
            WithService(id, s => TerminalResponse("RoutingTemplateInfo", new XElement("RoutingTemplateInfo",
                s.RoutingTemplates.Select(t => new XElement("RoutingTemplate",
                    new XElement("HTTPMethod", t.HttpMethod),
                    new XElement("TemplateString", t.Template),
                    new XElement("Permissions", t.Permissions.Select(p => new XElement("Permission", p)))))).ToString())));
        group.MapGet("/LVWSSysAdmin/GetServicePID/14/{id}", (string id) =>
            WithService(id, s => TerminalResponse("PID", s.Pid.ToString(CultureInfo.InvariantCulture))));
        group.MapGet("/LVWSSysAdmin/SetServiceStatus/{command:int}/{id}", (int command, string id) =>
            WithService(id, s =>
            {
                // 3 pauses, 5 resumes, 7 restarts; any other command fails with a non-zero result.
                var status = command switch { 3 => "STOPPED", 5 or 7 => "STARTED", _ => null };
                if (status != null)
                {
                    s.Status = status;
                }
                return TerminalResponse("Result", status != null ? "0" : "1");
            }));
        group.MapPost("/LVWSDeploySvc/UnregisterWS", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (Services)
            {
                var removed = Services.RemoveAll(s => s.Name == form["wsName"] && s.Pid.ToString(CultureInfo.InvariantCulture) == form["exeID"]);
                return removed > 0 ? Results.Ok() : Results.NotFound();
            }
        });
    }

    /// <summary>
    /// Checks the signature as WSAPIKey.SignRequest makes it: "NIWS accessId:signature", where the signature is
    /// Base64(SHA-256(method + path + X-NI-DATE + accessId + hex(MD5(secretId)))) over UTF-8.
    /// </summary>
    private static bool IsSigned(HttpContext context)
    {
        var (accessId, secretId) = AuthEndpoints.ApiKey;
        if (accessId == null || secretId == null)
        {
            return false;
        }
        // The path is signed as sent: escaped, without the query.
        var path = context.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0];
        var secretHash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(secretId)));
        var stringToSign = context.Request.Method + path + context.Request.Headers["X-NI-DATE"].ToString() + accessId + secretHash;
        var signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(stringToSign)));
        return context.Request.Headers["X-NI-AUTHENTICATION"] == $"NIWS {accessId}:{signature}";
    }

    private static IResult WithService(string id, Func<Service, IResult> answer)
    {
        lock (Services)
        {
            var service = Services.Find(s => s.Name == id);
            return service == null ? Results.NotFound() : answer(service);
        }
    }

    private static IResult TerminalResponse(string name, string value) =>
        Xml(new XElement("Response", new XElement("Terminal", new XElement("Name", name), new XElement("Value", value))));

    private static IResult Xml(XElement element) => Results.Content(element.ToString(), "application/xml");
}
