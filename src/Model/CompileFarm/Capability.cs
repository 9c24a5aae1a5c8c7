using System.Collections.Generic;
using System.Net.Http;
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary> Capability class </summary>
    [XmlRoot("Capability")]
    public class Capability
    {
        /// <summary> This is the CapabilityId property </summary>
        public string CapabilityId { get; set; }
        /// <summary> This is the VendorId property </summary>
        public string VendorId { get; set; }
        /// <summary> This is the ProductId property </summary>
        public string ProductId { get; set; }
        /// <summary> This is the CapabilityName property </summary>
        public string CapabilityName { get; set; }

        /// <summary> Get/set the WorkerIds list </summary>
        [XmlArray("WorkerIds"), XmlArrayItem("WorkerId")]
        public List<string> WorkerIds { get; set; } = new List<string>();

        /// <summary> Get/set the JobIds list </summary>
        [XmlArray("JobQueue"), XmlArrayItem("JobId")]
        public List<string> JobIds { get; set; } = new List<string>();
    }
}
