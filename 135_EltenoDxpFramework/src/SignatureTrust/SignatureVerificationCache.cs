/*
 * Makes sure each distinct pair of signature bytes and signed manifest bytes is verified at most
 * once. The first caller adds a cache entry and runs the verifier; concurrent or later callers
 * with equal bytes block on that entry until its result is set. Keys compare the arrays by
 * content. Entries are never removed, so results, failures included, are reused for the life of
 * the cache.
 */
using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class SignatureVerificationCache
	{
		private readonly CertificateVerificationCache certificateVerificationCache;
		private readonly ISignatureVerifier signatureVerifier;
		private readonly Dictionary<SignatureVerificationCacheKey, SignatureVerificationCacheEntry> cache;

		public SignatureVerificationCache(CertificateVerificationCache certificateVerificationCache, ISignatureVerifier signatureVerifier)
		{
			this.certificateVerificationCache = certificateVerificationCache;
			this.signatureVerifier = signatureVerifier;
			cache = new Dictionary<SignatureVerificationCacheKey, SignatureVerificationCacheEntry>();
		}

		public CachedSignatureVerificationResult VerifySignature(byte[] signatureBytes, AsicManifest manifest)
		{
			byte[] signedBytes = manifest.Bytes;
			var key = new SignatureVerificationCacheKey(signatureBytes, signedBytes);
			SignatureVerificationCacheEntry signatureVerificationCacheEntry;
			bool createdNew = false;
			// The lock covers only finding or adding the entry; verification runs outside it, so
			// callers with other keys are not held up.
			lock (this)
			{
				if (!cache.TryGetValue(key, out signatureVerificationCacheEntry))
				{
					signatureVerificationCacheEntry = new SignatureVerificationCacheEntry();
					cache.Add(key, signatureVerificationCacheEntry);
					createdNew = true;
				}
			}

			if (createdNew)
			{
				return signatureVerificationCacheEntry.PerformVerification(signatureBytes, signedBytes, signatureVerifier);
			}

			return signatureVerificationCacheEntry.WaitForResult();
		}
	}

	internal class SignatureVerificationCacheEntry
	{
		private CachedSignatureVerificationResult signatureVerificationResult;

		/// <summary>
		/// Blocks until PerformVerification stores a result; Monitor.Wait releases the lock while
		/// waiting, and the loop checks again after each wake-up.
		/// </summary>
		public CachedSignatureVerificationResult WaitForResult()
		{
			lock (this)
			{
				while (signatureVerificationResult == null)
				{
					System.Threading.Monitor.Wait(this);
				}

				return signatureVerificationResult;
			}
		}

		/// <summary>
		/// Called once per entry, by the caller that created it. If the verifier throws, waiting
		/// callers get a critical error result, and the exception still reaches this caller.
		/// </summary>
		public CachedSignatureVerificationResult PerformVerification(byte[] signatureBytes, byte[] signedBytes,
			ISignatureVerifier signatureVerifier)
		{
			CachedSignatureVerificationResult signatureVerificationResult = null;
			try
			{
				signatureVerificationResult = signatureVerifier.VerifySignatureAndCertificate(signatureBytes, signedBytes);
				return signatureVerificationResult;
			}
			catch (Exception)
			{
				signatureVerificationResult = CachedSignatureVerificationResult.CreateError(Resources.SignatureTrust_SignatureError,
					SignatureVerificationError.Severity.Critical);
				throw;
			}
			finally
			{
				lock (this)
				{
					this.signatureVerificationResult = signatureVerificationResult;
					// PulseAll wakes every waiting caller, since several may share the key.
					System.Threading.Monitor.PulseAll(this);
				}
			}
		}
	}

	internal sealed class SignatureVerificationCacheKey
	{
		private readonly byte[] signatureBytes;
		private readonly byte[] signedBytes;

		public SignatureVerificationCacheKey(byte[] signatureBytes, byte[] signedBytes)
		{
			this.signatureBytes = signatureBytes;
			this.signedBytes = signedBytes;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is SignatureVerificationCacheKey key))
			{
				return false;
			}

			return Arrays.AllElementsAreEqual(signatureBytes, key.signatureBytes) && Arrays.AllElementsAreEqual(signedBytes, key.signedBytes);
		}

		/// <summary>
		/// A rolling hash with multiplier 31 over both arrays in order, which wraps on overflow.
		/// Example: signature {1, 2} and signed bytes {3} give 1, then 33, then 31*33+3 = 1026.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			for (int i = 0; i < signatureBytes.Length; i++)
			{
				hashCode = 31 * hashCode + signatureBytes[i];
			}
			for (int i = 0; i < signedBytes.Length; i++)
			{
				hashCode = 31 * hashCode + signedBytes[i];
			}

			return hashCode;
		}
	}
}
