/*
 * Wraps a certificate or an open signing request as an Id and localized display name for selection
 * lists. Equality and hashing use only Id, so two wrappers built from different objects with the
 * same handle compare equal. A null source gives Id -1.
 */
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.Core;
using NationalInstruments.WebConfiguration.Resources;
using NationalInstruments.WebServerConfiguration;
using System;

namespace NationalInstruments.WebConfiguration.Model.WebServerConfiguration
{
    public class CertificateIdentifier : IEquatable<CertificateIdentifier>
    {
        public CertificateIdentifier(Certificate certificate, IStringLocalizer<LocalizedStrings> localizer)
        {
            Id = certificate?.HandleNumber ?? -1;
            // This must run after Id is assigned, because LocalizeDisplayName reads Id as a format
            // argument.
            DisplayName = LocalizeDisplayName(certificate?.CommonName, localizer);
        }

        public CertificateIdentifier(OpenCsr request, IStringLocalizer<LocalizedStrings> localizer)
        {
            Id = request?.HandleNumber ?? -1;
            DisplayName = LocalizeDisplayName(request?.CommonName, localizer);
        }

        public int Id { get; protected set; }
        public string DisplayName { get; protected set; }

        public bool Equals(CertificateIdentifier other)
        {
            if (other == null)
                return false;

            // DisplayName is ignored, so wrappers with equal handles and different names are
            // equal.
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is CertificateIdentifier c && Equals(c);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }



        private string LocalizeDisplayName(string commonName, IStringLocalizer<LocalizedStrings> localizer)
        {
            // A null common name becomes an empty string before formatting with the handle number.
            return localizer["ParenthesesFormatString", commonName ?? string.Empty, Id];
        }
    }
}
