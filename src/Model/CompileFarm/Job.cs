using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// Timestamps stay as strings exactly as the service sends them; nothing here parses them.
    /// </summary>
    [XmlRoot("Job")]
    public class Job
    {
        /// <summary>
        /// The ID of the job.
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// The ID of the user that submitted the job.
        /// </summary>
        public string ClientUserId { get; set; }

        /// <summary>
        /// The session ID of user that submitted the job.
        /// </summary>
        public string ClientSessionId { get; set; }

        /// <summary>
        /// The ID of the compile capability (e.g. LabVIEW FPGA).
        /// </summary>
        public string CapabilityId { get; set; }

        /// <summary>
        /// Optional description of the job.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The ID of the worker that is running the job, if any.
        /// </summary>
        public string WorkerId { get; set; }

        /// <summary>
        /// The relative path to the file containing the data needed to run the job.
        /// </summary>
        public string JobDataFileName { get; set; }

        /// <summary>
        /// The relative path to the file containing the results from the job.
        /// </summary>
        public string JobResultsFileName { get; set; }

        /// <summary>
        /// The current state of the job.
        /// </summary>
        public JobState JobState { get; set; }

        /// <summary>
        /// Status received from the worker, typically containing output/errors written by the
        /// compile worker service.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Timestamp when the job was created.
        /// </summary>
        public string TimeJobCreated { get; set; }

        /// <summary>
        /// Timestamp when the job was put in the queue.
        /// </summary>
        public string TimeJobQueued { get; set; }

        /// <summary>
        /// Timestamp when the job started running.
        /// </summary>
        public string TimeJobRunning { get; set; }

        /// <summary>
        /// Timestamp when the job finished running.
        /// </summary>
        public string TimeJobCompleted { get; set; }
    }
}
