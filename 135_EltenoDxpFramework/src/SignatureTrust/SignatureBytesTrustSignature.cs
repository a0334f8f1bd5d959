/*
 * Detached signature over an ASiC manifest, kept as raw signature bytes plus the manifest. In a
 * zip container it is written to and read from two fixed META-INF entries, and binary
 * serialization stores the bytes as base64. Before any verification, the manifest digest must
 * equal the entity hash digest, compared ordinally. On a mismatch VerifySignature returns a
 * critical error and VerifyAndCacheSignature returns null. GetEntityTrustInfo combines the
 * verification result with hash trust and author trust.
 */
using System;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    [Immutable]
    [Serializable]
    [NotPersisted]
    internal sealed class SignatureBytesTrustSignature : ITrustSignature, ISerializable
    {
        private readonly byte[] signatureBytes;

        private readonly AsicManifest manifest;

        public SignatureBytesTrustSignature(byte[] bytes, AsicManifest manifest)
        {

            this.manifest = manifest.ValidateNotNull();
            signatureBytes = bytes.ValidateNotNull();
        }

        /// <summary>
        /// Reads the same two keys that GetObjectData writes; the signature comes back from its
        /// base64 string.
        /// </summary>
        private SignatureBytesTrustSignature(SerializationInfo info, StreamingContext context)
        {
            signatureBytes = Convert.FromBase64String(info.GetString("Signature"));
            manifest = (AsicManifest)info.GetValue("Manifest", typeof(AsicManifest));
        }

        public byte[] SignatureBytes => signatureBytes;

        public string DigestValue => manifest.DigestValue;

        public AsicManifest Manifest => manifest;
   
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design",
            "CA1062:ValidateArgumentsOfPublicMethods"),

        System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Security",
            "CA2123",
            Justification =
                "See https://social.msdn.microsoft.com/Forums/en-US/97e0e7c1-6c5e-4e6b-8129-865f21b5b7de")]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Signature", Convert.ToBase64String(signatureBytes));
            info.AddValue("Manifest", manifest);
        }

        public EntityTrustInfo GetEntityTrustInfo(
            SignatureTrustService signatureTrustService,
            TypedHash typedHash,
            EntityMetaData metaData,
            AuthorRole authorRole)
        {
            var verificationResult = VerifySignature(signatureTrustService, typedHash.Hash);

            // A critical error blocks the entity as insecure before hash or author trust is
            // consulted, so no trust grant can outweigh it.
            if (verificationResult?.Error?.SeverityLevel == SignatureVerificationError.Severity.Critical)
            {
                return metaData.CreateBlockedInsecureSignature();
            }

            var typedHashTrustState = signatureTrustService.GetTrustState(typedHash);

            // A non-critical result that has no verified signature is reported as Invalid with an
            // unknown author.
            var verifiedSignature = verificationResult.VerifiedSignature;
            if (verifiedSignature == null)
            {
                return typedHashTrustState.CreateTrustInfoForEntityWithUnknownOrUntrustedAuthor(
                    signatureTrustService, null,
                    metaData, SignatureStatus.Invalid);
            }

            // Author trust is looked up by signer identity together with the role, not by identity
            // alone.
            var signerWithRole = new SignerWithRole(verifiedSignature.Identity, authorRole);
            var identityTrustState = signatureTrustService.GetModAuthorTrustState(signerWithRole);

            return typedHashTrustState.CreateTrustInfoForSignedEntity(identityTrustState, signatureTrustService,
                verifiedSignature.SignerInfo.DisplayInfo.DisplayName, metaData);
        }

        public CachedVerifiedCertificate VerifyAndCacheSignature(SignatureVerificationCache signatureVerificationCache, Hash hash)
        {
            // A digest mismatch returns null without touching the verification cache.
            if (!StringExtensionMethods.EqualsOrdinal(manifest.DigestValue, hash.DigestValue))
            {
                return null;
            }

            var verifySignatureWithCache = signatureVerificationCache.VerifySignature(signatureBytes, manifest);
            // The cache result may hold no cached signature; the null-conditional turns that into
            // null.
            return verifySignatureWithCache.CachedVerifiedSignature?.CachedVerifiedCertificate;
        }

        public SignatureVerificationResult VerifySignature(
            SignatureTrustService signatureTrustService,
            Hash hash)
        {
            if (!StringExtensionMethods.EqualsOrdinal(manifest.DigestValue, hash.DigestValue))
            {

                // This critical error is the one GetEntityTrustInfo turns into a blocked insecure
                // signature.
                return SignatureVerificationResult.CreateError(Resources.SignatureTrust_SignatureError, SignatureVerificationError.Severity.Critical);
            }
            return signatureTrustService.VerifySignature(signatureBytes, manifest);
        }

        public override bool Equals(object other)
        {
            var otherTrustSignature = other as SignatureBytesTrustSignature;
            if (otherTrustSignature == null)
            {
                return false;
            }

            // Equal only when the manifests are equal and the signature arrays match byte for
            // byte.
            return Manifest.Equals(otherTrustSignature.Manifest)
                   && SignatureBytes.SequenceEquals(otherTrustSignature.SignatureBytes,
                       (aa, bb) => aa == bb);
        }
        
        public override int GetHashCode()
        {
            // Folds the bytes with factor 37, wrapping on overflow: for bytes [1, 2] it gives
            // (0*37+1)*37+2 = 39, then 39*37 plus the manifest hash, 1443 + m.
            return SignatureBytes.Aggregate(0, (current, b) => current * 37 + b) * 37 + Manifest.GetHashCode();
        }

        public void WriteToAsice(ZipWriter asiceWriter)
        {
            // These entry names must match the ones TryRead opens.
            using (var manifestStream = asiceWriter.Stream4Entry("META-INF/ASiCManifest.xml"))
            {
                var bytes = manifest.Bytes;
                manifestStream.Write(bytes, 0, bytes.Length);
            }

            using (var signatureStream = asiceWriter.Stream4Entry("META-INF/signature.p7s"))
            {
                signatureStream.Write(signatureBytes, 0, signatureBytes.Length);
            }
        }

        public static SignatureBytesTrustSignature TryRead(ZipReader zipReader, string contentEntryName)
        {
            using (var signatureStream = zipReader.Stream4Entry("META-INF/signature.p7s"))
            {
                // A container with no signature entry is treated as unsigned, and the caller gets
                // null.
                if (signatureStream == null)
                {
                    return null;
                }

                byte[] signature;
                using (var copy = new ChunkedMemoryStream())
                {
                    // The entry is copied into a chunked stream and then flattened to one array;
                    // the stream is disposed once the array exists.
                    signature = signatureStream.CopyContentTo(copy).ToArray();
                }

                AsicManifest manifest;
                using (var manifestStream = zipReader.Stream4Entry("META-INF/ASiCManifest.xml"))
                {
                    // The manifest is read against contentEntryName, the entry the signature is
                    // expected to cover.
                    manifest = AsicManifest.Read(manifestStream, contentEntryName);
                }

                return new SignatureBytesTrustSignature(signature, manifest);
            }
        }
    }
}
