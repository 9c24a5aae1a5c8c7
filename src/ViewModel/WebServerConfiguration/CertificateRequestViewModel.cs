using NationalInstruments.WebServerConfiguration;
using System.Globalization;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    /// <summary>
    /// View model for a certificate request
    /// </summary>
    public class CertificateRequestViewModel : CertificateViewModelBase
    {
        /// <summary>
        /// Default certificate request
        /// </summary>
        public static readonly CertificateRequestViewModel Empty = new CertificateRequestViewModel(null);

        /// <summary>
        /// Creates a new <see cref="CertificateRequestViewModel"/> using the data from the <see cref="OpenCsr"/>
        /// </summary>
        public CertificateRequestViewModel(OpenCsr? request)
        {
            // A null request produces the Empty model with Id -1, which matches no real handle.
            FileName = request?.Filename ?? string.Empty;
            // Id -1 is also what the page uses when nothing is selected, so lookups with no
            // selection fall back to Empty.
            Id = request?.HandleNumber ?? -1;
            // The handle is formatted with the current culture for display only; Id keeps the
            // numeric value.
            HandleNumber = request?.HandleNumber.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            CommonName = request?.CommonName ?? string.Empty;
            Country = request?.CountryName ?? string.Empty;
            State = request?.StateName ?? string.Empty;
            Locality = request?.LocalityName ?? string.Empty;
            Organization = request?.OrganizationName ?? string.Empty;
            OrganizationalUnit = request?.OrganizationalUnitName ?? string.Empty;
            AlternateName = request?.SubjectAltName ?? string.Empty;
            RawText = request?.CsrText ?? string.Empty;
        }
    }
}
