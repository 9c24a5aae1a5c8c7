namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    /// <summary>
    /// Identifies the possible web service statuses.
    /// </summary>
    public enum WebServiceStatus
    {
        /// <summary>
        /// The web service is running.
        /// </summary>
        Running = 0,

        /// <summary>
        /// The web service is paused.
        /// </summary>
        Paused = 1,

        /// <summary>
        /// The web service has crashed.
        /// </summary>
        Crashed = 2,
    }

    /// <summary>
    /// String constants for Nimbus responses received here.
    /// </summary>
    internal static class WebServiceResponseConstants
    {
        /// <summary>
        /// Raw status words as sent by Nimbus. Matching is against these exact upper-case strings,
        /// so a change in case or spelling would stop a status from being recognized.
        /// </summary>
        internal const string Starting = "STARTING";
        internal const string Started = "STARTED";
        internal const string Installed = "INSTALLED";
        internal const string Stopping = "STOPPING";
        internal const string Stopped = "STOPPED";
        internal const string Crashed = "CRASHED";
    }
}
