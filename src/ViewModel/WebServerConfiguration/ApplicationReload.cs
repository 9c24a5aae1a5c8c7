/*
 * Sends the browser to the current page address, rewritten for the enabled protocols, with a full
 * reload instead of client-side routing.
 */
using Microsoft.AspNetCore.Components;
using System;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    public class ApplicationReload
    {
        private readonly NavigationManager _navigationManager;

        public ApplicationReload(NavigationManager navigationManager)
        {
            _navigationManager = navigationManager;
        }

        public virtual void ReloadWithSettings(bool httpEnabled, bool sslEnabled, int httpPort, int sslPort)
        {
            var uri = new UriBuilder(_navigationManager.Uri);

            string schemeToUse;
            if (httpEnabled)
                schemeToUse = sslEnabled ? uri.Scheme : Uri.UriSchemeHttp;
            else
            {
                if (!sslEnabled)
                    throw new InvalidOperationException("HTTP and SSL (HTTPS) should never both be disabled.");

                schemeToUse = Uri.UriSchemeHttps;
            }

            uri.Scheme = schemeToUse;
            uri.Port = schemeToUse == Uri.UriSchemeHttp ? httpPort : sslPort;

            _navigationManager.NavigateTo(uri.Uri.AbsoluteUri, true);
        }
    }
}
