using System;

namespace NationalInstruments.WebConfiguration.Model.WebServerConfiguration
{
    /// <summary>
    /// Contains all the data necessary to create a new self signed certificate or a certificate signing request.
    /// </summary>
    public interface INewCertificateData
    {
        /// <summary>
        /// The type of Certificate to be created.
        /// </summary>
        CertificateType CertificateType { get; }

        /// <summary>
        /// The common name to identify the host. This would be the host name or IP address if the server does not have a host name.
        /// </summary>
        string CommonName { get; }

        /// <summary>
        /// Country of the issuer of the certificate.
        /// </summary>
        string Country { get; }

        /// <summary>
        /// State of the issuer of the certificate.
        /// </summary>
        string State { get; }

        /// <summary>
        /// Township, parish or county where the issuer is located.
        /// </summary>
        string Locality { get; }

        /// <summary>
        /// Organization is usually the official name of the corporation.
        /// </summary>
        string Organization { get; }

        /// <summary>
        /// Organization unit identify the sub-division within the organization.
        /// A property is required but it can be set to an empty string or simple value like NI.
        /// </summary>
        string OrganizationalUnit { get; }

        /// <summary>
        /// A human readable name for the host being specified by this cert.
        /// </summary>
        string SubjectAltName { get; }

        /// <summary>
        /// In the case od the certificate this represents the date the certificate was created.
        /// In the case of a signing request this represents the date this request is valid from.
        /// </summary>
        DateTime ValidFrom { get; }

        /// <summary>
        /// In the case of the certificate this represents the expiration date of the certificate.
        /// In the case of a signing request this represents the date this request is no longer valid.
        /// </summary>
        DateTime ValidUntil { get; }
    }
}
