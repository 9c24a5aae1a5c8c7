using NationalInstruments.WebServerConfiguration;
using System.Globalization;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    /// <summary>
    /// View model for a certificate
    /// </summary>
    public class CertificateViewModel : CertificateViewModelBase
    {
        /// <summary>
        /// Default certificate
        /// </summary>
        public static readonly CertificateViewModel Empty = new CertificateViewModel(null);

        /// <summary>
        /// Creates a new <see cref="CertificateViewModel"/> using the data from the <see cref="Certificate"/>
        /// </summary>
        public CertificateViewModel(Certificate? certificate)
        {
            // A null certificate produces the Empty model, with every text field empty and Id -1.
            FileName = certificate?.CertificatePath ?? string.Empty;
            Id = certificate?.HandleNumber ?? -1;
            HandleNumber = certificate?.HandleNumber.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            CommonName = certificate?.CommonName ?? string.Empty;
            Country = certificate?.CountryName ?? string.Empty;
            State = certificate?.StateName ?? string.Empty;
            Locality = certificate?.LocalityName ?? string.Empty;
            Organization = certificate?.OrganizationName ?? string.Empty;
            OrganizationalUnit = certificate?.OrganizationalUnitName ?? string.Empty;
            AlternateName = certificate?.SubjectAltName ?? string.Empty;
            KeyUsage = certificate?.KeyUsage ?? string.Empty;
            // Dates and serial number are preformatted with the current culture, so the view shows
            // them as text and cannot re-sort them as dates or numbers.
            SerialNumber = certificate?.SerialNumber.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            // "G" is the general date and long time pattern of the current culture.
            ValidFrom = certificate?.NotBefore.ToString("G", CultureInfo.CurrentCulture) ?? string.Empty;
            ValidUntil = certificate?.NotAfter.ToString("G", CultureInfo.CurrentCulture) ?? string.Empty;
            RawText = certificate?.CertificateText ?? string.Empty;
        }

        /// <summary>
        /// Gets the key usage of the certificate
        /// </summary>
        public string KeyUsage { get; protected set; }

        /// <summary>
        /// Gets the serial number of the certificate
        /// </summary>
        public string SerialNumber { get; protected set; }

        /// <summary>
        /// Gets the valid from date of the certificate
        /// </summary>
        public string ValidFrom { get; protected set; }

        /// <summary>
        /// Gets the valid until date of the certificate
        /// </summary>
        public string ValidUntil { get; protected set; }
    }
}
