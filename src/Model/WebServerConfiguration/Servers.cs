using System;

namespace NationalInstruments.WebConfiguration.Model.WebServerConfiguration
{
    /// <summary>
    /// Identifies the web servers.
    /// </summary>
    [Flags]
    public enum Servers
    {
        /// <summary>
        /// No web server.
        /// </summary>
        None = 0,

        /// <summary>
        /// The System Web Server.
        /// </summary>
        System = 1,

        /// <summary>
        /// The Application Web Server.
        /// </summary>
        Application = 2,
    }
}
