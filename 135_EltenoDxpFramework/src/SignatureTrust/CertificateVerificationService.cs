/*
 * Verifies one certificate and returns a cached-style result. A collection of pinned results is
 * consulted first, and only when none applies is a CertificateVerifier built over the root
 * certificates currently supplied by the root certificate cache. Three flags fixed at construction
 * decide whether the check runs under the process identity and whether revocation checks are
 * skipped for third-party or for Elteno-issued certificates. Create builds an instance from
 * application settings, a pinned collection and a root certificate cache created for the client
 * type and connectivity service.
 */
using System.Security.Cryptography.X509Certificates;

using log4net;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal sealed class CertificateVerificationService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (CertificateVerificationService));

        private readonly IRootCertificateCache rootCertificateCache;
        private readonly IPinnedCertificateCollection pinnedCertificates;
        /// <summary>
        /// When true, the verifier runs the check under the process identity instead of the current
        /// thread identity.
        /// </summary>
        private readonly bool verifyCertificateUsingProcessIdentity;
        /// <summary>
        /// When true, certificates not chaining to a server-distributed root are accepted without a
        /// revocation check.
        /// </summary>
        private readonly bool verifyThirdPartyCertificateWithoutRevocationCheck;
        /// <summary>
        /// When true, server-distributed roots that were not issued by the current server skip the
        /// OCSP check; roots issued by the current server are still checked.
        /// </summary>
        private readonly bool verifyEltenoCertificateWithoutRevocationCheck;

        public CertificateVerificationService(IRootCertificateCache rootCertificateCache, IPinnedCertificateCollection pinnedCertificates, bool verifyCertificateUsingProcessIdentity, bool verifyThirdPartyCertificateWithoutRevocationCheck,
                                              bool verifyEltenoCertificateWithoutRevocationCheck)
        {
            this.rootCertificateCache = rootCertificateCache;
            this.pinnedCertificates = pinnedCertificates;
            this.verifyCertificateUsingProcessIdentity = verifyCertificateUsingProcessIdentity;
            this.verifyThirdPartyCertificateWithoutRevocationCheck = verifyThirdPartyCertificateWithoutRevocationCheck;
            this.verifyEltenoCertificateWithoutRevocationCheck = verifyEltenoCertificateWithoutRevocationCheck;
            // Only the third-party skip is logged here; enabling the Elteno skip produces no
            // warning.
            if (verifyThirdPartyCertificateWithoutRevocationCheck)
            {
                Logger.Warn("The system is configured to skip revocation checks when verifying mod certificates. This should only be done when the machine lacks internet access.");
            }
        }

        public static CertificateVerificationService Create(ClientType currentClientType, ConnectivityService connectivityService)
        {
            var rootCertificateCache = RootCertificateCache.Create(currentClientType, connectivityService);
            // Settings are read once and copied into readonly fields, so changing them later does
            // not affect an instance that already exists.
            bool verifyCertificateUsingProcessIdentity = Settings.Default.VerifyCertificateUsingProcessIdentity;
            bool verifyThirdPartyCertificateWithoutRevocationCheck = Settings.Default.VerifyThirdPartyCertificateWithoutRevocationCheck;
            bool verifyEltenoCertificateWithoutRevocationCheck = Settings.Default.VerifyEltenoCertificateWithoutRevocationCheck;
            var pinnedCertificates = new PinnedCertificateCollection();

            return new CertificateVerificationService(
                rootCertificateCache,
                pinnedCertificates,
                verifyCertificateUsingProcessIdentity,
                verifyThirdPartyCertificateWithoutRevocationCheck,
                verifyEltenoCertificateWithoutRevocationCheck);
        }

        public CachedCertificateVerificationResult VerifyCertificate(X509Certificate2 certificate)
        {
            // A pinned result short-circuits everything: no root lookup, no chain building and no
            // revocation check happens.
            if (pinnedCertificates.TryGetPinnedVerificationResult(certificate, out var result))
            {
                return result;
            }

            // The service keeps no root list of its own; it asks the root cache for roots on every
            // call and builds a new verifier from them.
            var verifier = new CertificateVerifier(this.rootCertificateCache.GetRootCertificates());
            var verifiedCertificate = verifier.VerifyCertificate(certificate, verifyCertificateUsingProcessIdentity,
                                                                 verifyThirdPartyCertificateWithoutRevocationCheck,
                                                                 verifyEltenoCertificateWithoutRevocationCheck);
            // Only results carrying a non-blank ErrorMessage are logged; the result is returned
            // unchanged either way.
            if (!string.IsNullOrWhiteSpace(verifiedCertificate.ErrorMessage))
            {
                Logger.Debug("Verification error result for " + certificate.Subject + " was " + verifiedCertificate.ErrorMessage);
            }

            return verifiedCertificate;
        }
    }
}
