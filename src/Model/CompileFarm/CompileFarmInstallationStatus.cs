namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// Class representing the installation state of a NI Farm Service. This is typically used
    /// to decide if compile worker services should automatically be displayed on certain devices.
    /// </summary>
    public class CompileFarmInstallationStatus
    {
        /// <summary>
        /// True if NI Farm is installed on the device in some capacity and therefore capable of acting
        /// as a compile worker (doesn't imply that the service is online).
        /// </summary>
        public bool IsInstalled { get; set; }

        /// <summary>
        /// True if the device can actively receive IoT commands to install NI Farm.
        /// </summary>
        public bool SupportsInstallation { get; set; }
    }
}
