// Stands in for NIAuthenticator of the NI authentication client package: logs in to the device's auth
// service, keeps the session (its id in a cookie shared by the host's ports, its key and permissions here)
// and hashes passwords (PBKDF2-SHA256 from BouncyCastle, which runs in the browser).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>A session with the authentication service of one web server.</summary>
    public sealed class NIAuthenticator
    {
        /// <summary>The cookie holding the session id; the device reads it from every request.</summary>
        private const string SessionCookieName = "NIAuthSession";
        private const int DefaultIterations = 1000;
        private CookieAccess _cookieAccess;

        public NIAuthenticator(Uri host, CookieAccess cookieAccess)
        {
            Host = host;
            _cookieAccess = cookieAccess;
        }

        /// <summary>The authenticator of the server that served the page.</summary>
        public static NIAuthenticator Instance { get; private set; }

        /// <summary>Creates <see cref="Instance"/>; it gets its cookie access in InitializeAsync.</summary>
        public static void CreateInstance(Uri host)
        {
            Instance = new NIAuthenticator(host, null);
        }

        public Uri Host { get; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool LoggedIn { get; private set; }

        /// <summary>The random key the server made for the session at login.</summary>
        public byte[] Key { get; private set; }

        public IEnumerable<Permission> Permissions { get; private set; } = Array.Empty<Permission>();

        /// <summary>
        /// Takes up the session kept in the cookie, so a reloaded page stays logged in, or else
        /// loads the permissions of an anonymous session.
        /// </summary>
        public async ValueTask InitializeAsync(CookieAccess cookieAccess)
        {
            _cookieAccess = cookieAccess;
            using var client = new HttpClient();
            var session = await GetSessionCookieAsync();
            if (!string.IsNullOrEmpty(session))
            {
                using var response = await client.PostAsJsonAsync(Url("NIAuth/session"), new SessionRequest(session));
                if (response.IsSuccessStatusCode)
                {
                    Accept(await response.Content.ReadFromJsonAsync<SessionReply>());
                    return;
                }
                // The server no longer knows the session.
                await SetSessionCookieAsync(null);
            }
            LoggedIn = false;
            Key = null;
            await UpdatePermissionsAsync(client);
        }

        /// <summary>Logs in with Username and Password; false when the server refuses them.</summary>
        public async Task<bool> LoginAsync(HttpClient client)
        {
            using var response = await client.PostAsJsonAsync(Url("NIAuth/login"), new LoginRequest(Username, Password));
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return false;
            }
            response.EnsureSuccessStatusCode();
            var reply = await response.Content.ReadFromJsonAsync<SessionReply>();
            Accept(reply);
            await SetSessionCookieAsync(reply.Session);
            return true;
        }

        public async Task LogoutAsync(HttpClient client)
        {
            using (var response = await client.PostAsync(Url("NIAuth/logout"), null))
            {
                response.EnsureSuccessStatusCode();
            }
            LoggedIn = false;
            Key = null;
            await SetSessionCookieAsync(null);
            await UpdatePermissionsAsync(client);
        }

        /// <summary>Loads the permissions of the session in the cookie (the everyone group's when anonymous).</summary>
        public async Task UpdatePermissionsAsync(HttpClient client)
        {
            var names = await client.GetFromJsonAsync<string[]>(Url("NIAuth/permissions"));
            Permissions = names.Select(name => new Permission(name)).ToArray();
        }

        /// <summary>
        /// Lets a login replace the session cookie until the result is disposed, which puts the
        /// earlier session back (another port's login must not end the page's session).
        /// </summary>
        public async Task<IAsyncDisposable> ScopeSessionAsync()
        {
            return new SessionScope(this, await GetSessionCookieAsync());
        }

        /// <summary>
        /// Opens an anonymous session whose key the server shares for one exchange; its id goes
        /// into the session cookie until CloseEncryptKeyAsync.
        /// </summary>
        public async Task<byte[]> OpenEncryptKeyAsync(HttpClient client)
        {
            using var response = await client.PostAsync(Url("NIAuth/encryptkey"), null);
            response.EnsureSuccessStatusCode();
            var reply = await response.Content.ReadFromJsonAsync<SessionReply>();
            await SetSessionCookieAsync(reply.Session);
            return reply.Key;
        }

        public async Task CloseEncryptKeyAsync(HttpClient client)
        {
            using (var response = await client.PostAsync(Url("NIAuth/encryptkey/close"), null))
            {
                response.EnsureSuccessStatusCode();
            }
            await SetSessionCookieAsync(null);
        }

        /// <summary>A stored password hash with a fresh salt and the default iteration count.</summary>
        public static string GetPasswordHash(string username, string password)
        {
            return GetPasswordHash(username, password, RandomNumberGenerator.GetBytes(16), DefaultIterations);
        }

        /// <summary>"iterations:salt:hash" (Base64), hash = PBKDF2-SHA256 of "username:password".</summary>
        public static string GetPasswordHash(string username, string password, byte[] salt, int iterations)
        {
            var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
            generator.Init(Encoding.UTF8.GetBytes(username + ":" + password), salt, iterations);
            var hash = ((KeyParameter)generator.GenerateDerivedMacParameters(256)).GetKey();
            return string.Join(":", iterations.ToString(CultureInfo.InvariantCulture), Convert.ToBase64String(salt), Convert.ToBase64String(hash));
        }

        public static void ParsePasswordHash(string passwordHash, out byte[] salt, out int iterations, out byte[] hash)
        {
            var parts = passwordHash.Split(':');
            iterations = int.Parse(parts[0], CultureInfo.InvariantCulture);
            salt = Convert.FromBase64String(parts[1]);
            hash = Convert.FromBase64String(parts[2]);
        }

        /// <summary>An absolute URL on this authenticator's server.</summary>
        internal Uri Url(string path) => new Uri(new Uri(Host.GetLeftPart(UriPartial.Authority)), path);

        private void Accept(SessionReply reply)
        {
            LoggedIn = reply.Username != null;
            if (LoggedIn)
            {
                Username = reply.Username;
            }
            Key = reply.Key;
            Permissions = reply.Permissions.Select(name => new Permission(name)).ToArray();
        }

        private async ValueTask<string> GetSessionCookieAsync()
        {
            return _cookieAccess == null ? null : await _cookieAccess.GetCookieValueAsync(SessionCookieName);
        }

        private async ValueTask SetSessionCookieAsync(string session)
        {
            if (_cookieAccess != null)
            {
                await _cookieAccess.SetCookieValueAsync(SessionCookieName, session ?? string.Empty);
            }
        }

        private sealed record LoginRequest(string Username, string Password);

        private sealed record SessionRequest(string Session);

        /// <summary>A session: its id, its user (null when anonymous), key and permissions.</summary>
        private sealed record SessionReply(string Session, string Username, byte[] Key, string[] Permissions);

        private sealed class SessionScope : IAsyncDisposable
        {
            private readonly NIAuthenticator _authenticator;
            private readonly string _session;

            public SessionScope(NIAuthenticator authenticator, string session)
            {
                _authenticator = authenticator;
                _session = session;
            }

            public ValueTask DisposeAsync() => _authenticator.SetSessionCookieAsync(_session);
        }
    }
}
