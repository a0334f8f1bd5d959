/*
 * Describes a signature verification failure by its severity, its message and optional certificate
 * details, and turns it into a JSON bundle for display.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal sealed class ModsTrustSignatureVerificationError
    {
        /// <summary>
        /// Levels are ordered by numeric value, from None (0) to Critical (3).
        /// </summary>
        internal enum Severity
        {
            None = 0,
            Notice = 1,
            Warning = 2,
            Critical = 3
        }

        private readonly string certificateSubject;
        private readonly string certificateIssuer;

        /// <summary>
        /// With no certificate, DateTime.MinValue marks "no signing time", and ToBundle turns it
        /// into null.
        /// </summary>
        internal ModsTrustSignatureVerificationError(string errorMessage, Severity severity)
        {
            SeverityLevel = severity;
            Message = errorMessage;
            CertificateRawData = null;
            this.certificateSubject = null;
            this.certificateIssuer = null;
            SigningTime = DateTime.MinValue;
        }

        /// <summary>
        /// The certificate may be null; its raw data, issuer and subject are then all null.
        /// </summary>
        internal ModsTrustSignatureVerificationError(string errorMessage, X509Certificate2 certificate, DateTime signingTime, Severity severity)
        {
            SeverityLevel = severity;
            Message = errorMessage;
            CertificateRawData = certificate == null ? null : certificate.RawData;
            this.certificateIssuer = certificate == null ? null : certificate.Issuer;
            this.certificateSubject = certificate == null ? null : certificate.Subject;
            SigningTime = signingTime;
        }

        internal DateTime SigningTime { get; }
        internal string Message { get; }
        internal Severity SeverityLevel { get; }
        internal byte[] CertificateRawData { get; }

        /// <summary>
        /// DateSigned is null for the MinValue marker and otherwise uses the current culture's
        /// short date and time. Severity is written as the enum name, and VerifiedFrom is always
        /// null.
        /// </summary>
        internal JsonBundle ToBundle()
        {
            string dateTimeString;
            if (DateTime.MinValue.Equals(SigningTime))
            {
                dateTimeString = null;
            }
            else
            {
                dateTimeString = SigningTime.ToShortDateString() + " " + SigningTime.ToShortTimeString();
            }
            return new JsonBundle()
                .Add("Message", Message)
                .Add("Severity", SeverityLevel.ToString())
                .Add("SignedBy", certificateSubject)
                .Add("DateSigned", dateTimeString)
                .Add("VerifiedFrom", null)
                .Add("CertificateIssuer", certificateIssuer);
        }
    }
}
