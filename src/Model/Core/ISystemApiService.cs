using NationalInstruments.Internal.SystemApi;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Provides methods to execute the system configuration API.
    /// </summary>
    /// <remarks>
    /// The system configuration service provides access to the information displayed on the system details page of NI MAX (Network Settings, Remote Systems, Software).
    /// It can search for all registered value and modification providers, or specific target by their URI.
    /// A valid URI for a target is namespace://targetclass/target-name. The supported namespaces are net (NI-OS device), usb and serial (NI CompactRIO devices).
    /// </remarks>
    public interface ISystemApiService
    {
        /// <summary>
        /// Gets the device ip address or hostname.
        /// </summary>
        string TargetAddress { get; }

        /// <summary>
        /// Returns all registered property bags that match a filter.
        /// </summary>
        /// <param name="targetUri">Specifies the target system which providers to enumerate. Example of a user generated URI in NI-OS is "net://LabView/Hostname-{computer-name-goes-here}". If no parameters are passed, all providers on the server will be scanned.</param>
        /// <param name="mode">Specifies how to search for the property bag.</param>
        /// <param name="filter">Specifies the search criteria used to filter the returned sequence.</param>
        /// <returns>A sequence containing all registered property bags matching the search criteria.</returns>
        Task<IReadOnlyList<PropertyBag>> SearchForItemsAndPropertiesFilteredAsync(string targetUri, FilterMode mode, PropertyBag filter);

        /// <summary>
        /// Returns all registered property bags that match a filter.
        /// </summary>
        /// <param name="targetUri">Specifies the target system which providers to enumerate. Example of a user generated URI in NI-OS is "net://LabView/Hostname-{computer-name-goes-here}". If no parameters are passed, all providers on the server will be scanned.</param>
        /// <returns>A sequence containing all registered property bags matching the search criteria.</returns>
        Task<IReadOnlyList<PropertyBag>> SearchForItemsAndPropertiesAsync(string targetUri);
    }
}
