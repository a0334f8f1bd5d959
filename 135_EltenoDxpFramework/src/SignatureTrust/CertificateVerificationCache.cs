/*
 * Runs each distinct certificate through CertificateVerificationService at most once and shares
 * the outcome with every caller that asks for the same certificate. The first caller for a
 * certificate encoding creates an entry and runs the verification itself, while concurrent or
 * later callers block on that entry until its result is published. The dictionary is guarded by a
 * lock on the cache object, and each entry signals its waiters through its own monitor. Nothing
 * here removes entries, so a stored result, including an error result, is reused for the life of
 * the cache.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using log4net;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal sealed class CertificateVerificationCache
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (CertificateVerificationCache));
        private readonly CertificateVerificationService certificateVerificationService;
        /// <summary>
        /// Maps the Base64 text of a certificate's raw encoded bytes to the entry holding its
        /// verification outcome.
        /// </summary>
        private readonly Dictionary<string, CertificateVerificationCacheEntry> cache;

        public CertificateVerificationCache(CertificateVerificationService certificateVerificationService)
        {
            this.certificateVerificationService = certificateVerificationService;
            cache = new Dictionary<string, CertificateVerificationCacheEntry>();
        }

        public CachedCertificateVerificationResult VerifyCertificate(X509Certificate2 certificate)
        {
            // The key covers the full raw bytes, so two certificates share an entry only when they
            // are byte-identical; the same subject and serial alone do not match.
            var key = Convert.ToBase64String(certificate.RawData);

            var shouldPerformVerification = false;
            CertificateVerificationCacheEntry certificateCacheEntry;
            // Only the lookup and insert are locked; the verification runs outside the lock, so a
            // slow check on one certificate does not hold up lookups of other certificates.
            lock (this)
            {
                if (cache.TryGetValue(key, out certificateCacheEntry) == false)
                {
                    certificateCacheEntry = new CertificateVerificationCacheEntry();
                    cache.Add(key, certificateCacheEntry);
                    // The caller that inserted the entry becomes its only verifier; every other
                    // caller takes the waiting path below.
                    shouldPerformVerification = true;
                }
            }

            if (shouldPerformVerification)
            {
                return certificateCacheEntry.PerformVerification(certificate, certificateVerificationService);
            }

            Logger.Debug("Using cached information for " + certificate.Subject + " and serial " + certificate.SerialNumber);
            // Blocks until the verifying caller publishes a result, or returns at once if it
            // already has.
            return certificateCacheEntry.WaitForResult();
        }
    }

    /// <summary>
    /// Holds one verification result, which stays null until PerformVerification publishes it, and
    /// lets other threads wait on it.
    /// </summary>
    internal sealed class CertificateVerificationCacheEntry
    {
        private CachedCertificateVerificationResult certificateVerificationResult;

        public CachedCertificateVerificationResult WaitForResult()
        {
            lock (this)
            {
                // The loop re-checks the field after every wake, so a waiter returns only once a
                // result has been stored.
                while (certificateVerificationResult == null)
                {
                    Monitor.Wait(this);
                }

                return certificateVerificationResult;
            }
        }

        public CachedCertificateVerificationResult PerformVerification(X509Certificate2 certificate, CertificateVerificationService certificateVerificationService)
        {
            CachedCertificateVerificationResult result = null;
            try
            {
                result = certificateVerificationService.VerifyCertificate(certificate);
                return result;
            }
            catch (Exception)
            {
                // If the service throws, waiters receive a critical general error, while the
                // exception still propagates to the verifying caller.
                result = CachedCertificateVerificationResult.CreateError(Properties.Resources.SignatureTrust_CertificateVerificationGeneralError, SignatureVerificationError.Severity.Critical);
                throw;
            }
            finally
            {
                // Publishing in finally covers both the success and the exception path; PulseAll
                // wakes every thread blocked in WaitForResult.
                lock (this)
                {
                    certificateVerificationResult = result;
                    Monitor.PulseAll(this);
                }
            }
        }
    }
}
