// Stands in for the device's NI authentication service (sessions, permissions, the auth database) and for its
// web-services API key (/LVWSSysAdmin/WSAPIKey), on both ports. JSON under /NIAuth/; the session id rides in
// the NIAuthSession cookie, which NIAuthenticator (stubs/Packages) also keeps through the page's cookies.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using NationalInstruments.Security.Authentication.Client;

namespace Device;

public static class AuthEndpoints
{
    private const string SessionCookie = "NIAuthSession";
    private static readonly ConcurrentDictionary<string, Session> Sessions = new();
    private static readonly object DatabaseLock = new();
    private static AuthDB2 _database = Program.LoadData<AuthDB2>("auth.json");
    private static ApiKeyState _apiKey = Program.LoadData<ApiKeyState>("apikey.json");
    private static int _changeNumber;

    /// <summary>Whether the session of this request holds the permission.</summary>
    public static bool HasPermission(HttpContext context, string permission) => EffectivePermissions(GetSession(context)?.Username).Contains(permission);

    /// <summary>The device's web-services API key: Base64 access and secret ids.</summary>
    public static (string AccessId, string SecretId) ApiKey => (_apiKey.AccessId, _apiKey.SecretId);

    public static void Map(WebApplication app)
    {
        app.MapPost("/NIAuth/login", (LoginRequest request, HttpContext context) =>
        {
            var user = FindUser(request.Username);
            // A reloaded page no longer knows the password: the session in its cookie vouches for the user.
            var valid = user != null && (request.Password == null
                ? GetSession(context)?.Username == user.Name
                : CheckPassword(user, request.Password));
            return valid ? Results.Json(Open(context, user.Name)) : Results.Unauthorized();
        });
        app.MapPost("/NIAuth/session", (SessionRequest request) =>
            Sessions.TryGetValue(request.Session, out var session) ? Results.Json(Reply(request.Session, session)) : Results.NotFound());
        app.MapPost("/NIAuth/logout", Close);
        app.MapGet("/NIAuth/permissions", (HttpContext context) => EffectivePermissions(GetSession(context)?.Username));
        // The channel of a client that is not logged in: an anonymous session whose key encrypts one exchange.
        app.MapPost("/NIAuth/encryptkey", (HttpContext context) => Open(context, null));
        app.MapPost("/NIAuth/encryptkey/close", Close);

        app.MapGet("/NIAuth/db", (HttpContext context) => HasPermission(context, "GetDB") ? Results.Json(_database) : Results.StatusCode(403));
        app.MapPost("/NIAuth/db", (AuthDB2 database, HttpContext context) =>
        {
            if (!HasPermission(context, "SetDB"))
            {
                return Results.StatusCode(403);
            }
            lock (DatabaseLock)
            {
                foreach (var user in database.Users3.User3)
                {
                    var stored = FindUser(user.Name);
                    if (stored != null && stored.PasswordHash != user.PasswordHash)
                    {
                        user.LastChanged = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    }
                }
                _database = database;
                _changeNumber++;
            }
            return Results.Ok();
        });
        app.MapGet("/NIAuth/users/{name}", (string name, HttpContext context) =>
        {
            if (!HasPermission(context, "GetDB") && !IsSessionUser(context, name))
            {
                return Results.StatusCode(403);
            }
            var user = FindUser(name);
            return user == null ? Results.NotFound() : Results.Json(user);
        });
        app.MapPost("/NIAuth/users", (User3 user, HttpContext context) =>
        {
            if (!HasPermission(context, "SetDB") && !IsSessionUser(context, user.Name))
            {
                return Results.StatusCode(403);
            }
            lock (DatabaseLock)
            {
                var stored = FindUser(user.Name);
                if (stored == null)
                {
                    return Results.NotFound();
                }
                // Only what users may change on their own record: password and comments.
                if (stored.PasswordHash != user.PasswordHash)
                {
                    stored.PasswordHash = user.PasswordHash;
                    stored.DigestAuthHash = user.DigestAuthHash;
                    stored.LastChanged = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
                stored.Comments = user.Comments;
                return Results.Text((++_changeNumber).ToString(CultureInfo.InvariantCulture));
            }
        });

        // The key travels AES-256-CBC encrypted with SHA256(session key), IV first, as WSAPIKey.cs expects.
        app.MapGet("/LVWSSysAdmin/WSAPIKey", (HttpContext context) =>
        {
            var session = GetSession(context);
            if (session == null || !HasPermission(context, "GetWSAPIKey"))
            {
                return Results.StatusCode(403);
            }
            var key = _apiKey;
            var iv = RandomNumberGenerator.GetBytes(16);
            using var aes = CreateAes(session.Key);
            var encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes($"{key.AccessId}:{key.SecretId}:{key.WindowSeconds}"), iv);
            return Results.Bytes([.. iv, .. encrypted], "application/octet-stream");
        });
        app.MapPost("/LVWSSysAdmin/WSAPIKey", async (HttpContext context) =>
        {
            var session = GetSession(context);
            if (session == null || !HasPermission(context, "SetWSAPIKey"))
            {
                return Results.StatusCode(403);
            }
            var form = await context.Request.ReadFormAsync();
            var data = Convert.FromBase64String(form["_d"].ToString().Replace('-', '+').Replace('_', '/'));
            using var aes = CreateAes(session.Key);
            var fields = Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16))).Split(':');
            _apiKey = new ApiKeyState(fields[0], fields[1], (int)double.Parse(fields[2], CultureInfo.InvariantCulture));
            return Results.Ok();
        });
    }

    private static Session GetSession(HttpContext context)
    {
        var id = context.Request.Cookies[SessionCookie];
        return !string.IsNullOrEmpty(id) && Sessions.TryGetValue(id, out var session) ? session : null;
    }

    private static bool IsSessionUser(HttpContext context, string name) => string.Equals(GetSession(context)?.Username, name, StringComparison.OrdinalIgnoreCase);

    /// <summary>A new session with a random id and key; its id goes into the cookie.</summary>
    private static SessionReply Open(HttpContext context, string username)
    {
        var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        var session = new Session(username, RandomNumberGenerator.GetBytes(32));
        Sessions[id] = session;
        context.Response.Cookies.Append(SessionCookie, id);
        return Reply(id, session);
    }

    private static SessionReply Reply(string id, Session session) => new(id, session.Username, session.Key, EffectivePermissions(session.Username));

    private static IResult Close(HttpContext context)
    {
        if (context.Request.Cookies[SessionCookie] is string id)
        {
            Sessions.TryRemove(id, out _);
        }
        context.Response.Cookies.Delete(SessionCookie);
        return Results.Ok();
    }

    /// <summary>The user's permissions, those of the groups holding the user, and everyone's.</summary>
    private static List<string> EffectivePermissions(string username)
    {
        var user = FindUser(username);
        return _database.Groups3.Group3
            .Where(g => g.Name == "everyone" || (user != null && g.Users.User.Contains(user.Name)))
            .SelectMany(g => g.Permissions.Permission)
            .Concat(user?.Permissions?.Permission ?? [])
            .Distinct()
            .ToList();
    }

    private static User3 FindUser(string name) =>
        name == null ? null : _database.Users3.User3.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

    private static bool CheckPassword(User3 user, string password)
    {
        NIAuthenticator.ParsePasswordHash(user.PasswordHash, out var salt, out var iterations, out _);
        return NIAuthenticator.GetPasswordHash(user.Name, password, salt, iterations) == user.PasswordHash;
    }

    private static Aes CreateAes(byte[] sessionKey)
    {
        var aes = Aes.Create();
        aes.Key = SHA256.HashData(sessionKey);
        return aes;
    }

    /// <summary>A session; Username is null for the anonymous one of an encrypt-key channel.</summary>
    private sealed record Session(string Username, byte[] Key);

    private sealed record LoginRequest(string Username, string Password);

    private sealed record SessionRequest(string Session);

    private sealed record SessionReply(string Session, string Username, byte[] Key, List<string> Permissions);

    private sealed record ApiKeyState(string AccessId, string SecretId, int WindowSeconds);
}
