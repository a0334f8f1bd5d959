/*
 * Memoizes signature verification by the contents of the signature bytes and the signed manifest
 * bytes. The first caller for a key inserts an entry under the cache lock and verifies outside it.
 * Concurrent callers for the same key block on that entry until the result is published. Entries
 * are never removed, so error results are remembered as well.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal sealed class ModsTrustSignatureVerificationCache
    {
        private readonly ModsTrustCertificateVerificationCache certificateVerificationCache;
        private readonly IModsTrustSignatureVerifier signatureVerifier;
        private readonly Dictionary<ModsTrustSignatureVerificationCacheKey, ModsTrustSignatureVerificationCacheEntry> cache;

        public ModsTrustSignatureVerificationCache(ModsTrustCertificateVerificationCache certificateVerificationCache, IModsTrustSignatureVerifier signatureVerifier)
        {
            this.certificateVerificationCache = certificateVerificationCache;
            this.signatureVerifier = signatureVerifier;
            this.cache = new Dictionary<ModsTrustSignatureVerificationCacheKey, ModsTrustSignatureVerificationCacheEntry>();
        }

        public ModsTrustCachedSignatureVerificationResult VerifySignature(byte[] signatureBytes, AsicManifest manifest)
        {
            // The key uses the manifest's bytes, so two manifest objects with equal contents share
            // one entry.
            byte[] signedBytes = manifest.Bytes;
            ModsTrustSignatureVerificationCacheKey signatureVerificationCacheKey = new ModsTrustSignatureVerificationCacheKey(signatureBytes, signedBytes);
            ModsTrustSignatureVerificationCacheEntry signatureVerificationCacheEntry;
            bool needsVerification = false;
            // Only the lookup and insert are locked, so verifications for different keys can run
            // at the same time.
            lock (this)
            {
                if (!cache.TryGetValue(signatureVerificationCacheKey, out signatureVerificationCacheEntry))
                {
                    signatureVerificationCacheEntry = new ModsTrustSignatureVerificationCacheEntry();
                    cache.Add(signatureVerificationCacheKey, signatureVerificationCacheEntry);
                    needsVerification = true;
                }
            }
            if (needsVerification)
            {
                return signatureVerificationCacheEntry.PerformVerification(signatureBytes, signedBytes, this.signatureVerifier);
            }
            else
            {
                return signatureVerificationCacheEntry.WaitForResult();
            }
        }
    }

    internal class ModsTrustSignatureVerificationCacheEntry
    {
        private ModsTrustCachedSignatureVerificationResult signatureVerificationResult;

        /// <summary>
        /// Loops on Wait so that a wake-up before the result is set just waits again. It returns
        /// once PerformVerification's finally block publishes the result.
        /// </summary>
        public ModsTrustCachedSignatureVerificationResult WaitForResult()
        {
            lock (this)
            {
                while (this.signatureVerificationResult == null)
                {
                    System.Threading.Monitor.Wait(this);
                }
                return this.signatureVerificationResult;
            }
        }

        /// <summary>
        /// The finally block publishes the result and wakes waiters even if the verifier throws. In
        /// that case waiters receive a critical error, while the first caller gets the exception
        /// rethrown.
        /// </summary>
        public ModsTrustCachedSignatureVerificationResult PerformVerification(byte[] signatureBytes, byte[] signedBytes, IModsTrustSignatureVerifier signatureVerifier)
        {
            ModsTrustCachedSignatureVerificationResult result = null;
            try
            {
                result = signatureVerifier.VerifySignatureAndCertificate(signatureBytes, signedBytes);
            }
            catch (Exception)
            {
                result = ModsTrustCachedSignatureVerificationResult.CreateError(Properties.Resources.ModsTrustSignatureError, ModsTrustSignatureVerificationError.Severity.Critical);
                throw;
            }
            finally
            {
                lock (this)
                {
                    this.signatureVerificationResult = result;
                    System.Threading.Monitor.PulseAll(this);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Equality compares byte contents, not array references, so a freshly built key finds an
    /// existing entry.
    /// </summary>
    internal sealed class ModsTrustSignatureVerificationCacheKey
    {
        private readonly byte[] signatureBytes;
        private readonly byte[] signedBytes;

        public ModsTrustSignatureVerificationCacheKey(byte[] signatureBytes, byte[] signedBytes)
        {
            this.signatureBytes = signatureBytes;
            this.signedBytes = signedBytes;
        }

        public override bool Equals(object obj)
        {
            ModsTrustSignatureVerificationCacheKey objKey = obj as ModsTrustSignatureVerificationCacheKey;
            if (objKey == null)
                return false;
            return Arrays.AllElementsAreEqual(signatureBytes, objKey.signatureBytes) && Arrays.AllElementsAreEqual(signedBytes, objKey.signedBytes);
        }

        /// <summary>
        /// Folds both arrays with multiplier 31; in the default unchecked context overflow wraps.
        /// For example, signature {1} and signed {2} give 31*0+1 = 1, then 31*1+2 = 33.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            int signatureLength = signatureBytes.Length;
            for (int i = 0; i < signatureLength; i++)
            {
                hashCode = 31 * hashCode + signatureBytes[i];
            }
            int signedBytesLength = signedBytes.Length;
            for (int i = 0; i < signedBytesLength; i++)
            {
                hashCode = 31 * hashCode + signedBytes[i];
            }
            return hashCode;
        }
    }
}
