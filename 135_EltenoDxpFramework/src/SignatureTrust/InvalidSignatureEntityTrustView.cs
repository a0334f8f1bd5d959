/*
 * View for an entity whose signature failed verification; it adds the SignatureVerificationError
 * to the hash, metadata and trust info held by the base.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Provides information on why the signature was invalid
    /// Signature statuses: Invalid
    /// </summary>
    internal sealed class InvalidSignatureEntityTrustView : EntityTrustView
    {
        public InvalidSignatureEntityTrustView(TypedHash typedHash, TrustViewEntityMetaData metaData, EntityTrustInfo trustInfo, SignatureVerificationError error)
            : base(typedHash, metaData, trustInfo)
        {
            // The error is stored unchanged and exposed read-only next to the trust info.
            this.error = error;
        }

        public SignatureVerificationError Error
        {
            get
            {
                return this.error;
            }
        }

        private readonly SignatureVerificationError error;
    }
}
