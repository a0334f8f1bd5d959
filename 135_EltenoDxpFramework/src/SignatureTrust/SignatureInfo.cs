/*
 * Holds one entity's signature, which may be null, with its trust hash, entity type, metadata and
 * author role. Each trust operation is passed to SignatureTrustService, keyed by a TypedHash built
 * from the hash and type. A null signature counts as unsigned: trust info gets Unsigned status,
 * verification returns an unsigned result, and caching returns null. Author trust is added only
 * when verification produces a verified signature.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Holder of document properties relevant for checking trust
    /// </summary>
    internal sealed class SignatureInfo
    {
        private readonly ITrustSignature signature;
       
        private readonly Hash trustHash;
     
        private readonly EntityType entityType;

        private readonly EntityMetaData metaData;

        private readonly AuthorRole authorRole;

        public SignatureInfo(
            ITrustSignature signature,
            Hash trustHash,
            EntityType entityType,
            EntityMetaData metaData,
            AuthorRole authorRole)
        {
            this.signature = signature;
            this.trustHash = trustHash;
            this.entityType = entityType;
            this.metaData = metaData;
            this.authorRole = authorRole;
        }

        /// <summary>
        /// A new TypedHash is built on every access from the same two fields, so equal inputs give
        /// equal keys.
        /// </summary>
        public TypedHash TypedHash => new TypedHash(trustHash, entityType);

        public ITrustSignature Signature => signature;

        public AuthorRole AuthorRole => authorRole;

        public EntityMetaData MetaData => metaData;

        public void AddEntityTrust(SignatureTrustService trustService)
        {
            var signatureVerificationResult = VerifySignature(trustService);

            // Entity trust is recorded whatever the verification outcome, with the status (valid,
            // invalid or unsigned) stored alongside.
            trustService.AddEntityTrust(TypedHash,
                new AddEntityTrustInfo(metaData, signatureVerificationResult.SignatureStatus));
        }

        /// <summary>
        /// Remove entity trust for this property
        /// </summary>
        public void RevokeEntityTrust(SignatureTrustService trustService)
        {
            trustService.RevokeEntityTrust(TypedHash);
        }

        /// <summary>
        /// Gets the trust info for the entity, based on its signature if it has one.
        /// </summary>
        public EntityTrustInfo GetEntityTrustInfo(SignatureTrustService signatureTrustService)
        {
            Robustness.ValidateArgumentNotNull("signatureTrustService", signatureTrustService);

            if (signature == null)
            {
                return signatureTrustService
                    .GetTrustState(TypedHash)
                    .CreateTrustInfoForEntityWithUnknownOrUntrustedAuthor(signatureTrustService, null, metaData,
                        SignatureStatus.Unsigned);
            }

            return signature.GetEntityTrustInfo(signatureTrustService, TypedHash, metaData, authorRole);
        }

        public bool IsTrusted(SignatureTrustService signatureTrustService)
        {
            // Each call runs the full trust evaluation again, including signature verification.
            return GetEntityTrustInfo(signatureTrustService).IsTrusted;
        }

        public void SyncTrustIfNeeded(SignatureTrustService signatureTrustService)
        {
            // Passes itself, so the service decides from this object whether any sync is needed.
            signatureTrustService.SyncTrustIfNeeded(this);
        }

        public bool TryVerifySignature(SignatureTrustService signatureTrustService, out VerifiedSignature verifiedSignature)
        {
            var resultData = this.VerifySignature(signatureTrustService);
            verifiedSignature = resultData.VerifiedSignature;
            // True only when verification produced a verified signature; an unsigned or failed
            // result gives false with a null out value.
            return verifiedSignature != null;
        }

        public SignatureVerificationResult VerifySignature(
            SignatureTrustService trustService)
        {
            if (signature == null)
            {
                return SignatureVerificationResult.CreateUnsigned();
            }

            // Passes the raw hash, not the TypedHash; the signature compares its manifest digest
            // against it.
            return signature.VerifySignature(trustService, trustHash);
        }


        public byte[] GetCertificateBytes(SignatureTrustService trustService)
        {
            // Each call re-verifies the signature to get at the certificate bytes.
            return VerifySignature(trustService).GetCertificateBytes();
        }

        public void AddAuthorTrust(SignatureTrustService trustService)
        {
            var resultData = this.VerifySignature(trustService);
            var verifiedSignature = resultData.VerifiedSignature;
            if (verifiedSignature == null)
            {
                // Unsigned or unverifiable signatures add no author trust, and nothing reports
                // this to the caller.
                return;
            }

            var signerWithRole = new SignerWithRole(verifiedSignature.Identity, AuthorRole);

            trustService.AddAuthorTrust(signerWithRole);
        }

        public CachedVerifiedCertificate VerifyAndCacheSignature(
            SignatureTrustService signatureTrustService
            )
        {
            if (signature == null)
            {
                return null;
            }

            // Uses the service's own verification cache, so repeated checks of the same signature
            // can reuse earlier results.
            return signature.VerifyAndCacheSignature(signatureTrustService.SignatureVerificationCache, trustHash);
        }
    }
}
