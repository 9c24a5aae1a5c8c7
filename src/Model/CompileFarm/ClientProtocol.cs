using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// The XmlEnum names equal the numeric values; OpenSession sends the number directly, not the
    /// XML name.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1717: Only FlagsAttribute enums should have plural names")]
    public enum ClientProtocol
    {
        /// <summary>
        /// Protocol not specified.
        /// </summary>
        [XmlEnum("0")]
        ProtocolNotSet = 0,

        /// <summary>
        /// Old farm protocol with Http.
        /// </summary>
        [XmlEnum("1")]
        HttpWithNIFarmAuthentication,

        /// <summary>
        /// Old farm protocol with Https.
        /// </summary>
        [XmlEnum("2")]
        HttpsWithNIFarmAuthentication,

        /// <summary>
        /// NI4.0 Farm with NI4.0 authentication in NiDotCom (deprecated).
        /// </summary>
        [XmlEnum("3")]
        NiDotCom,

        /// <summary>
        /// NI4.0 Farm with NI4.0 authentication via Http.
        /// </summary>
        [XmlEnum("4")]
        HttpWithNiAuthentication,

        /// <summary>
        /// NI4.0 Farm with NI4.0 authentication via Https.
        /// </summary>
        [XmlEnum("5")]
        HttpsWithNiAuthentication,

        /// <summary>
        /// Number of modes available.
        /// </summary>
        [XmlEnum("6")]
        MaxCount,
    }
}
