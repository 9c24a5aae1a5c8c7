/*
 * Describes one application server that hosts web services: its name, an optional authenticator
 * and API key for addressing and signing requests, and its SSL settings.
 */
using NationalInstruments.Security.Authentication.Client;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    public class ApplicationServer
    {
        public static readonly ApplicationServer Empty = new ApplicationServer("Empty");

        public ApplicationServer(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public NIAuthenticator? Authenticator { get; set; }
        public WSAPIKey? WSAPIKey { get; set; }
        public bool IsSSLAvailable { get; set; }
        public int SSLPort { get; set; }
        /// <summary>
        /// True only when Name exactly equals the manager's 64-bit server name, using an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public bool Is64Bit => Name.Equals(WebServiceManager.AppServer64bitName);
    }
}
