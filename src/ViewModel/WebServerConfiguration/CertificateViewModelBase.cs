namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    /// <summary>
    /// View model for a certificate or certificate request
    /// </summary>
    public abstract class CertificateViewModelBase
    {
        /// <summary>
        /// Gets the file name of the certificate or certificate request
        /// </summary>
        public string FileName { get; protected set; }

        /// <summary>
        /// Gets the handle number of the certificate or certificate request
        /// </summary>
        public string HandleNumber { get; protected set; }

        /// <summary>
        /// Gets the unique identifier of the certificate or certificate request
        /// </summary>
        public int Id { get; protected set; }

        /// <summary>
        /// Gets the common name of the certificate or certificate request
        /// </summary>
        public string CommonName { get; protected set; }

        /// <summary>
        /// Gets the country name of the certificate or certificate request
        /// </summary>
        public string Country { get; protected set; }

        /// <summary>
        /// Gets the state name of the certificate or certificate request
        /// </summary>
        public string State { get; protected set; }

        /// <summary>
        /// Gets the locality name of the certificate or certificate request
        /// </summary>
        public string Locality { get; protected set; }

        /// <summary>
        /// Gets the organization name of the certificate or certificate request
        /// </summary>
        public string Organization { get; protected set; }

        /// <summary>
        /// Gets the organizational unit name of the certificate or certificate request
        /// </summary>
        public string OrganizationalUnit { get; protected set; }

        /// <summary>
        /// Gets the alternate name name of the certificate or certificate request
        /// </summary>
        public string AlternateName { get; protected set; }

        /// <summary>
        /// Gets the raw text of the certificate or certificate request
        /// </summary>
        public string RawText { get; protected set; }

    }
}
