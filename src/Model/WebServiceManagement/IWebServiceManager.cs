using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    /// <summary>
    /// Provides all functionality for retreiving web services and assigning their statuses.
    /// </summary>
    public interface IWebServiceManager
    {
        /// <summary>
        /// Gets the web services.
        /// </summary>
        IReadOnlyList<WebService> WebServices { get; }

        /// <summary>
        /// Gets whether the Application Web Server is installed.
        /// </summary>
        bool IsApplicationWebServerInstalled { get; }

        /// <summary>
        /// Gets whether the underlying targetMachine we are communicating with is accessed via a remote desktop connection.
        /// </summary>
        bool IsRemoteDesktopConnection { get; }

        /// <summary>
        /// Connects to the Nimbus service.
        /// </summary>
        /// <exception cref="FailedToFindWebServicesException">When the services cannot be located after a successful connection.</exception>
        Task ConnectAsync();

        /// <summary>
        /// Gets whether the connection is SSL capable.
        /// </summary>
        bool IsCommunicatingOverSsl { get; }

        /// <summary>
        /// Undeploys the specified web services.
        /// </summary>
        /// <param name="webServices">The web services to undeploy.</param>
        Task UndeployWebServicesAsync(IEnumerable<WebService> webServices);
    }
}
