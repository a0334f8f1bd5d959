/*
 * Decides whether a code-signing certificate is trusted and, if it is not, how severely it is
 * rejected. The public VerifyCertificate optionally switches to the process identity, then
 * requires digital-signature key usage and the code-signing enhanced key usage. It builds an
 * X509Chain with revocation off and the server-distributed roots in the extra store, then drops
 * the status codes it expects. A clean chain goes on to a revocation step chosen by its root:
 * roots in the server-distributed set are checked through OCSP with X509OcspValidator, and other
 * roots through a second chain build with online revocation, each skippable by flag. Failing
 * statuses are turned into results by ShouldBlock (critical) and ShouldWarn (warning), with a
 * critical general error as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using log4net;

using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal sealed class CertificateVerifier
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (CertificateVerifier));

        /// <summary>
        /// Server-supplied roots with their origins; they are decoded into new X509Certificate2
        /// objects on every verification and disposed afterwards.
        /// </summary>
        private readonly IDictionary<ServerRootCertificate, RootCertificateOrigin> serverDistributedRootCertificates;

        public CertificateVerifier(IDictionary<ServerRootCertificate, RootCertificateOrigin> serverDistributedRootCertificates)
        {
            this.serverDistributedRootCertificates = serverDistributedRootCertificates;
        }

        /// <summary>
        /// Wraps a single flag and message as a one-element status list so that it goes through the
        /// same block and warn mapping.
        /// </summary>
        private static CachedCertificateVerificationResult CreateInvalidVerificationResult(X509Certificate2 cert, X509ChainStatusFlags status, string message)
        {
            var statusCodes = new List<X509ChainStatus> { new X509ChainStatus { Status = status, StatusInformation = message } };
            return CreateInvalidVerificationResult(cert, statusCodes);
        }

        /// <summary>
        /// Builds a log text listing every status, then checks ShouldBlock before ShouldWarn, so a
        /// blocking state wins over a warning anywhere in the list; for example, [UntrustedRoot,
        /// Revoked] yields the critical revoked error rather than the untrusted-root warning.
        /// </summary>
        private static CachedCertificateVerificationResult CreateInvalidVerificationResult(X509Certificate2 cert, List<X509ChainStatus> statusCodes)
        {
            var errors = new StringBuilder();
            errors.AppendLine("The certificate with subject " + cert.Subject + " and serial " + cert.SerialNumber + " could not be verified.");
            errors.AppendLine("The following verification errors occurred:");

            foreach (var status in statusCodes)
            {
                errors.AppendLine(status.Status + ":" + status.StatusInformation);
            }

            CachedCertificateVerificationResult result;
            if (ShouldBlock(statusCodes, out result))
            {
                // Blocking outcomes are logged at warn level and warning outcomes at info level.
                Logger.WarnFormat(errors.ToString());
                return result;
            }
            if (ShouldWarn(cert, statusCodes, out result))
            {
                Logger.InfoFormat(errors.ToString());
                return result;
            }
            
            // Statuses that neither block nor warn, and an empty list, end here as a critical
            // general error.
            Logger.WarnFormat(errors.ToString());
            return CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_CertificateVerificationGeneralError,
                                                                   SignatureVerificationError.Severity.Critical);
        }

        /// <summary>
        /// Checks a certificate under a server-distributed root through OCSP; if the validator
        /// returns without throwing, the certificate counts as not revoked.
        /// </summary>
        private static CachedCertificateVerificationResult CheckServerCertificateRevocation(X509Certificate2 cert, X509Certificate2 chainRoot, RootCertificateOrigin origin)
        {
            try
            {
                bool _;
                // The boolean out value is discarded; only whether the call throws decides the
                // outcome.
                X509OcspValidator.ValidateStatus(cert, chainRoot, requireOcsp: false, trustUnknownResults: origin.IsIssuedByCurrentServer, out _);
                
                // the certificate is not revoked
                return CachedCertificateVerificationResult.CreateSuccess(new CachedVerifiedCertificate(chainRoot.RawData, cert.RawData, new ServerCertificateStore(origin)));
            }
            catch (OcspValidationException ex)
            {
                var chainStatusFlags = ex.ChainStatusFlags;
                // The Revoked bit is tested as a mask, so it is detected even when it is combined
                // with other flags.
                if (chainStatusFlags.HasValue && (chainStatusFlags & X509ChainStatusFlags.Revoked) != X509ChainStatusFlags.NoError)
                {
                    var revocationTime = ex.RevocationTime;
                    Logger.Info("The certificate " + cert.Subject + " and serial " + cert.SerialNumber + " have been revoked " +
                                (revocationTime.HasValue ? String.Format("at {0}", revocationTime.Value) : "(with no known revocation date)"));

                    // A revoked certificate with a known revocation time still produces a success
                    // result that carries that time. Without a time, the flags holding Revoked go
                    // to CreateInvalidVerificationResult, where ShouldBlock turns them into the
                    // critical revoked error.
                    if (revocationTime.HasValue)
                    {
                        return CachedCertificateVerificationResult.CreateSuccess(new CachedVerifiedCertificate(chainRoot.RawData, cert.RawData, new ServerCertificateStore(origin), revocationTime.Value, false));
                    }
                    return CreateInvalidVerificationResult(cert, chainStatusFlags.Value, ex.Message);
                }

                // Other OCSP failures without flags default to RevocationStatusUnknown, which
                // ShouldWarn maps to a warning instead of a block.
                X509ChainStatusFlags status = ex.ChainStatusFlags.GetValueOrDefault(X509ChainStatusFlags.RevocationStatusUnknown);
                Logger.Info($"Failed to check revocation for certificate {cert.Subject} and serial {cert.SerialNumber}, Status={status}", ex);
                return CreateInvalidVerificationResult(cert, status, ex.Message);
            }
        }

        /// <summary>
        /// Checks revocation for a certificate whose root is not server-distributed, using a fresh
        /// chain that relies on the machine's own trust.
        /// </summary>
        private static CachedCertificateVerificationResult CheckThirdPartyCertificateRevocation(X509Certificate2 cert, X509Certificate2 chainRoot)
        {
            using (var thirdPartyChain = new X509Chain())
            {
                //a true third party code certs can expire, but before elteno9-7 there are some legacy certs valid for 
                // use until 2024 that have now expired. we flag this case as "not trusted" instead of an error.
                thirdPartyChain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                // Revocation is checked online in this build, unlike the first build, which ran
                // with revocation off.
                thirdPartyChain.ChainPolicy.RevocationMode = X509RevocationMode.Online;

                // Every status of this chain goes to CreateInvalidVerificationResult unfiltered;
                // for example, OfflineRevocation becomes a warning and Revoked a critical error.
                if (!thirdPartyChain.Build(cert))
                {
                    return CreateInvalidVerificationResult(cert, new List<X509ChainStatus>(thirdPartyChain.ChainStatus));
                }

                // The stored root is the chainRoot from the first build, not the root of this
                // second chain.
                return CachedCertificateVerificationResult.CreateSuccess(new CachedVerifiedCertificate(chainRoot.RawData, cert.RawData, new WindowsCertificateStore()));
            }
        }

        /// <summary>
        /// Selects the revocation path: roots found in the server-distributed set go to the server
        /// path, and any other root goes to the third-party path.
        /// </summary>
        private static CachedCertificateVerificationResult CheckCertificateRevocation(X509Certificate2 cert,
                                                                                      Dictionary<X509Certificate2,
                                                                                          RootCertificateOrigin> serverDistributedRootCerts,
                                                                                      X509Certificate2 chainRoot,
                                                                                      bool verifyThirdPartyCertificateWithoutRevocationCheck,
                                                                                      bool verifyEltenoCertificateWithoutRevocationCheck)
        {
            if (serverDistributedRootCerts.TryGetValue(chainRoot, out var rootCertificateOrigin))
            {
                // The Elteno skip applies only when the flag is set and the root was not issued by
                // the current server; roots issued by the current server always go through OCSP.
                if (verifyEltenoCertificateWithoutRevocationCheck && !rootCertificateOrigin.IsIssuedByCurrentServer)
                {
                    return CachedCertificateVerificationResult.CreateSuccess(new CachedVerifiedCertificate(chainRoot.RawData, cert.RawData, new ServerCertificateStore(rootCertificateOrigin)));
                }
                return CheckServerCertificateRevocation(cert, chainRoot, rootCertificateOrigin);
            }
            
            // Does not use the full certificate chain
            if (verifyThirdPartyCertificateWithoutRevocationCheck)
            {
                return CachedCertificateVerificationResult.CreateSuccess(new CachedVerifiedCertificate(chainRoot.RawData, cert.RawData, new WindowsCertificateStore()));
            }

            return CheckThirdPartyCertificateRevocation(cert, chainRoot);
        }

        /// <summary>
        /// When the process-identity flag is set, the whole check, including chain building and
        /// revocation, runs inside ImpersonateToProcessIdentity; the identity in effect beforehand
        /// is logged first.
        /// </summary>
        public CachedCertificateVerificationResult VerifyCertificate(X509Certificate2 certificate, bool verifyCertificateUsingProcessIdentity, bool verifyThirdPartyCertificateWithoutRevocationCheck, bool verifyEltenoCertificateWithoutRevocationCheck)
        {
            if (!verifyCertificateUsingProcessIdentity)
            {
                return VerifyCertificate(certificate, verifyThirdPartyCertificateWithoutRevocationCheck, verifyEltenoCertificateWithoutRevocationCheck);
            }

            var user = WindowsIdentityHandler.GetCurrentWindowsUserInfo();
            Logger.Debug("Reverting to process identity when validating certificate. Identity before reverting: " + user + ".");

            return WindowsIdentityHandler.ImpersonateToProcessIdentity(() => VerifyCertificate(certificate, verifyThirdPartyCertificateWithoutRevocationCheck, verifyEltenoCertificateWithoutRevocationCheck));
        }

        const string KeyUsageOid = "2.5.29.15";
        const string EnhancedKeyUsageOid = "2.5.29.37";
        const string CodeSigningOid = "1.3.6.1.5.5.7.3.3";

        /// <summary>
        /// Runs the checks in a fixed order: key usage, then enhanced key usage, then the chain
        /// build, then the revocation step. The first failure returns at once.
        /// </summary>
        private CachedCertificateVerificationResult VerifyCertificate(X509Certificate2 cert, bool verifyThirdPartyCertificateWithoutRevocationCheck, bool verifyEltenoCertificateWithoutRevocationCheck)
        {
            var user = WindowsIdentityHandler.GetCurrentWindowsUserInfo();
            Logger.Debug("Validating certificate using identity " + user + ".");

            // The as-cast yields null when the extension is missing or is not a key usage
            // extension; both cases fail before any chain is built.
            var keyUsageExtension = cert.Extensions[KeyUsageOid] as X509KeyUsageExtension;
            if (keyUsageExtension == null || (keyUsageExtension.KeyUsages & X509KeyUsageFlags.DigitalSignature) == 0)
            {
                return CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_VerifyCertificateNoExtensionForDigitalSignatures, SignatureVerificationError.Severity.Critical);
            }

            var enhancedKeyUsageExtension = cert.Extensions[EnhancedKeyUsageOid] as X509EnhancedKeyUsageExtension;
            // Fails when the enhanced key usage extension is missing or does not list the
            // code-signing OID.
            if (enhancedKeyUsageExtension?.EnhancedKeyUsages[CodeSigningOid] == null)
            {
                return CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_VerifyCertificateNoExtensionForCodeSigning, SignatureVerificationError.Severity.Critical);
            }

            using (var chain = new X509Chain())
            {
                // Revocation is off in this first build; it is handled afterwards by
                // CheckCertificateRevocation, and only for chains that pass.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                var serverDistributedRootCertsWithOrigin = new Dictionary<X509Certificate2, RootCertificateOrigin>();

                try
                {
                    // Each root goes into the dictionary, for the later origin lookup, and into
                    // ExtraStore, so the chain can reach roots that are not in the machine store.
                    foreach (var entry in serverDistributedRootCertificates)
                    {
                        var x509Certificate = new X509Certificate2(Convert.FromBase64String(entry.Key.Base64EncodedCertificate));
                        serverDistributedRootCertsWithOrigin.Add(x509Certificate, entry.Value);
                        chain.ChainPolicy.ExtraStore.Add(x509Certificate);
                    }

                    // The VerificationTime is changed with the VerifyCertDate setting so we cannot use just
                    // IgnoreNotTimeValid. AllowUnknownCertificateAuthority will be ignored if the certificate
                    // chain terminates in a self-signed certificate - that check is always performed.
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid | X509VerificationFlags.AllowUnknownCertificateAuthority;

                    // The Build result does not return early; the statuses are filtered first and
                    // the result is combined with them below.
                    var valid = chain.Build(cert);

                    // OCSP URLs are used only in the debug log; GetOcspUrls returns an empty list
                    // if extraction fails.
                    var ocspUrls = GetOcspUrls(cert);
                    const string joinString = ", ";
                    Logger.Debug("Validating " + cert.Subject + " and serial " + cert.SerialNumber + " with"
                        + $"UrlRetrievalTimeout: {chain.ChainPolicy.UrlRetrievalTimeout}"
                        + $", VerificationFlags: {chain.ChainPolicy.VerificationFlags}"
                        + $", VerificationTime: {chain.ChainPolicy.VerificationTime}"
                        + $", RevocationFlag: {chain.ChainPolicy.RevocationFlag}"
                        + $", RevocationMode: {chain.ChainPolicy.RevocationMode}"
                        + $" Valid={valid} Status={string.Join(joinString, chain.ChainStatus.Select(s => s.Status))}"
                        + $" OCSP Urls={string.Join(joinString, ocspUrls)}");

                    var filteredStatus = new List<X509ChainStatus>();
                    // The last element is the top of the chain that was built; for a partial chain
                    // it is the topmost certificate that could be found.
                    X509Certificate2 chainRoot = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                    foreach (var status in chain.ChainStatus)
                    {
                        // Ignore untrusted root certificate error as we do supply the root certificate that
                        // isn't trusted by the user's computer.
                        // Keep "PartialChain", because the certificate might just be signed by a certificate
                        // that is not a root certificate.
                        if (status.Status == X509ChainStatusFlags.UntrustedRoot && serverDistributedRootCertsWithOrigin.ContainsKey(chainRoot))
                            continue;
                        // X509Chain.Build isn't actually able to see past NotTimeValid errors in the middle of the chain
                        if (status.Status == X509ChainStatusFlags.NotTimeValid)
                            continue;
                        filteredStatus.Add(status);
                    }

                    // Either remaining statuses or a failed Build make the certificate invalid; if
                    // Build failed and every status was filtered out, the empty list still ends as
                    // the critical general error.
                    if (filteredStatus.Count > 0 || !valid)
                    {
                        return CreateInvalidVerificationResult(cert, filteredStatus);
                    }
                    // Only a chain with no remaining statuses and a successful Build reaches the
                    // revocation step.
                    return CheckCertificateRevocation(cert, serverDistributedRootCertsWithOrigin, chainRoot, verifyThirdPartyCertificateWithoutRevocationCheck,
                                                      verifyEltenoCertificateWithoutRevocationCheck);
                }
                finally
                {
                    // Disposal runs on every path, including after the revocation step, because
                    // that step is called inside the try; results keep copies of RawData, not
                    // these certificate objects.
                    foreach (var kvp in serverDistributedRootCertsWithOrigin)
                    {
                        kvp.Key.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first status that carries Revoked or NotSignatureValid; within a single
        /// status, Revoked is tested first.
        /// </summary>
        private static bool ShouldBlock(List<X509ChainStatus> filteredStatusCodes, out CachedCertificateVerificationResult result)
        {
            result = null;
            foreach (var status in filteredStatusCodes)
            {
                if ((status.Status & X509ChainStatusFlags.Revoked) != 0)
                {
                    result = CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_CertificateVerificationRevoked, SignatureVerificationError.Severity.Critical);
                    return true;
                }
                if ((status.Status & X509ChainStatusFlags.NotSignatureValid) != 0)
                {
                    result = CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_CertificateVerificationInvalidCertificateSignature, SignatureVerificationError.Severity.Critical);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a warning for the first status that matches, testing in each status untrusted
        /// root or partial chain, then offline revocation, then unknown revocation; a status
        /// carrying both OfflineRevocation and RevocationStatusUnknown gives the offline message.
        /// </summary>
        private static bool ShouldWarn(X509Certificate2 cert, List<X509ChainStatus> filteredStatusCodes, out CachedCertificateVerificationResult result)
        {
            result = null;
            foreach (var status in filteredStatusCodes)
            {
                if ((status.Status & X509ChainStatusFlags.UntrustedRoot) != 0 || (status.Status & X509ChainStatusFlags.PartialChain) != 0)
                {
                    // An issuer containing either of the two root CA common names checked here
                    // gets the other-system warning instead of the generic untrusted-root warning.
                    if (cert.Issuer.ContainsOrdinal("CN=Elteno Code Trust Root CA") || cert.Issuer.ContainsOrdinal("CN=TIBCO Elteno Code Trust Root CA"))
                    {
                        result = CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_CertificateVerificationErrorCertificateFromOtherEltenoSystem, SignatureVerificationError.Severity.Warning);
                        return true;
                    }
                    result = CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_CertificateVerificationErrorUntrustedRoot, SignatureVerificationError.Severity.Warning);
                    return true;
                }
                if ((status.Status & X509ChainStatusFlags.OfflineRevocation) != 0)
                {
                    result = CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_CertificateVerificationRevocationServerOffline, SignatureVerificationError.Severity.Warning);
                    return true;
                }
                if ((status.Status & X509ChainStatusFlags.RevocationStatusUnknown) != 0)
                {
                    result = CachedCertificateVerificationResult.CreateError(Resources.SignatureTrust_CertificateVerificationRevocationStatusUnknown, SignatureVerificationError.Severity.Warning);
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Any exception is logged at debug level and turned into an empty list, so a failure to
        /// read the URLs cannot change the verification outcome.
        /// </summary>
        private static List<string> GetOcspUrls(X509Certificate2 certificate)
        {
            try
            {
                return X509OcspValidator.GetOcspUrls(certificate);
            } catch (Exception e)
            {
                Logger.Debug("Failed to extract OCSP urls from "+certificate.Subject+", ignoring", e);
            }
            return new List<string>(0);
        }
    }
}
