using System.Collections.Generic;
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// Rows returned by ListSessions, one per open client or worker session.
    /// </summary>
    [XmlRoot("Session")]
    public class Session
    {
        /// <summary>
        /// The ID of the session.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// The ID of the user that submitted the job.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The host name where the client is running.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// The IP address where the client is running.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// A list of all job IDs created or being run in this session.
        /// </summary>
        [XmlArray("JobIds")]
        [XmlArrayItem("JobId")]
        public List<string> JobIds { get; set; } = new List<string>();

        /// <summary>
        /// A list of all worker IDs created or being run in this session.
        /// </summary>
        [XmlArray("WorkerIds")]
        [XmlArrayItem("WorkerId")]
        public List<string> WorkerIds { get; set; } = new List<string>();
    }
}
