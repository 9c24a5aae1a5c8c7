using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary> Represents the job state. </summary>
    public enum JobState
    {
        /// <summary> The job has not been set. </summary>
        [XmlEnum( Name = "0" )]
        NotSet = 0,
        /// <summary> The job has not been submitted. </summary>
        [XmlEnum( Name = "1" )]
        NotSubmitted = 1,
        /// <summary> The job is queued. </summary>
        [XmlEnum( Name = "2" )]
        Queued = 2,
        /// <summary> The job is running. </summary>
        [XmlEnum( Name = "3" )]
        Running = 3,
        /// <summary> The job is finished. </summary>
        [XmlEnum( Name = "4" )]
        Finished = 4,
        /// <summary> The job was canceled. </summary>
        [XmlEnum( Name = "5" )]
        Canceled = 5,
        /// <summary> The job was aborted due to an error. </summary>
        [XmlEnum( Name = "6" )]
        AbortedError = 6,
        /// <summary> The maximum count of job status. </summary>
        [XmlEnum( Name = "8" )]
        MaxCount = 8,
    }
} //NationalInstruments.WebConfiguration.Model.CompileFarm
