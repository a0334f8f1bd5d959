/*
 * Decides whether a code-signing certificate can be trusted and turns the outcome into a cached
 * verification result. VerifyCertificate checks the key usages, builds a chain with the cached
 * server root certificates as extra roots, and drops tolerated chain statuses. It then picks a
 * revocation check: OCSP when the chain ends at a server root, or an online-revocation chain build
 * otherwise. Every failure goes through CreateInvalidVerificationResult, which logs the statuses
 * and ranks them through ShouldBlock, then ShouldWarn, then a general critical error. The root
 * certificates created for a call are disposed before it returns.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.Properties;
using System.Security.Cryptography.Pkcs;
using Elteno.Dxp.Services;
using System.Security.Cryptography.X509Certificates;
using System;
using System.Text;
using System.Linq;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModTrust
{
	// Handles verification of code signing certificates
	internal sealed class ModsTrustCertificateVerifier
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ModsTrustCertificateVerifier));

		/// <summary>
		/// Source of the root certificates and their origins, read again on each VerifyCertificate
		/// call.
		/// </summary>
		private readonly ModsTrustRootCertificateCache rootCertificateCache;

		public ModsTrustCertificateVerifier(ModsTrustRootCertificateCache rootCertificateCache)
		{
			this.rootCertificateCache = rootCertificateCache;
		}

		/// <summary>
		/// Wraps one status flag and message in a one-element list, so OCSP failures are ranked the
		/// same way as chain failures; RevocationStatusUnknown with the exception text, for
		/// example, ends as a Warning through ShouldWarn.
		/// </summary>
		private static ModsTrustCachedCertificateVerificationResult CreateInvalidVerificationResult(X509Certificate2 cert,
			X509ChainStatusFlags status, string message)
		{
			var statuses = new List<X509ChainStatus>()
			{
				new X509ChainStatus()
				{
					Status = status,
					StatusInformation = message,
				}
			};
			return CreateInvalidVerificationResult(cert, statuses);
		}

		/// <summary>
		/// Builds a log message listing each status, then picks the result: a blocking status gives
		/// a Critical error, an allowed warning status gives a Warning, and anything else,
		/// including an empty list, gives the general Critical error. Only the warning path logs at
		/// Info level.
		/// </summary>
		private static ModsTrustCachedCertificateVerificationResult CreateInvalidVerificationResult(X509Certificate2 cert, List<X509ChainStatus> statusCodes)
		{
			var sb = new StringBuilder();
			sb.AppendLine("The certificate with subject " + cert.Subject + " and serial " + cert.SerialNumber +
				" could not be verified.");
			sb.AppendLine("The following verification errors occurred:");
			foreach (var status in statusCodes)
			{
				sb.AppendLine(status.Status + ":" + status.StatusInformation);
			}

			ModsTrustCachedCertificateVerificationResult result;
			if (ShouldBlock(statusCodes, out result))
			{
				Logger.WarnFormat(sb.ToString());
				return result;
			}
			else if (ShouldWarn(cert, statusCodes, out result))
			{
				Logger.InfoFormat(sb.ToString()); 
				return result;               
			}
			else
			{
				Logger.WarnFormat(sb.ToString());
				return ModsTrustCachedCertificateVerificationResult.CreateError(
					Elteno.Dxp.Framework.Properties.Resources.ModsTrustCertificateVerificationGeneralError, ModsTrustSignatureVerificationError.Severity.Critical);
			}
		}

		/// <summary>
		/// Checks revocation by OCSP for a certificate whose chain ends at a root from the server
		/// cache. The last argument to ValidateStatus is true only when the origin has no server
		/// origin and is not an additional root certificate. The result is success with a store
		/// built from the origin unless ValidateStatus throws.
		/// </summary>
		private static ModsTrustCachedCertificateVerificationResult CheckServerCertificateRevocation(
			X509Certificate2 cert,
			X509Certificate2 chainRoot,
			ModsTrustRootCertificateOrigin origin)
		{
			try
			{
				bool allOcspServerUnavailable;
				X509OcspValidator.ValidateStatus(cert, chainRoot, false,
					origin.ServerOrigin == null && !origin.IsAdditionalRootCertificate, out allOcspServerUnavailable);

				return ModsTrustCachedCertificateVerificationResult.CreateSuccess(
					new ModsTrustCachedVerifiedCertificate(chainRoot.RawData, cert.RawData,
						new ModsTrustServerCertificateStore(origin)));
			}
			catch (OcspValidationException ex)
			{
				var chainFlags = ex.ChainStatusFlags;
				// The flags are nullable here; null, or a value without the Revoked bit, means
				// revocation could not be decided, not that the certificate is known to be
				// revoked.
				if (chainFlags == null || (((chainFlags ?? default(X509ChainStatusFlags)) & X509ChainStatusFlags.Revoked) == X509ChainStatusFlags.NoError))
				{
					// A missing flag is reported as RevocationStatusUnknown, which ShouldWarn maps
					// to a Warning rather than a block.
					var statusFlags = chainFlags ?? X509ChainStatusFlags.RevocationStatusUnknown;
					Logger.Info(
						string.Format("Failed to check revocation for certificate {0} and serial {1}, Status={2}",
							cert.Subject,
							cert.SerialNumber, statusFlags), ex);
					return CreateInvalidVerificationResult(cert, statusFlags, ex.Message);
				}
				else
				{
					var revocationTime = ex.RevocationTime;

					Logger.Info("The certificate " + cert.Subject + " and serial " + cert.SerialNumber +
						" have been revoked " +
						(revocationTime.HasValue ? string.Format("at {0}", revocationTime.Value) :
						"(with no known revocation date)"));

					// A revoked certificate with a known revocation time still yields success,
					// carrying that time in the verified certificate. Without a time, the Revoked
					// bit sends it through ShouldBlock to a Critical error.
					if (revocationTime.HasValue)
					{
						return ModsTrustCachedCertificateVerificationResult.CreateSuccess(
							new ModsTrustCachedVerifiedCertificate(chainRoot.RawData, cert.RawData,
								new ModsTrustServerCertificateStore(origin), revocationTime.Value));
					}
					return CreateInvalidVerificationResult(cert, chainFlags.Value, ex.Message);
				}
			}
		}

		/// <summary>
		/// Handles chains that end outside the server roots. It builds a fresh chain with online
		/// revocation checking, ignoring only time validity, and returns success with the Windows
		/// store type when the build succeeds. A failed build passes all of its chain statuses,
		/// unfiltered, to the ranking.
		/// </summary>
		private static ModsTrustCachedCertificateVerificationResult CheckThirdPartyCertificateRevocation(
			X509Certificate2 cert,
			X509Certificate2 chainRoot)
		{
			var thirdPartyChain = new X509Chain();
			try
			{
				thirdPartyChain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
				thirdPartyChain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
				if (!thirdPartyChain.Build(cert))
				{
					return CreateInvalidVerificationResult(cert, new List<X509ChainStatus>(thirdPartyChain.ChainStatus));
				}
				
				return ModsTrustCachedCertificateVerificationResult.CreateSuccess(
					new ModsTrustCachedVerifiedCertificate(chainRoot.RawData, cert.RawData, new ModsTrustWindowsCertificateStore()));
			}
			finally
			{
				// Clears the chain data on every exit path, whether Build succeeded or not.
				thirdPartyChain.Reset();
			}
		}

		/// <summary>
		/// Chooses the revocation check by looking up the chain's last element among the server
		/// roots. X509Certificate overrides Equals, so the lookup compares certificates by value
		/// and not by reference.
		/// </summary>
		private static ModsTrustCachedCertificateVerificationResult CheckCertificateRevocation(
			X509Certificate2 cert,
			Dictionary<X509Certificate2, ModsTrustRootCertificateOrigin> serverRootCerts,
			X509Certificate2 chainRoot)
		{
			ModsTrustRootCertificateOrigin origin;
			if (serverRootCerts.TryGetValue(chainRoot, out origin))
			{
				return CheckServerCertificateRevocation(cert, chainRoot, origin);
			}
			else
			{
				return CheckThirdPartyCertificateRevocation(cert, chainRoot);        
			}
		}

		public ModsTrustCachedCertificateVerificationResult VerifyCertificate(X509Certificate2 cert)
		{
			// Rejects a certificate whose key usage extension is missing or lacks
			// DigitalSignature, before any chain work.
			var extension = cert.Extensions["2.5.29.15"] as X509KeyUsageExtension;
			if (extension == null ||
				(extension.KeyUsages & X509KeyUsageFlags.DigitalSignature) == 0)
			{
				return ModsTrustCachedCertificateVerificationResult.CreateError(Elteno.Dxp.Framework.Properties.Resources.ModsTrustVerifyCertificateNoExtensionForDigitalSignatures, ModsTrustSignatureVerificationError.Severity.Critical);
			}

			var enhancedUsageExtension = cert.Extensions["2.5.29.37"] as X509EnhancedKeyUsageExtension;
			// The enhanced key usage extension must exist and contain the OID looked up here. A
			// missing extension makes the null-conditional yield null, so it fails the same way.
			if (enhancedUsageExtension?.EnhancedKeyUsages["1.3.6.1.5.5.7.3.3"] == null)
			{
				return ModsTrustCachedCertificateVerificationResult.CreateError(Elteno.Dxp.Framework.Properties.Resources.ModsTrustVerifyCertificateNoExtensionForCodeSigning, ModsTrustSignatureVerificationError.Severity.Critical);
			}

			var chain = new X509Chain();
			// Revocation is not checked during this build; CheckCertificateRevocation does that
			// afterwards, and only when the chain is otherwise acceptable.
			chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

			var serverRootCerts = new Dictionary<X509Certificate2, ModsTrustRootCertificateOrigin>();
			try
			{
				// Each cached root is decoded from Base64, kept with its origin for the later
				// lookup, and offered to the chain as an extra store entry. Two equal roots in the
				// cache would make Add throw.
				foreach (var kvp in rootCertificateCache.GetRootCertificates())
				{
					var rootCert = new X509Certificate2(Convert.FromBase64String(kvp.Key.Base64EncodedCertificate));
					serverRootCerts.Add(rootCert, kvp.Value);

					chain.ChainPolicy.ExtraStore.Add(rootCert);
				}

				// AllowUnknownCertificateAuthority lets Build succeed with an untrusted root, so
				// UntrustedRoot can still appear in ChainStatus and is filtered or ranked below.
				// IgnoreNotTimeValid keeps expiry from failing Build.
				chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
					X509VerificationFlags.AllowUnknownCertificateAuthority;


				bool validCert = chain.Build(cert);

				// The OCSP URLs are gathered only for this debug log line.
				var ocspUrls = GetOcspUrls(cert);
				const string sep = ", ";
				Logger.Debug("Validating " + cert.Subject + " and serial " + cert.SerialNumber + " with" +
					String.Format("UrlRetrievalTimeout: {0}", chain.ChainPolicy.UrlRetrievalTimeout) +
					String.Format(", VerificationFlags: {0}", chain.ChainPolicy.VerificationFlags) +
					String.Format(", VerificationTime: {0}", chain.ChainPolicy.VerificationTime) +
					String.Format(", RevocationFlag: {0}", chain.ChainPolicy.RevocationFlag) +
					String.Format(", RevocationMode: {0}", chain.ChainPolicy.RevocationMode) +
					String.Format(" Valid={0} Status={1}", validCert, string.Join(sep, chain.ChainStatus.Select(s=>s.Status))) +
					" OCSP Urls=" + string.Join(sep, ocspUrls));
				
				var filteredStatusCodes = new List<X509ChainStatus>();
				// The last chain element is the topmost certificate the build reached, whether or
				// not it is trusted.
				var chainRoot = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
				foreach (var status in chain.ChainStatus)
				{
					// Do not add this error if one of the server's root CAs is used.
					if (status.Status == X509ChainStatusFlags.UntrustedRoot &&
						serverRootCerts.ContainsKey(chainRoot))
					{
						continue;
					}

					// Time on different servers might induce validity time problems. Do not fail due to this.
					if (status.Status == X509ChainStatusFlags.NotTimeValid)
					{
						continue;
					}

					filteredStatusCodes.Add(status);
				}


				// Build can fail even when every status was filtered away; the empty list then
				// ends in the general Critical error.
				if (filteredStatusCodes.Count > 0 || !validCert)
				{
					return CreateInvalidVerificationResult(cert, filteredStatusCodes);
				}

				// Only a chain with no remaining statuses reaches the revocation check.
				return CheckCertificateRevocation(cert, serverRootCerts, chainRoot);
			}
			finally
			{
				// Runs on every return path and disposes each root created in this call. Results
				// built above hold RawData byte arrays taken before this disposal.
				foreach (var cert2 in serverRootCerts)
				{
					var disposableCert = new ModsTrustDisposableX509Certificate2(cert2.Key);
					disposableCert.Dispose();
				}
				
				chain.Reset();
			}
		}

		/// <summary>
		/// Returns a Critical error for the first status, in list order, that carries the Revoked
		/// or NotSignatureValid bit. When none does, result stays null.
		/// </summary>
		private static bool ShouldBlock(List<X509ChainStatus> filteredStatusCodes, out ModsTrustCachedCertificateVerificationResult result)
		{
			result = null;

			// Check if any of the hard errors are found
			foreach (var status in filteredStatusCodes)
			{
				// Bitwise test to catch both "revoked" and "partially revoked" cases
				if ((status.Status & X509ChainStatusFlags.Revoked) != 0)
				{
					result = ModsTrustCachedCertificateVerificationResult.CreateError(Elteno.Dxp.Framework.Properties.Resources.ModsTrustCertificateVerificationRevoked, ModsTrustSignatureVerificationError.Severity.Critical);
					return true;
				}
				if ((status.Status & X509ChainStatusFlags.NotSignatureValid) != 0)
				{
					result = ModsTrustCachedCertificateVerificationResult.CreateError(Elteno.Dxp.Framework.Properties.Resources.ModsTrustCertificateVerificationInvalidCertificateSignature, ModsTrustSignatureVerificationError.Severity.Critical);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns a Warning for the first status that has an allowed flag. Within one status,
		/// UntrustedRoot or PartialChain is checked before OfflineRevocation, which is checked
		/// before RevocationStatusUnknown. An untrusted root gets its own other-system message when
		/// the certificate's issuer contains the fixed root CA name.
		/// </summary>
		private static bool ShouldWarn(X509Certificate2 cert, List<X509ChainStatus> filteredStatusCodes, out ModsTrustCachedCertificateVerificationResult result)
		{
			result = null;

			// Allowed warnings for this certificate
			foreach (var status in filteredStatusCodes)
			{
				if ((status.Status & X509ChainStatusFlags.UntrustedRoot) != 0 ||
					(status.Status & X509ChainStatusFlags.PartialChain) != 0)
				{
					if (cert.Issuer.Contains("CN=TIBCO Elteno Code Trust Root CA"))
					{
						result = ModsTrustCachedCertificateVerificationResult.CreateError(Elteno.Dxp.Framework.Properties.Resources.ModsTrustCertificateVerificationErrorCertificateFromOtherEltenoSystem, ModsTrustSignatureVerificationError.Severity.Warning);
						return true;
					}
					else
					{
						result = ModsTrustCachedCertificateVerificationResult.CreateError(Elteno.Dxp.Framework.Properties.Resources.ModsTrustCertificateVerificationErrorUntrustedRoot, ModsTrustSignatureVerificationError.Severity.Warning);
						return true;
					}
				}
				if ((status.Status & X509ChainStatusFlags.OfflineRevocation) != 0)
				{
					result = ModsTrustCachedCertificateVerificationResult.CreateError(Elteno.Dxp.Framework.Properties.Resources.ModsTrustCertificateVerificationRevocationServerOffline, ModsTrustSignatureVerificationError.Severity.Warning);
					return true;
				}
				if ((status.Status & X509ChainStatusFlags.RevocationStatusUnknown) != 0)
				{
					result = ModsTrustCachedCertificateVerificationResult.CreateError(Elteno.Dxp.Framework.Properties.Resources.ModsTrustCertificateVerificationRevocationStatusUnknown, ModsTrustSignatureVerificationError.Severity.Warning);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Swallows any failure, logs it at debug level and returns an empty list, so the logging
		/// step never stops verification.
		/// </summary>
		private static List<string> GetOcspUrls(X509Certificate2 certificate)
		{
			try
			{
				return X509OcspValidator.GetOcspUrls(certificate);
			}
			catch (Exception ex)
			{
				Logger.Debug("Failed to extract OCSP urls from " + certificate.Subject + ", ignoring", ex);
			}
			return new List<string>(0);
		}

	}
}
