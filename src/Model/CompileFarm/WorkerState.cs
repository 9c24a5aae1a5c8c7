using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// Represents a worker state.
    /// </summary>
    public enum WorkerState
    {
        /// <summary>
        /// Worker is not set.
        /// </summary>
        [XmlEnum(Name = "0")]
        NotSet,
        /// <summary>
        /// Worker is ready to work.
        /// </summary>
        [XmlEnum(Name = "1")]
        ReadyToWork,
        /// <summary>
        /// Worker is currently working.
        /// </summary>
        [XmlEnum(Name = "2")]
        Working,
        /// <summary>
        /// Worker is offline.
        /// </summary>
        [XmlEnum(Name = "3")]
        Offline,
        /// <summary>
        /// Worker requires service.
        /// </summary>
        [XmlEnum(Name = "4")]
        ServiceRequired,
        /// <summary>
        /// Worker is blocked.
        /// </summary>
        [XmlEnum(Name = "5")]
        Blocked,
        /// <summary>
        /// Worker is disabled.
        /// </summary>
        [XmlEnum(Name = "6")]
        Disabled,
        /// <summary>
        /// Maximum count of worker state.
        /// </summary>
        [XmlEnum(Name = "7")]
        MaxCount,
    }
}
