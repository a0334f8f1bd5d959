using System;
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// The outcome of verifying a signature and its certificate: a verified signature, or an
	/// error.
	/// </summary>
	internal sealed class CachedSignatureVerificationResult
	{
		private CachedSignatureVerificationResult(CachedVerifiedSignature cachedVerifiedSignature, SignatureVerificationError error)
		{
			CachedVerifiedSignature = cachedVerifiedSignature;
			Error = error;
		}

		/// <summary>
		/// The verified signature, or null on error.
		/// </summary>
		public CachedVerifiedSignature CachedVerifiedSignature { get; }

		/// <summary>
		/// The error, or null when the signature was verified.
		/// </summary>
		public SignatureVerificationError Error { get; }

		public static CachedSignatureVerificationResult CreateSuccess(CachedVerifiedSignature cachedVerifiedSignature)
		{
			return new CachedSignatureVerificationResult(cachedVerifiedSignature, null);
		}

		public static CachedSignatureVerificationResult CreateError(string errorMessage, SignatureVerificationError.Severity severity)
		{
			return new CachedSignatureVerificationResult(null, new SignatureVerificationError(errorMessage, severity));
		}

		public static CachedSignatureVerificationResult CreateError(string errorMessage, X509Certificate2 certificate, DateTime signingTime, SignatureVerificationError.Severity severity)
		{
			return new CachedSignatureVerificationResult(null, new SignatureVerificationError(errorMessage, certificate, signingTime, severity));
		}
	}
}
