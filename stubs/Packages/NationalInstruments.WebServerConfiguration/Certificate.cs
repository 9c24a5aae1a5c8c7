// Stands in for Certificate of the NI WebServerConfiguration package: a certificate on the device, or the
// subject and dates of a self-signed one to create.
using System;
using System.Text.Json.Serialization;

namespace NationalInstruments.WebServerConfiguration
{
    public class Certificate
    {
        [JsonInclude]
        public int HandleNumber { get; internal set; }

        [JsonInclude]
        public string CertificatePath { get; internal set; }

        public string CommonName { get; set; }
        public string CountryName { get; set; }
        public string StateName { get; set; }
        public string LocalityName { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationalUnitName { get; set; }

        /// <summary>Comma-separated host names and IP addresses.</summary>
        public string SubjectAltName { get; set; }

        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }

        [JsonInclude]
        public string KeyUsage { get; internal set; }

        /// <summary>Hexadecimal, as the certificate holds it (it may be longer than a long).</summary>
        [JsonInclude]
        public string SerialNumber { get; internal set; }

        /// <summary>PEM text.</summary>
        [JsonInclude]
        public string CertificateText { get; internal set; }
    }
}
