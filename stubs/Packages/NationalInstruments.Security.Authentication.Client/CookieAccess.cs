// Stands in for CookieAccess of the NI authentication client package: the page's cookies, through which
// NIAuthenticator keeps its session id (the app derives JavaScriptDocumentCookieAccess from it).
using System.Threading.Tasks;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>Reads and writes the cookies of the page.</summary>
    public abstract class CookieAccess
    {
        /// <summary>The cookie's value, or null or empty when it is not set.</summary>
        public abstract ValueTask<string> GetCookieValueAsync(string cookieName);

        /// <summary>Sets the cookie for the whole host (path /); an empty value clears it.</summary>
        public abstract ValueTask SetCookieValueAsync(string cookieName, string cookieValue);
    }
}
