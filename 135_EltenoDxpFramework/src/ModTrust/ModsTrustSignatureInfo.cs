/*
 * Bundles a mod's signature, trust hash and metadata, and forwards trust operations to a
 * ModsTrustService. The signature may be null. A null signature is treated as unsigned throughout:
 * it yields no certificate, has Unsigned status, and trust is then decided by the hash alone.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal sealed class ModsTrustSignatureInfo
    {
        private readonly ITrustSignature signature;
        private readonly ModsTrustHash trustHash;
        private readonly ModsTrustMetaData metaData;

        public ModsTrustSignatureInfo(ITrustSignature signature, ModsTrustHash trustHash, ModsTrustMetaData metaData)
        {
            this.signature = signature;
            this.trustHash = trustHash;
            this.metaData = metaData;
        }

        public ModsTrustHash TrustHash
        {
            get { return trustHash; }
        }

        public ITrustSignature Signature
        {
            get { return signature; }
        }

        /// <summary>
        /// The hash is stored together with the signature status found now. If the hash is already
        /// trusted, AddModTrust ignores it and the status is not recorded.
        /// </summary>
        public void AddModHashTrust(ModsTrustService trustService)
        {
            SignatureStatus status = VerifySignature(trustService).SignatureStatus;
            trustService.AddModTrust(trustHash, new ModsTrustAddHashTrustInfo(metaData, status));
        }

        /// <summary>
        /// Signed mods are judged through their signature object, which verifies first. Unsigned
        /// mods fall back to the trust state stored for the hash.
        /// </summary>
        public ModsTrustModInfo GetModsTrustModInfo(ModsTrustService modsTrustService)
        {
            Robustness.ValidateArgumentNotNull("modsTrustService", modsTrustService);
            if (signature == null)
            {
                // no signature for the script file, check the trust store for this hash
                return modsTrustService.GetModTrustStatus(trustHash).CreateTrustInfoForModWithUnknownOrUntrustedAuthor(modsTrustService, null, metaData.Name, SignatureStatus.Unsigned);
            }
            else
            {
                // verify signature and get mod trust info from mod signature
                return signature.GetModsTrustModInfo(modsTrustService, trustHash, metaData);
            }
        }

        public bool IsTrusted(ModsTrustService modsTrustService)
        {
            return GetModsTrustModInfo(modsTrustService).IsTrusted;
        }

        public void SyncTrustIfNeeded(ModsTrustService modsTrustService)
        {
            modsTrustService.SyncTrustIfNeeded(this);
        }

        /// <summary>
        /// True only when a verified signature was produced; both errors and unsigned mods give
        /// false.
        /// </summary>
        public bool TryVerifySignature(ModsTrustService modsTrustService, out ModsTrustVerifiedSignature verifiedSignature)
        {
            ModsTrustSignatureVerificationResult result = VerifySignature(modsTrustService);
            verifiedSignature = result.VerifiedSignature;
            return verifiedSignature != null;
        }

        public ModsTrustSignatureVerificationResult VerifySignature(ModsTrustService trustService)
        {
            if (signature != null)
            {
                ModsTrustHash hashString = trustHash;
                return signature.VerifySignature(trustService, hashString);
            }
            else
            {
                return ModsTrustSignatureVerificationResult.CreateUnsigned();
            }
        }

        /// <summary>
        /// Returns null for unsigned mods, so SyncTrust skips signer resolution for them.
        /// </summary>
        public ModsTrustCachedVerifiedCertificate VerifyAndCacheSignature(ModsTrustService modsTrustService)
        {
            if (signature != null)
            {
                ModsTrustHash hashString = trustHash;
                return signature.VerifyAndCacheSignature(modsTrustService.SignatureVerificationCache, hashString);
            }
            else
            {
                return null;
            }
        }
    }
}
