/*
 * Reads and writes browser cookies for the authentication client by calling page JavaScript
 * functions through the JS interop runtime. Both methods hand back the runtime's pending ValueTask
 * without awaiting it.
 */
using Microsoft.JSInterop;
using NationalInstruments.Security.Authentication.Client;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    public class JavaScriptDocumentCookieAccess : CookieAccess
    {
        #region Fields

        /// <summary>
        /// The page script must define global functions with these names; if one is missing, the
        /// call fails with a JS interop exception.
        /// </summary>
        private const string JavaScriptGetDocumentCookieMethodName = "getDocumentCookie";
        private const string JavaScriptSetDocumentCookieMethodName = "setDocumentCookie";
        private readonly IJSRuntime _javaScriptRuntime;

        #endregion

        #region Initialization

        public JavaScriptDocumentCookieAccess(IJSRuntime jSRuntime)
        {
            _javaScriptRuntime = jSRuntime;
        }

        #endregion

        public override ValueTask<string> GetCookieValueAsync(string cookieName)
        {
            return _javaScriptRuntime.InvokeAsync<string>(JavaScriptGetDocumentCookieMethodName, cookieName);
        }

        public override ValueTask SetCookieValueAsync(string cookieName, string? cookieValue)
        {
            // A null value is sent as an empty string, so the script never receives null.
            return _javaScriptRuntime.InvokeVoidAsync(JavaScriptSetDocumentCookieMethodName, cookieName, cookieValue ?? string.Empty);
        }
    }
}
