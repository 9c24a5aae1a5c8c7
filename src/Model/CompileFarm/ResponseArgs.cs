using System.Collections.Generic;
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// Root of every farm reply; each endpoint fills only the members that apply to it, and the
    /// rest keep their defaults.
    /// </summary>
    [XmlRoot("Response")]
    public class ResponseArgs
    {
        /// <summary>
        /// The result of the request.
        /// </summary>
        public FarmResult Result { get; set; }

        /// <summary>
        /// The filename of where the NetException was generated, for debugging only.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The line number of where the NetException was generated, for debugging only.
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// The reason for getting a bad result.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// The ID corresponding to the session that was opened by the client.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// The ID corresponding to the worker that is connected.
        /// </summary>
        public string WorkerId { get; set; }

        /// <summary>
        /// The ID corresponding to a compiling job.
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// The ID corresponding to the user of the client.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Some properties can be set separately from jobs/workers/clients, e.g. if the compile farm
        /// service allows connections from outside localhost. This returns the result of reading
        /// the associated property.
        /// </summary>
        public string PropertyValue { get; set; }

        /// <summary>
        /// List of all the session ids to cancel or revert to running jobs.
        /// </summary>
        [XmlElement("SessionIds")]
        public List<string> SessionIds { get; set; } = new List<string>();

        /// <summary>
        /// List of all the worker ids to cancel or revert to running jobs.
        /// </summary>
        [XmlElement("WorkerIds")]
        public List<string> WorkerIds { get; set; } = new List<string>();

        /// <summary>
        /// List of all the job ids to cancel or revert to running jobs.
        /// </summary>
        [XmlElement("JobIds")]
        public List<string> JobIds { get; set; } = new List<string>();

        /// <summary>
        /// List of all the user ids to cancel or revert to running jobs.
        /// </summary>
        [XmlElement("UserIds")]
        public List<string> UserIds { get; set; } = new List<string>();

        /// <summary>
        /// Wrapped lists: one container element holding one element per item. An absent container
        /// leaves the empty list from the initializer.
        /// </summary>
        [XmlArray("Sessions")]
        [XmlArrayItem("Session")]
        public List<Session> Sessions { get; set; } = new List<Session>();

        [XmlArray("Workers")]
        [XmlArrayItem("Worker")]
        public List<Worker> Workers { get; set; } = new List<Worker>();

        [XmlArray("Jobs")]
        [XmlArrayItem("Job")]
        public List<Job> Jobs { get; set; } = new List<Job>();

        /// <summary>
        /// Compile worker capabilities.
        /// </summary>
        [XmlArray("Capabilities")]
        [XmlArrayItem("Capability")]
        public List<Capability> Capabilities { get; set; } = new List<Capability>();

        /// <summary>
        /// Users of the client.
        /// </summary>
        [XmlArray("Users")]
        [XmlArrayItem("User")]
        public List<User> Users { get; set; } = new List<User>();

        /// <summary>
        /// Checks if the Farm Result refers to an incorrect association with the response.
        /// If an association is invalid, a <see cref="CompileFarmException"/> will be thrown.
        /// </summary>
        /// <param name="isConnected">True if the session is connected to a CompileFarm service.</param>
        public void VerifyFarmResult(bool isConnected)
        {
            // Accepted results are ok, InvalidJobId, and InvalidSessionId when no session is open;
            // every other result throws.
            if (Result == FarmResult.Success
                || Result == FarmResult.InvalidJobId
                || (Result == FarmResult.InvalidSessionId && !isConnected))
            {
                // We currently always return a valid session as there is no authentication for the service.
                // Some values may be invalid - e.g. when querying the local service via a non-local connection, we'll always
                // get back an invalid session ID, but that doesn't mean that the service is unavailable.
                return;
            }

            throw new CompileFarmException(this);
        }
    }
}
