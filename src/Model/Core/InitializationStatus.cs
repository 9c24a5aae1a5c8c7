namespace NationalInstruments.WebConfiguration.Model.Core
{
    /// <summary>Current state of service. </summary>
    public enum InitializationStatus
    {
        /// <summary>
        /// The state is none. Not used for now.
        /// </summary>
        None,

        /// <summary> The service has not yet been opened. </summary>
        NotInitialized,

        /// <summary> The service has been initialized. </summary>
        Initialized,

        /// <summary> Couldn't open service </summary>
        InitializationFailed,
    }
} // namespace NationalInstruments.WebConfiguration.Model.Core
