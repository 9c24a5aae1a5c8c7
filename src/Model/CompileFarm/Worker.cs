using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// Rows returned by ListWorkers; Description is decoded from base64 like Job.Description.
    /// </summary>
    [XmlRoot("Worker")]
    public class Worker
    {
        /// <summary>
        /// The ID of the worker.
        /// </summary>
        public string WorkerId { get; set; }

        /// <summary>
        /// The ID of the compile capability this worker provides (e.g. LabVIEW FPGA).
        /// </summary>
        public string CapabilityId { get; set; }

        /// <summary>
        /// The session ID that the worker has open with the service.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Key parameters of the worker/build tools it is configured to communicate with/run.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// State of the worker.
        /// </summary>
        public WorkerState WorkerState { get; set; }

        /// <summary>
        /// The ID of the compiling job the worker is currently running.
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// Time, in seconds, that worker will be inactive before being disabled.
        /// Value of -1 means that the worker won't never be disabled
        /// </summary>
        public int InactiveTimeoutDelayInSecs { get; set; }

        /// <summary>
        /// Time, in seconds, that worker will remain disabled before being removed from the client.
        /// Value of -1 means that the worker won't ever be removed from the client.
        /// </summary>
        public int DisabledTimeoutDelayInSecs { get; set; }
    }
}
