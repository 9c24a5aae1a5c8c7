using Microsoft.AspNetCore.Components.WebAssembly.Http;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// <see cref="HttpClient"/> used for cross-origin access. Instances of this class send all requests with
    /// credentials that may be required to access the resource.
    /// </summary>
    public class CrossOriginHttpClient : HttpClient
    {
        /// <summary>
        /// The default chain wraps a plain HttpClientHandler in CrossOriginMessageHandler, so every
        /// request is sent with browser credentials included.
        /// </summary>
        internal CrossOriginHttpClient()
            : this(new CrossOriginMessageHandler(new HttpClientHandler())) { }

        /// <summary>
        /// Credentials are added only if the supplied handler chain contains a
        /// CrossOriginMessageHandler; any other handler sends requests unchanged.
        /// </summary>
        internal CrossOriginHttpClient(HttpMessageHandler messageHandler)
            : base(messageHandler)
        { }
    }

    internal class CrossOriginMessageHandler : DelegatingHandler
    {
        public CrossOriginMessageHandler(HttpMessageHandler innerHandler)
        {
            // InnerHandler must be set before the first send, or DelegatingHandler.SendAsync
            // throws.
            InnerHandler = innerHandler;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Ensure requests are sent with any required credentials
            // See https://developer.mozilla.org/en-US/docs/Web/HTTP/CORS#Requests_with_credentials
            request.SetBrowserRequestCredentials(BrowserRequestCredentials.Include);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
