using NationalInstruments.WebConfiguration.Model.CompileFarm;
using System;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>
    /// Provides the device information.
    /// </summary>
    public interface IDeviceInformationService
    {
        /// <summary>
        /// Gets the device ip address or hostname.
        /// </summary>
        string TargetAddress { get; }

        /// <summary>
        /// Gets the device hostname.
        /// </summary>
        string Hostname { get; }

        /// <summary>
        /// Gets the device comment.
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Gets the device class.
        /// </summary>
        string DeviceClass { get; }

        /// <summary>
        /// Gets the device serial number.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the device model number.
        /// </summary>
        uint ModelNumber { get; }

        /// <summary>
        /// Gets the device system state.
        /// </summary>
        string SystemState { get; }

        /// <summary>
        /// Gets the device ip address.
        /// </summary>
        string IPAddress { get; }

        /// <summary>
        /// Gets the current initialization state of the service. 
        /// </summary>
        InitializationStatus ServiceState { get; }

        /// <summary>
        /// Gets the device operating system architecture.
        /// </summary>
        string OperatingSystemArchitecture { get; }

        /// <summary>
        /// Gets the device operating system description.
        /// </summary>
        string OperatingSystemDescription { get; }

        /// <summary>
        /// Gets whether we are running on a Windows machine, otherwise it's probably Linux.
        /// </summary>
        bool IsOperatingSystemWindows { get; }

        /// <summary>
        /// Gets whether the server is in debug mode and should show incomplete features in the ui.
        /// </summary>
        bool ShowIncompleteFeatures { get; }

        /// <summary>
        /// Gets whether Web Services pages should be hidden.
        /// </summary>
        bool HideWebServicesPages { get; }

        /// <summary>
        /// Gets whether Web Server pages should be hidden.
        /// </summary>
        bool HideWebServerPages { get; }

        /// <summary>
        /// Gets the status of nifarm installation.
        /// </summary>
        CompileFarmInstallationStatus CompileFarmInstallationStatus { get; }

        /// <summary>
        /// Initializes this service instance.
        /// </summary>
        /// <returns>A task that represents the asynchronous initialize operation.</returns>
        Task InitializeAsync();

        /// <summary>
        /// Raised when the service state has changed.
        /// </summary>
        event EventHandler ServiceStateChanged;
    }
}
