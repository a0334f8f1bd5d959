/*
 * Checks a detached CMS signature over the given bytes, then checks the signer certificate through
 * the certificate cache, then checks the certificate's expiry and revocation against the signed
 * signing time. The first failing check returns an error result that carries the certificate and
 * signing time where they are known. Success yields a CachedVerifiedSignature built from the
 * signing time and the verified certificate. A signer counts only when its signed attributes hold
 * both a matching signing-certificate attribute and a signing time.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal class SignatureVerifier : ISignatureVerifier
	{
		private readonly CertificateVerificationCache certificateVerificationCache;

		public SignatureVerifier(CertificateVerificationCache certificateVerificationCache)
		{
			this.certificateVerificationCache = certificateVerificationCache;
		}

		private static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(SignatureVerifier));

		public CachedSignatureVerificationResult VerifySignatureAndCertificate(byte[] signatureBytes, byte[] signedBytes)
		{	
			// 1. Verify the signature. If the signature does not verify the content has been tampered with.
			if (!TryVerifySignature(signatureBytes, signedBytes, out X509Certificate2 signerCert, out DateTime signingTime))
			{
				return CachedSignatureVerificationResult.CreateError(Resources.SignatureTrust_SignatureError,
					SignatureVerificationError.Severity.Critical);
			}

			// The certificate is disposed when this block ends, after every use here, including
			// the error results built from it.
			using (signerCert)
			{
				// 2. Verify the certificate.
				CachedCertificateVerificationResult certificateVerificationResult = certificateVerificationCache.VerifyCertificate(signerCert);
				string errorMessage = certificateVerificationResult.ErrorMessage;
				// Any message from the certificate check is returned with the severity that check
				// reported.
				if (errorMessage != null)
				{
					return CachedSignatureVerificationResult.CreateError(errorMessage, signerCert, signingTime, certificateVerificationResult.Severity);
				}

				CachedVerifiedCertificate verifiedCertificate = certificateVerificationResult.VerifiedCertificate;
				if (verifiedCertificate == null)
				{
					return CachedSignatureVerificationResult.CreateError(Resources.SignatureTrust_SignatureVerifierNoVerifiedCertificate,
						signerCert, signingTime, SignatureVerificationError.Severity.Critical);
				}

				// 3. Verify the mod's signed expiration time against the signing time.
				// If the certificate is expired at the signing time the signature is not valid even if the certificate is not revoked.
				DateTime certificateNotAfter = signerCert.NotAfter;
				// Both sides are in local time: NotAfter is reported in local time, and the
				// signing time was converted to local when it was read. Example: a certificate
				// that expires on the 1st, used for a signature dated the 2nd, is rejected.
				if (signingTime > certificateNotAfter)
				{
					Logger.Warn("Certificate " + signerCert.Subject + " with serial " + signerCert.SerialNumber +
					         " used for the signature was expired when the signature was created." +
					         string.Format(" ExpirationTime={0} UTC, SigningTime={1} UTC", certificateNotAfter.ToUniversalTime(),
						         signingTime.ToUniversalTime()));
					return CachedSignatureVerificationResult.CreateError(Resources.SignatureTrust_SignatureVerifierInvalidSignatureDueToExpiredCertificate,
						signerCert, signingTime, SignatureVerificationError.Severity.Critical);
				}

				// 4. Verify the mod's signing time against the certificate's revocation time.
				// If the certificate is revoked and the revocation time is *after* the signing time the signature is still valid.
				DateTime? certificateRevocationDate = verifiedCertificate.RevocationDate;
				if (certificateRevocationDate.HasValue)
				{
					// The revocation date is compared against UTC. Example: signed at 10:00 UTC
					// and revoked at 12:00 UTC, the signature stays valid and is only logged;
					// revoked at 09:00 UTC, it fails.
					if (signingTime.ToUniversalTime() > certificateRevocationDate.Value)
					{
						Logger.Warn("Certificate " + signerCert.Subject + " with serial " + signerCert.SerialNumber +
						         " used for the signature was revoked and signatures after this time is no longer valid." +
						         string.Format(" RevocationTime={0} UTC, SigningTime={1} UTC", certificateRevocationDate.Value,
							         signingTime.ToUniversalTime()));
						return CachedSignatureVerificationResult.CreateError(Resources.SignaureTrust_SignatureVerifierInvalidSignatureDueToRevokedCertificate,
							signerCert, signingTime, SignatureVerificationError.Severity.Critical);
					}

					Logger.Info("Certificate " + signerCert.Subject + " with serial " + signerCert.SerialNumber +
					         " used for the signature was " +
					         string.Format("revoked after the signing time. RevocationTime={0} UTC, SigningTime={1} UTC",
						         certificateRevocationDate.Value, signingTime.ToUniversalTime()));
				}
				
				return CachedSignatureVerificationResult.CreateSuccess(new CachedVerifiedSignature(signingTime, verifiedCertificate));
			}
		}

		private static bool TryVerifySignature(byte[] signatureBytes, byte[] signedBytes,
			out X509Certificate2 signerCert, out DateTime signingTime)
		{
			// Passing true marks the content as detached: the signature bytes carry no content and
			// are checked against signedBytes.
			var cms = new SignedCms(new ContentInfo(signedBytes), true);

			try
			{
				cms.Decode(signatureBytes);
				// With true, only the signature itself is checked, not the certificate chain; the
				// chain is left to the certificate cache in the caller.
				cms.CheckSignature(true);
			}
			catch (Exception e)
			{
				Logger.Debug(
					"An exception was thrown when verifying the signature of a mod", e);

				signerCert = null;
				signingTime = DateTime.MinValue;
				return false;
			}
			
			bool verifiedEssCertIdV2 = false;
			bool signingTimeFound = false;

			// The first signer whose attributes match in both respects wins. The two flags
			// declared before the loop only record whether any signer had each attribute, and they
			// are used solely for logging.
			foreach (System.Security.Cryptography.Pkcs.SignerInfo signerInfo in cms.SignerInfos)
			{
				// The helper is given the certificate's full raw bytes.
				byte[] certHash = signerInfo.Certificate.RawData;
				signerCert = signerInfo.Certificate;

				bool certificateAttributeMatched = false;
				bool signingTimeMatched = false;
				// Reset for each signer, so neither a match nor a signing time from an earlier
				// signer carries over.
				signingTime = DateTime.MinValue;

				foreach (var attribute in signerInfo.SignedAttributes)
				{
					AsnEncodedDataCollection asnEncodedDatas = attribute.Values;

					// ESS Signing Certificate V2
					if (attribute.Oid.Value == "1.2.840.113549.1.9.16.2.47")
					{
						foreach (var asnEncodedData in asnEncodedDatas)
						{
							// Each value is tried until one verifies; the loop breaks on the first
							// match, so a later value cannot undo it.
							certificateAttributeMatched = BouncyCastleHelper.VerifyEssCertIDv2Attribute(certHash, asnEncodedData.RawData);

							if (certificateAttributeMatched)
							{
								verifiedEssCertIdV2 = true;
								break;
							}
						}
					}
					// Signing time
					else if (attribute.Oid.Value == "1.2.840.113549.1.9.5")
					{
						foreach (var asnEncodedData in asnEncodedDatas)
						{
							if (asnEncodedData is Pkcs9SigningTime time)
							{
								// Converted to local time to match NotAfter in the caller.
								signingTime = time.SigningTime.ToLocalTime();
								signingTimeMatched = true;
								signingTimeFound = true;
								break;
							}
						}
					}
				}

				// The non-short-circuit & gives the same result here as &&: both must hold for
				// this signer.
				if (certificateAttributeMatched & signingTimeMatched)
				{
					return true;
				}
			}

			if (signingTimeFound == false)
			{
				Logger.Debug("A signature on a mod could not be verified because the signature has no time stamp.");
			}

			if (verifiedEssCertIdV2 == false)
			{
				Logger.Debug("A signature on a mod could not be verified because the attribute ESS Signing Certificate V2 could not be verified.");
			}

			// No signer certificate found.
			signerCert = null;
			signingTime = DateTime.MinValue;
			return false;
		}
	}
}
