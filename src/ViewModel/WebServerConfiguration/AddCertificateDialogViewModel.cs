using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using NationalInstruments.WebConfiguration.Resources;
using Microsoft.Extensions.Localization;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
    /// <summary>
    /// View Model for the Add Certificate dialog
    /// </summary>
    public class AddCertificateDialogViewModel : MessageBoxDialogViewModel, INewCertificateData
    {
        internal const string DefaultCertificateName = "NewCertificate";
        internal const string DefaultCSRName = "NewSigningRequest";
        private string _commonName = string.Empty;
        private string _country = string.Empty;
        private string _state = string.Empty;
        private string _locality = string.Empty;
        private string _organization = string.Empty;
        private string _organizationalUnit = string.Empty;
        private string _subjectAltName = string.Empty;
        private DateTime _validUntil;
        private CertificateType _certificateType;

        /// <summary>
        /// Intialization of the <see cref="AddCertificateDialogViewModel"/> class with the provided localizer.
        /// </summary>
        /// <param name="localizer"></param>
        public AddCertificateDialogViewModel(IStringLocalizer<LocalizedStrings> localizer)
            : base(localizer)
        {
        }

        /// <summary>
        /// Gets the certificate type of the certificate
        /// </summary>
        public CertificateType CertificateType
        {
            get
            {
                return _certificateType;
            }
            protected set
            {
                // ShowValidUntil depends on the type, so its change is raised only when the type
                // actually changes.
                if (SetValue(ref _certificateType, value))
                {
                    OnPropertyChanged(nameof(ShowValidUntil));
                }
            }
        }

        /// <summary>
        /// Gets the commonName of the certificate
        /// </summary>
        public string CommonName
        {
            get { return _commonName; }
            internal set
            {
                // CanSubmit depends only on CommonName, so no other setter raises it.
                if (SetValue(ref _commonName, value))
                {
                    OnPropertyChanged(nameof(CanSubmit));
                }
            }
        }

        /// <summary>
        /// Gets the country name of the certificate
        /// </summary>
        public string Country
        {
            get { return _country; }
            internal set
            {
                SetValue(ref _country, value);
            }
        }

        /// <summary>
        /// Gets the state name of the certificate
        /// </summary>
        public string State
        {
            get { return _state; }
            internal set
            {
                SetValue(ref _state, value);
            }
        }

        /// <summary>
        /// Gets the locality name of the certificate
        /// </summary>
        public string Locality
        {
            get { return _locality; }
            internal set
            {
                SetValue(ref _locality, value);
            }
        }

        /// <summary>
        /// Gets the organization name of the certificate
        /// </summary>
        public string Organization
        {
            get { return _organization; }
            internal set
            {
                SetValue(ref _organization, value);
            }
        }

        /// <summary>
        /// Gets the organizational unit name of the certificate
        /// </summary>
        public string OrganizationalUnit
        {
            get { return _organizationalUnit; }
            internal set
            {
                SetValue(ref _organizationalUnit, value);
            }
        }

        /// <summary>
        /// Gets the subject alt name of the certificate
        /// </summary>
        public string SubjectAltName
        {
            get { return _subjectAltName; }
            internal set
            {
                SetValue(ref _subjectAltName, value);
            }
        }

        /// <summary>
        /// Gets the valid from of the certificate
        /// </summary>
        public DateTime ValidFrom { get; protected set; }

        /// <summary>
        /// Gets the valid until of the certificate
        /// </summary>
        public DateTime ValidUntil
        {
            get { return _validUntil; }
            internal set
            {
                SetValue(ref _validUntil, value);
            }
        }

        /// <summary>
        /// Determines if a new certificate can be submitted
        /// </summary>
        public bool CanSubmit
        {
            get { return !string.IsNullOrEmpty(CommonName); }
        }

        /// <summary>
        /// Determines if the valid until field can be shown
        /// This is only valid for self-signed certificates.
        /// </summary>
        public bool ShowValidUntil
        {
            // Signing requests carry no validity period, so the field is hidden for them.
            get { return CertificateType == CertificateType.SelfSigned; }
        }

        /// <summary>
        /// Initializes the class properties to the default values.
        /// </summary>
        protected void Initialize(CertificateType certificateType)
        {
            // The type is set first so Title, CommonName and ShowValidUntil below are derived from
            // the new type.
            CertificateType = certificateType;
            Title = certificateType == CertificateType.SelfSigned ? Localize("AddCertificateDialog_SelfSigned") : Localize("AddCertificateDialog_SigningRequest");
            CommonName = certificateType == CertificateType.SelfSigned ? DefaultCertificateName : DefaultCSRName;
            // Country defaults to the region of the browser or host culture, for example "US"; the
            // user may change it.
            Country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            State = string.Empty;
            Locality = string.Empty;
            Organization = string.Empty;
            OrganizationalUnit = string.Empty;
            SubjectAltName = string.Empty;
            // ValidFrom is captured once so ValidUntil is exactly 120 days after it, for example 1
            // Jan 00:00 UTC gives 1 May 00:00 UTC in a non-leap year.
            ValidFrom = DateTime.UtcNow;
            ValidUntil = ValidFrom + TimeSpan.FromDays(120);
        }

        internal override void OnClickYes()
        {
            // Yes is ignored while the common name is empty, so the awaiting task stays pending.
            if (CanSubmit)
            {
                base.OnClickYes();
            }
        }

        /// <summary>Shows this dialog.</summary>
        /// <param name="certificateType"></param>
        /// <returns>
        /// A <see cref="Task" /> that returns the <see cref="MessageBoxResult" /> that the user used to close this dialog.
        /// </returns>
        public virtual Task<MessageBoxResult> ShowAsync(CertificateType certificateType)
        {
            // Every show resets all fields, so values typed in an earlier cancelled dialog are not
            // kept.
            Initialize(certificateType);
            return ShowAsync(Title, string.Empty);
        }
    }
}
