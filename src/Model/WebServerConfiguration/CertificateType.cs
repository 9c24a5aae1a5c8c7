namespace NationalInstruments.WebConfiguration.Model.WebServerConfiguration
{
    /// <summary>
    /// Identifies the various supported certificate types.
    /// </summary>
    public enum CertificateType
    {
        /// <summary>
        /// A self signed certificate for enabling encrypted communication. No certificate authorities have vouched for this certificate so browsers will
        /// likely warn the user about the authenticity of this certificate.
        /// </summary>
        SelfSigned = 0,

        /// <summary>
        /// A signing request that must be sent to a 3rd party certificate authority that will then return a signed certificate.
        /// </summary>
        SigningRequest = 1,
    }
}
