/*
 * Holds the outcome of a signature check as a verified signature, an error, or neither, where
 * neither means the content is unsigned. The status, the signer info and the certificate bytes all
 * depend on which of the two fields is set.
 */
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class SignatureVerificationResult
	{
		private readonly VerifiedSignature verifiedSignature;
		private readonly SignatureVerificationError error;

		public SignatureVerificationResult(VerifiedSignature verifiedSignature, SignatureVerificationError error)
		{
			this.verifiedSignature = verifiedSignature;
			this.error = error;
		}

		public VerifiedSignature VerifiedSignature => this.verifiedSignature;

		public SignatureVerificationError Error => this.error;

		/// <summary>
		/// A verified signature takes precedence if both were given; an error alone means Invalid.
		/// </summary>
		public SignatureStatus SignatureStatus
		{
			get
			{ 
				if (this.VerifiedSignature != null)
				{
					return SignatureTrust.SignatureStatus.Signed;
				}
				else if (this.Error != null)
				{
					return SignatureTrust.SignatureStatus.Invalid;
				}
				else
				{
					return SignatureTrust.SignatureStatus.Unsigned;
				}
			}
		}

		public bool IsUnsigned => this.VerifiedSignature == null && this.Error == null;
		public SignerInfo SignerInfo => verifiedSignature?.SignerInfo;

		internal static SignatureVerificationResult CreateError(string errorMessage, X509Certificate2 errorCertificate,
			System.DateTime signingTime, SignatureVerificationError.Severity severity)
		{
			return new SignatureVerificationResult(null, new SignatureVerificationError(errorMessage, errorCertificate, signingTime, severity));
		}

		public static SignatureVerificationResult CreateUnsigned()
		{
			return new SignatureVerificationResult(null, null);
		}

		public static SignatureVerificationResult CreateError(string error, SignatureVerificationError.Severity severity)
		{
			return new SignatureVerificationResult(null, new SignatureVerificationError(error, severity));
		}

		/// <summary>
		/// Returns the signer certificate of a verified signature, otherwise the certificate kept
		/// on the error, otherwise null.
		/// </summary>
		public byte[] GetCertificateBytes()
		{
			if (verifiedSignature != null)
			{
				return verifiedSignature.CertificateBytes;
			}

			return error?.CertificateRawData;
		}
	}
}
