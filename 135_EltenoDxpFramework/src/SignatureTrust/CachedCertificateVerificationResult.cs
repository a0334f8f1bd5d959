namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// The outcome of verifying a certificate: a verified certificate, or an error message with its
	/// severity.
	/// </summary>
	internal sealed class CachedCertificateVerificationResult
	{
		private CachedCertificateVerificationResult(CachedVerifiedCertificate verifiedCertificate, string errorMessage, SignatureVerificationError.Severity severity)
		{
			VerifiedCertificate = verifiedCertificate;
			ErrorMessage = errorMessage;
			Severity = severity;
		}

		/// <summary>
		/// The verified certificate, or null on error.
		/// </summary>
		public CachedVerifiedCertificate VerifiedCertificate { get; }

		/// <summary>
		/// The error message, or null when the certificate was verified.
		/// </summary>
		public string ErrorMessage { get; }

		public SignatureVerificationError.Severity Severity { get; }

		public static CachedCertificateVerificationResult CreateSuccess(CachedVerifiedCertificate verifiedCertificate)
		{
			return new CachedCertificateVerificationResult(verifiedCertificate, null, SignatureVerificationError.Severity.None);
		}

		public static CachedCertificateVerificationResult CreateError(string errorMessage, SignatureVerificationError.Severity severity)
		{
			return new CachedCertificateVerificationResult(null, errorMessage, severity);
		}
	}
}
