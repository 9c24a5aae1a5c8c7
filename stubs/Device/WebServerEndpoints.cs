// Stands in for the device's web server configuration: the System and Application web server settings, the SSL
// certificates and signing requests (JSON under /niwebserver for the WebServers stand-in) and LVWSSysAdmin/WebServers.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Xml.Linq;

namespace Device;

public static class WebServerEndpoints
{
    /// <summary>Certificate: handle of the server certificate, -1 for none. SslServiceEnabled: the device supports SSL.</summary>
    private record SystemServer(bool HttpEnabled, int Port, bool SslEnabled, int SslPort, int Certificate, bool SslServiceEnabled);

    private record VirtualHost(string Name, bool ListenOnAllInterfaces, string Ip, int Port, bool SslEnabled, int Certificate);

    /// <summary>Name: Application (32-bit) or Application64. Running: set to start; Enabled: answers application requests.</summary>
    private record ApplicationServer(string Name, bool Installed, bool Running, bool Enabled, bool HttpEnabled, int Port, List<VirtualHost> VirtualHosts);

    /// <summary>A certificate or signing request: its PEM and that of its private key.</summary>
    private record Stored(int Handle, string Pem, string Key);

    /// <summary>Subject and dates of a certificate or signing request to create.</summary>
    private record Subject(string CommonName, string CountryName, string StateName, string LocalityName, string OrganizationName,
        string OrganizationalUnitName, string SubjectAltName, DateTime NotBefore, DateTime NotAfter);

    private record SignedCertificate(string Certificate);

    private class Settings
    {
        public SystemServer SystemServer { get; set; }
        public List<ApplicationServer> ApplicationServers { get; set; }
        public bool CanRestartApplicationWebServer { get; set; }
        public List<Stored> Certificates { get; set; }
        public List<Stored> SigningRequests { get; set; }
    }

    private static readonly Settings State = Program.LoadData<Settings>("webservers.json");

    private static int _lastHandle = State.Certificates.Concat(State.SigningRequests).Select(s => s.Handle).DefaultIfEmpty(0).Max();

    /// <summary>The Listen port of the application web server in use.</summary>
    public static int AppServerPort
    {
        get
        {
            lock (State)
            {
                return State.ApplicationServers.Where(s => s.Installed).OrderByDescending(s => s.Running).First().Port;
            }
        }
    }

    /// <summary>
    /// The System web server is the one serving the page; Device:AppServerPort, where set, replaces the
    /// application web servers' Listen port of the data file.
    /// </summary>
    public static void Configure(IConfiguration configuration)
    {
        lock (State)
        {
            State.SystemServer = State.SystemServer with { Port = configuration.GetValue("Device:PagePort", State.SystemServer.Port) };
            State.ApplicationServers = State.ApplicationServers.Select(s => s with { Port = configuration.GetValue("Device:AppServerPort", s.Port) }).ToList();
        }
    }

    public static void Map(WebApplication app)
    {

        // Read by the app itself (WebServiceManager), in its formats.
        app.MapGet("/LVWSSysAdmin/WebServers", () =>
        {
            lock (State)
            {
                return Results.Json(State.ApplicationServers.Where(s => s.Installed).Select(s => s.Running ? s.Name + "+" : s.Name).ToList());
            }
        });
        app.MapGet("/LVWSSysAdmin/WebServers/{name}/IsEnabled", (string name) =>
            WithServer(name, s => Results.Text(s.Enabled ? "true" : "false")));
        app.MapGet("/LVWSSysAdmin/WebServers/{name}/Config", (string name) =>
            WithServer(name, s => Results.Text(ConfigXml(s).ToString(), "application/xml")));

        // Read and written by the WebServers stand-in.
        app.MapGet("/niwebserver/config", () =>
        {
            lock (State)
            {
                return Results.Json(new
                {
                    State.SystemServer,
                    State.ApplicationServers,
                    State.CanRestartApplicationWebServer,
                    Certificates = State.Certificates.Select(DescribeCertificate).ToList(),
                    SigningRequests = State.SigningRequests.Select(DescribeSigningRequest).ToList(),
                });
            }
        });
        app.MapPost("/niwebserver/system", (SystemServer settings, HttpContext context) =>
        {
            if (!AuthEndpoints.HasPermission(context, "WIFConfigureAppServer"))
                return Forbidden("WIFConfigureAppServer");

            lock (State)
            {
                var saved = settings with { SslServiceEnabled = State.SystemServer.SslServiceEnabled };
                var changed = saved != State.SystemServer;
                State.SystemServer = saved;
                return Results.Json(new { restartRequired = changed });
            }
        });
        // A running server must restart for changes to take effect.
        app.MapPost("/niwebserver/application/{name}", (string name, ApplicationServer settings, HttpContext context) =>
        {
            if (!AuthEndpoints.HasPermission(context, "WIFConfigureAppServer"))
                return Forbidden("WIFConfigureAppServer");

            lock (State)
            {
                var index = State.ApplicationServers.FindIndex(s => s.Installed && s.Name == name);
                if (index < 0)
                    return Results.Text($"No application web server {name} is installed.", statusCode: StatusCodes.Status404NotFound);

                var old = State.ApplicationServers[index];
                var saved = old with { Enabled = settings.Enabled, HttpEnabled = settings.HttpEnabled, Port = settings.Port, VirtualHosts = settings.VirtualHosts };
                State.ApplicationServers[index] = saved;
                return Results.Json(new { restartRequired = old.Running && JsonSerializer.Serialize(saved) != JsonSerializer.Serialize(old) });
            }
        });
        // The chosen server is set to start, the other not.
        app.MapPost("/niwebserver/toggle/{name}", (string name) =>
        {
            lock (State)
            {
                if (!State.ApplicationServers.Any(s => s.Installed && s.Name == name))
                    return Results.Text($"No application web server {name} is installed.", statusCode: StatusCodes.Status404NotFound);

                State.ApplicationServers = State.ApplicationServers.Select(s => s with { Running = s.Installed && s.Name == name }).ToList();
                return Results.NoContent();
            }
        });
        // The settings are live already; ports bound at start stay bound until the stand-in itself restarts.
        app.MapPost("/niwebserver/restart", (HttpContext context) =>
            AuthEndpoints.HasPermission(context, "Reboot") ? Results.NoContent() : Forbidden("Reboot"));

        app.MapPost("/niwebserver/certificates", (Subject subject, HttpContext context) => ModifyCertificates(context, () =>
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            using var certificate = NewRequest(subject, key).CreateSelfSigned(subject.NotBefore, subject.NotAfter);
            var stored = new Stored(++_lastHandle, certificate.ExportCertificatePem(), key.ExportPkcs8PrivateKeyPem());
            State.Certificates.Add(stored);
            return Results.Json(DescribeCertificate(stored));
        }));
        app.MapPost("/niwebserver/signingrequests", (Subject subject, HttpContext context) => ModifyCertificates(context, () =>
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var stored = new Stored(++_lastHandle, NewRequest(subject, key).CreateSigningRequestPem(), key.ExportPkcs8PrivateKeyPem());
            State.SigningRequests.Add(stored);
            return Results.Json(DescribeSigningRequest(stored));
        }));
        // The signed certificate takes the request's handle and key.
        app.MapPost("/niwebserver/signingrequests/{handle:int}/certificate", (int handle, SignedCertificate body, HttpContext context) => ModifyCertificates(context, () =>
        {
            var request = State.SigningRequests.Find(r => r.Handle == handle);
            if (request == null)
                return Results.Text($"There is no signing request {handle}.", statusCode: StatusCodes.Status404NotFound);

            using var certificate = X509Certificate2.CreateFromPem(body.Certificate);
            using var key = ECDsa.Create();
            key.ImportFromPem(request.Key);
            if (!certificate.PublicKey.ExportSubjectPublicKeyInfo().AsSpan().SequenceEqual(key.ExportSubjectPublicKeyInfo()))
                return Results.Text("The certificate does not match the key of the signing request.", statusCode: StatusCodes.Status400BadRequest);

            var stored = new Stored(handle, certificate.ExportCertificatePem(), request.Key);
            State.SigningRequests.Remove(request);
            State.Certificates.Add(stored);
            return Results.Json(DescribeCertificate(stored));
        }));
        app.MapDelete("/niwebserver/certificates/{handle:int}", (int handle, HttpContext context) => ModifyCertificates(context, () =>
            State.Certificates.RemoveAll(c => c.Handle == handle) > 0
                ? Results.NoContent()
                : Results.Text($"There is no certificate {handle}.", statusCode: StatusCodes.Status404NotFound)));
        app.MapDelete("/niwebserver/signingrequests/{handle:int}", (int handle, HttpContext context) => ModifyCertificates(context, () =>
            State.SigningRequests.RemoveAll(c => c.Handle == handle) > 0
                ? Results.NoContent()
                : Results.Text($"There is no signing request {handle}.", statusCode: StatusCodes.Status404NotFound)));
    }

    private static IResult Forbidden(string permission)
    {
        return Results.Text($"This needs the {permission} permission.", statusCode: StatusCodes.Status403Forbidden);
    }

    private static IResult WithServer(string name, Func<ApplicationServer, IResult> answer)
    {
        lock (State)
        {
            var server = State.ApplicationServers.FirstOrDefault(s => s.Installed && s.Name == name);
            return server == null ? Results.NotFound() : answer(server);
        }
    }

    /// <summary>Runs a change to the certificates under the SSLAdminModifyCerts permission; bad input is a 400 with the reason.</summary>
    private static IResult ModifyCertificates(HttpContext context, Func<IResult> change)
    {
        if (!AuthEndpoints.HasPermission(context, "SSLAdminModifyCerts"))
            return Forbidden("SSLAdminModifyCerts");

        lock (State)
        {
            try
            {
                return change();
            }
            catch (Exception e) when (e is ArgumentException || e is CryptographicException)
            {
                return Results.Text(e.Message, statusCode: StatusCodes.Status400BadRequest);
            }
        }
    }

    /// <summary>Listen: the HTTP port, Enabled when HTTP is on. Each virtual host: its address, HostPort and SSL state.</summary>
    private static XElement ConfigXml(ApplicationServer server)
    {
        return new XElement("WebServerConfig",
            new XElement("GlobalDirectives",
                new XElement("Ports",
                    new XElement("Listen", new XAttribute("Enabled", server.HttpEnabled), server.Port))),
            server.VirtualHosts.Select(h => new XElement("VirtualHost",
                new XAttribute("Name", h.Name),
                new XAttribute("HostAddress", h.ListenOnAllInterfaces ? "*" : h.Ip ?? string.Empty),
                new XAttribute("HostPort", h.Port),
                new XElement("SSL",
                    new XAttribute("Enabled", h.SslEnabled),
                    new XAttribute("Certificate", h.Certificate < 0 ? string.Empty : CertificatePath(h.Certificate))))));
    }

    private static string CertificatePath(int handle) => $"certificates/{handle}.crt";

    /// <summary>A server certificate request on a P-256 key: the subject's non-empty parts, key usage for TLS servers and the
    /// alternative names (comma-separated host names and IP addresses).</summary>
    private static CertificateRequest NewRequest(Subject subject, ECDsa key)
    {
        // The builder encodes the parts last-added first, so this gives the usual C, ST, L, O, OU, CN.
        var name = new X500DistinguishedNameBuilder();
        AddIfGiven(subject.CommonName, name.AddCommonName);
        AddIfGiven(subject.OrganizationalUnitName, name.AddOrganizationalUnitName);
        AddIfGiven(subject.OrganizationName, name.AddOrganizationName);
        AddIfGiven(subject.LocalityName, name.AddLocalityName);
        AddIfGiven(subject.StateName, name.AddStateOrProvinceName);
        AddIfGiven(subject.CountryName, name.AddCountryOrRegion);

        var request = new CertificateRequest(name.Build(), key, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));

        var altNames = (subject.SubjectAltName ?? string.Empty).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (altNames.Length > 0)
        {
            var builder = new SubjectAlternativeNameBuilder();
            foreach (var altName in altNames)
            {
                if (IPAddress.TryParse(altName, out var address))
                    builder.AddIpAddress(address);
                else
                    builder.AddDnsName(altName);
            }
            request.CertificateExtensions.Add(builder.Build());
        }
        return request;
    }

    private static void AddIfGiven(string value, Action<string> add)
    {
        if (!string.IsNullOrWhiteSpace(value))
            add(value.Trim());
    }

    private static Dictionary<string, object> DescribeCertificate(Stored stored)
    {
        using var certificate = X509Certificate2.CreateFromPem(stored.Pem);
        var description = DescribeSubject(certificate.SubjectName, certificate.Extensions);
        description["handleNumber"] = stored.Handle;
        description["certificatePath"] = CertificatePath(stored.Handle);
        description["keyUsage"] = certificate.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault()?.KeyUsages.ToString() ?? string.Empty;
        description["serialNumber"] = certificate.SerialNumber;
        description["notBefore"] = certificate.NotBefore.ToUniversalTime();
        description["notAfter"] = certificate.NotAfter.ToUniversalTime();
        description["certificateText"] = stored.Pem;
        return description;
    }

    private static Dictionary<string, object> DescribeSigningRequest(Stored stored)
    {
        // The device made the request itself, so its requested extensions (the alternative names) are safe to read.
        var request = CertificateRequest.LoadSigningRequestPem(stored.Pem, HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions);
        var description = DescribeSubject(request.SubjectName, request.CertificateExtensions);
        description["handleNumber"] = stored.Handle;
        description["filename"] = $"certificates/{stored.Handle}.csr";
        description["csrText"] = stored.Pem;
        return description;
    }

    private static Dictionary<string, object> DescribeSubject(X500DistinguishedName name, IEnumerable<X509Extension> extensions)
    {
        string Part(string oid) => string.Join(", ", name.EnumerateRelativeDistinguishedNames()
            .Where(n => !n.HasMultipleElements && n.GetSingleElementType().Value == oid)
            .Select(n => n.GetSingleElementValue()));

        var altNames = extensions.Where(e => e.Oid?.Value == "2.5.29.17").Select(e => new X509SubjectAlternativeNameExtension(e.RawData)).FirstOrDefault();
        return new Dictionary<string, object>
        {
            ["commonName"] = Part("2.5.4.3"),
            ["countryName"] = Part("2.5.4.6"),
            ["stateName"] = Part("2.5.4.8"),
            ["localityName"] = Part("2.5.4.7"),
            ["organizationName"] = Part("2.5.4.10"),
            ["organizationalUnitName"] = Part("2.5.4.11"),
            ["subjectAltName"] = altNames == null ? string.Empty
                : string.Join(", ", altNames.EnumerateDnsNames().Concat(altNames.EnumerateIPAddresses().Select(a => a.ToString()))),
        };
    }
}
