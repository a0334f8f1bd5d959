using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	/// <summary>
	/// Static helpers that turn a script hash into an encrypted approval stamp and back, with a
	/// process-wide cache of decryption results.
	/// </summary>
	internal static class ApprovalStamp
	{
		internal static string Create(string hash)
		{
			return Cryptography.Encrypt(hash, Cryptography.ApplicationType.SingleUser);
		}

		/// <summary>
		/// Upper bound on cached entries; once the count goes past it the whole cache is dropped
		/// rather than evicting single entries.
		/// </summary>
		const int ApprovalStampDecryptionCacheLimit = 10000;
		static readonly Dictionary<string, string> approvalStampDecryptionCache = new Dictionary<string, string>();
		internal static bool TryDecryptApprovalStamp(string stamp, out string decryptedHash)
		{
			if (string.IsNullOrEmpty(stamp))
			{
				decryptedHash = null;
				return false;
			}
			// The lock is taken twice instead of around the decryption, so a slow decrypt never
			// blocks other callers; two threads may decrypt the same stamp at once and both write
			// the same result.
			lock (approvalStampDecryptionCache)
			{
				// Failed decryptions are cached too, as a null or empty hash, so a cached entry
				// with no hash reports false without decrypting again.
				if (approvalStampDecryptionCache.TryGetValue(stamp, out decryptedHash))
					return !string.IsNullOrEmpty(decryptedHash);
			}
			var decryptionResult = Cryptography.TryDecrypt(stamp, Cryptography.ApplicationType.SingleUser, out decryptedHash, false);
			lock (approvalStampDecryptionCache)
			{
				// The check is strictly greater than, so the cache holds up to 10001 entries
				// before it is cleared.
				if (approvalStampDecryptionCache.Count > ApprovalStampDecryptionCacheLimit)
				{
					approvalStampDecryptionCache.Clear();
					ScriptTrustService.Log.Debug("Approval stamp decryption cache limit was reached, clearing the cache...");
				}
				// The result is stored even when decryption failed, which keeps repeated checks of
				// an unreadable stamp cheap.
				approvalStampDecryptionCache[stamp] = decryptedHash;
			}
			return decryptionResult;
		}

		/// <summary>
		/// If the given <paramref name="script"/> matches the given <paramref name="approvalStamp"/> based on the legacy SHA1 based hash computation,
		/// computes an on-the-fly conversion of the approval stamp to the new SHA2 based hash computation.
		/// The purpose of this is to support older stamps generated until the 7.5 LTS release. After upgrading to that version, users would still not
		/// need to re-approve their scripts due to the on-the-fly conversion.
		/// </summary>
		/// <param name="approvalStamp">The approval stamp to convert.</param>
		/// <param name="script">The script that the <paramref name="approvalStamp"/> is for.</param>
		/// <param name="scriptName">The name of script.</param>
		/// <param name="scriptLanguage">The language of the script.</param>
		/// <param name="license">The license to check.</param>
		/// <returns>The stamp.</returns>
		public static string TryConvertApprovalBasedOnSha1(string approvalStamp, string script, string scriptName, string scriptLanguage,
			ILicensedFeature license)
		{
			var serviceProvider = AnalysisServices.CurrentServiceProvider;
			if (serviceProvider == null)
				return approvalStamp;
			var scriptTrustService = serviceProvider.GetService<ScriptTrustService>();
			// Conversion only happens for interactive clients; any other client type gets the
			// stamp back unchanged.
			if (scriptTrustService == null || scriptTrustService.ClientType != ClientType.Client)
				return approvalStamp;

			var licenseManager = serviceProvider.GetService<LicenseManager>();
			if (licenseManager == null || !licenseManager.IsEnabled(license))
				return approvalStamp;

			// A stamp that cannot be decrypted is returned as it is, so callers always get a
			// non-converted stamp rather than null on failure.
			if (TryDecryptApprovalStamp(approvalStamp, out string stampHash))
			{
				var scriptHashSha1 = HashComputer.ComputeOld(script);
				var scriptHashSha1_2 = HashComputer.ComputeOld2(script);
				// Both legacy variants are tried: one normalizes line endings to CRLF, the other
				// to LF, so stamps from either scheme are accepted.
				if (stampHash == scriptHashSha1 || stampHash == scriptHashSha1_2)
				{
					var scriptHashSha2 = HashComputer.Compute(script);
					// The new stamp is encrypted for the current user, so only stamps this user
					// could decrypt are ever converted.
					var convertedStamp = Create(scriptHashSha2);
					ScriptTrustService.Log.Debug($"Converted hash for {scriptName} ({scriptLanguage}) Hash:{scriptHashSha2}, OldHash:{scriptHashSha1}, OldHash2: {scriptHashSha1_2}");
					return convertedStamp;
				}
			}
			return approvalStamp;
		}
	}
}
