// Stands in for OpenCsr of the NI WebServerConfiguration package: an open certificate signing request on the
// device, or the subject of one to create.
using System.Text.Json.Serialization;

namespace NationalInstruments.WebServerConfiguration
{
    public class OpenCsr
    {
        [JsonInclude]
        public int HandleNumber { get; internal set; }

        [JsonInclude]
        public string Filename { get; internal set; }

        public string CommonName { get; set; }
        public string CountryName { get; set; }
        public string StateName { get; set; }
        public string LocalityName { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationalUnitName { get; set; }

        /// <summary>Comma-separated host names and IP addresses.</summary>
        public string SubjectAltName { get; set; }

        /// <summary>PEM text.</summary>
        [JsonInclude]
        public string CsrText { get; internal set; }
    }
}
