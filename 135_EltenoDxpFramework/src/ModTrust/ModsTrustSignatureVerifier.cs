/*
 * Checks a detached CMS signature over a mod's bytes and turns the outcome into a cached
 * verification result. TryVerifySignature decodes and cryptographically checks the signature, then
 * picks the first signer carrying both a verified signing-certificate attribute and a signing
 * time. VerifySignatureAndCertificate passes that signer's certificate to the shared
 * ModsTrustCertificateVerificationCache and then applies time rules: the signature is rejected if
 * it was made after the certificate expired, or after its revocation date when one is known. Each
 * failure yields an error result rather than an exception.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal class ModsTrustSignatureVerifier : IModsTrustSignatureVerifier
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ModsTrustSignatureVerifier));

		/// <summary>
		/// Shared cache that validates the signer certificate; this class only adds the
		/// signing-time rules on top of its result.
		/// </summary>
		private readonly ModsTrustCertificateVerificationCache certificateVerificationCache;

		public ModsTrustSignatureVerifier(ModsTrustCertificateVerificationCache certificateVerificationCache)
		{
			this.certificateVerificationCache = certificateVerificationCache;
		}

		/// <summary>
		/// Checks run in a fixed order: signature, certificate through the cache, expiry at signing
		/// time, then revocation at signing time. The first failure returns an error, and success
		/// needs a verified certificate.
		/// </summary>
		public ModsTrustCachedSignatureVerificationResult VerifySignatureAndCertificate(byte[] signatureBytes, byte[] signedBytes)
		{
			X509Certificate2 signerCertificate;
			DateTime signingTime;
			if (!TryVerifySignature(signatureBytes, signedBytes, out signerCertificate, out signingTime))
			{
				return ModsTrustCachedSignatureVerificationResult.CreateError(Resources.ModsTrustSignatureError, ModsTrustSignatureVerificationError.Severity.Critical);
			}

			// The wrapper is disposed when this block ends, on every return path below.
			using (new ModsTrustDisposableX509Certificate2(signerCertificate))
			{
				ModsTrustCachedCertificateVerificationResult certificateResult = this.certificateVerificationCache.VerifyCertificate(signerCertificate);
				string errorMessage = certificateResult.ErrorMessage;
				// A non-null message means the cache rejected the certificate; its own severity is
				// passed on instead of Critical.
				if (errorMessage != null)
				{
					return ModsTrustCachedSignatureVerificationResult.CreateError(errorMessage, signerCertificate, signingTime, certificateResult.Severity);
				}

				ModsTrustCachedVerifiedCertificate verifiedCertificate = certificateResult.VerifiedCertificate;
				if (verifiedCertificate == null)
				{
					return ModsTrustCachedSignatureVerificationResult.CreateError(Resources.ModsTrustSignatureVerifierNoVerifiedCertificate, signerCertificate, signingTime, ModsTrustSignatureVerificationError.Severity.Critical);
				}

				// Expiry is judged against the signed time, not the current time, so a signature
				// made while the certificate was valid stays acceptable after it expires.
				DateTime expirationTime = signerCertificate.NotAfter;
				if (signingTime > expirationTime)
				{
					Logger.Warn(
						"Certificate " + signerCertificate.Subject + " with serial " + signerCertificate.SerialNumber +
						" used for the signature was expired when the signature was created." +
						string.Format(" ExpirationTime={0} UTC, SigningTime={1} UTC", expirationTime.ToUniversalTime(), signingTime.ToUniversalTime()));
					return ModsTrustCachedSignatureVerificationResult.CreateError(Resources.ModsTrustSignatureVerifierInvalidSignatureDueToExpiredCertificate, signerCertificate, signingTime, ModsTrustSignatureVerificationError.Severity.Critical);
				}

				DateTime? revocationDate = verifiedCertificate.RevocationDate;
				// A signature timestamped before the revocation instant is still accepted and only
				// logged; one made after it is rejected.
				if (revocationDate.HasValue)
				{
					if (signingTime.ToUniversalTime() > revocationDate.Value)
					{
						Logger.Warn(
							"Certificate " + signerCertificate.Subject + " with serial " + signerCertificate.SerialNumber +
							" used for the signature was revoked and signatures after this time is no longer valid." +
							string.Format(" RevocationTime={0} UTC, SigningTime={1} UTC", revocationDate.Value, signingTime.ToUniversalTime()));
						return ModsTrustCachedSignatureVerificationResult.CreateError(Resources.ModsTrustSignatureVerifierInvalidSignatureDueToRevokedCertificate, signerCertificate, signingTime, ModsTrustSignatureVerificationError.Severity.Critical);
					}

					Logger.Info(
						"Certificate " + signerCertificate.Subject + " with serial " + signerCertificate.SerialNumber +
						" used for the signature was " +
						string.Format("revoked after the signing time. RevocationTime={0} UTC, SigningTime={1} UTC", revocationDate.Value, signingTime.ToUniversalTime()));
				}

				return ModsTrustCachedSignatureVerificationResult.CreateSuccess(new ModsTrustCachedVerifiedSignature(signingTime, verifiedCertificate));
			}
		}

		private static bool TryVerifySignature(byte[] signatureBytes, byte[] signedBytes, out X509Certificate2 signerCert, out DateTime signingTime)
		{
			// Passing true makes the content detached: signatureBytes holds only the signature,
			// and signedBytes is supplied as the content it covers.
			SignedCms signedCms = new SignedCms(new ContentInfo(signedBytes), true);

			try
			{
				signedCms.Decode(signatureBytes);
				// true checks only the signature value and skips certificate chain building, which
				// the certificate cache handles separately.
				signedCms.CheckSignature(true);
			}
			catch (Exception e)
			{
				Logger.Debug("An exception was thrown when verifying the signature of a mod", e);
				signerCert = null;
				signingTime = DateTime.MinValue;
				return false;
			}

			bool anyCertificateAttributeVerified = false;
			bool anySigningTimeFound = false;

			// The out parameters are reassigned for each signer but kept only when that signer has
			// both attributes; otherwise the reset below clears them.
			foreach (SignerInfo signerInfo in signedCms.SignerInfos)
			{
				byte[] certificateBytes = signerInfo.Certificate.RawData;
				signerCert = signerInfo.Certificate;
				bool certificateAttributeVerified = false;
				bool signingTimeFound = false;
				signingTime = DateTime.MinValue;

				foreach (CryptographicAttributeObject attribute in signerInfo.SignedAttributes)
				{
					AsnEncodedDataCollection values = attribute.Values;
					// Each value is checked against this signer's own certificate bytes, so the
					// attribute must match the certificate that signed.
					if (attribute.Oid.Value == "1.2.840.113549.1.9.16.2.47")
					{
						foreach (AsnEncodedData value in values)
						{
							if (ModsTrustBouncyCastleHelper.VerifyEssCertIDv2Attribute(certificateBytes, value.RawData))
							{
								certificateAttributeVerified = true;
								anyCertificateAttributeVerified = true;
								break;
							}
						}
					}
					else if (attribute.Oid.Value == "1.2.840.113549.1.9.5")
					{
						foreach (AsnEncodedData value in values)
						{
							Pkcs9SigningTime signingTimeAttribute = value as Pkcs9SigningTime;
							if (signingTimeAttribute != null)
							{
								// Converted to local time to match NotAfter, which
								// X509Certificate2 reports in local time and which is compared
								// with it later.
								signingTime = signingTimeAttribute.SigningTime.ToLocalTime();
								signingTimeFound = true;
								anySigningTimeFound = true;
								break;
							}
						}
					}
				}

				if (certificateAttributeVerified && signingTimeFound)
				{
					return true;
				}
			}

			// The any-flags only choose which debug messages explain the failure across all
			// signers.
			if (!anySigningTimeFound)
			{
				Logger.Debug("A signature on a mod could not be verified because the signature has no time stamp.");
			}

			if (!anyCertificateAttributeVerified)
			{
				Logger.Debug("A signature on a mod could not be verified because the attribute ESS Signing Certificate V2 could not be verified.");
			}

			signerCert = null;
			signingTime = DateTime.MinValue;
			return false;
		}
	}
}
