namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    /// <summary>
    /// Identifies the commands used to change the status of a web service.
    /// </summary>
    public enum StatusChangeAction
    {
        /// <summary>
        /// Pauses the web service.
        /// </summary>
        Pause = 0,

        /// <summary>
        /// Resumes the web service.
        /// </summary>
        Resume = 1,

        /// <summary>
        /// Restarts the web service.
        /// </summary>
        Restart = 2,
    }
}
