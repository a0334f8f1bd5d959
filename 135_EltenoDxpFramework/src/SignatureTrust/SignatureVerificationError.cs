/*
 * Describes why a signature failed: a message, a severity and, when a certificate was available,
 * its raw bytes, subject and issuer together with the signing time. Errors built without a
 * certificate leave these null and set the signing time to DateTime.MinValue, which the display
 * string turns into null.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
	using System;
	using System.Security.Cryptography.X509Certificates;

	internal sealed class SignatureVerificationError
	{
		/// <summary>
		/// Ordered by seriousness, from None through Warning to Critical.
		/// </summary>
		internal enum Severity
		{
			None = 0,
			Warning = 1,
			Critical = 2
		}

		internal SignatureVerificationError(string errorMessage, Severity severity)
		{
			this.SeverityLevel = severity;
			this.Message = errorMessage;
			this.CertificateRawData = null;
			this.CertificateSubject = null;
			this.CertificateIssuer = null;
			// MinValue marks the signing time as unknown.
			this.SigningTime = DateTime.MinValue;
		}

		internal SignatureVerificationError(string errorMessage, X509Certificate2 certificate, DateTime signingTime, Severity severity)
		{
			this.SeverityLevel = severity;
			this.Message = errorMessage;
			this.CertificateRawData = certificate?.RawData;
			this.CertificateIssuer = certificate?.Issuer;
			this.CertificateSubject = certificate?.Subject;
			this.SigningTime = signingTime;
		}

		internal DateTime SigningTime { get; }

		internal string SigningTimeDisplayString
		{
			get
			{
				DateTime empty = DateTime.MinValue;
				// Gives the date and time in the current culture's short formats, or null for the
				// unknown marker.
				return empty.Equals(this.SigningTime) ? null : this.SigningTime.ToShortDateString() + " " + this.SigningTime.ToShortTimeString();
			}
		}

		internal string Message { get; }
		internal Severity SeverityLevel { get; }

		internal byte[] CertificateRawData { get; }
		internal string CertificateSubject { get; }
		internal string CertificateIssuer { get; }

		/// <summary>
		/// The error as JSON for the trust views: the message, its severity and the certificate
		/// and signing time it concerns, where known.
		/// </summary>
		internal Elteno.Dxp.Json.JsonBundle ToBundle()
		{
			return new Elteno.Dxp.Json.JsonBundle()
				.Add("message", this.Message)
				.Add("severity", this.SeverityLevel.ToString())
				.Add("subject", this.CertificateSubject)
				.Add("issuer", this.CertificateIssuer)
				.Add("signingTime", this.SigningTimeDisplayString);
		}
	}
}
