using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	using Internal.Utilities;

	/// <summary>
	/// Holds the data of a signature
	/// </summary>
	internal interface ITrustSignature : ISerializable
	{
		/// <summary>
		/// Writes the signature to an ASICS-E format
		/// </summary>
		void WriteToAsice(ZipWriter asiceWriter);

		/// <summary>
		/// Gets a trust info for the entity, cached if possible.
		/// </summary>
		/// <param name="signatureTrustService">Trust service to be used for verification of certificate. Needed for error handling.</param>
		/// <param name="typedHash">Calculated lazy typed hash</param>
		/// <param name="metaData">Meta data of the entity</param>
		/// <param name="authorRole">State for this signing operation indicating the role the signer has</param>
		/// <returns>A trust info object based on the cache or a new created trust info object that should be added to the cache.</returns>
		EntityTrustInfo GetEntityTrustInfo(SignatureTrustService signatureTrustService, TypedHash typedHash, EntityMetaData metaData, AuthorRole authorRole);

		/// <summary>
		/// Verify the signature with the certificate. Return the certificate if the signature is a PKCS7 signature that can be verified. Also store the result in
		/// the provided <see cref="SignatureVerificationCache"/>
		/// </summary>
		/// <param name="signatureVerificationCache">Cache of known verifying results. This object is used in the event that new verification results must be stored.</param>
		/// <param name="hash">Hash of the entity the signature is assumed to be signing.</param>
		/// <returns>Returns a <see cref="CachedVerifiedCertificate"/>, may be null.</returns>
		CachedVerifiedCertificate VerifyAndCacheSignature(SignatureVerificationCache signatureVerificationCache, Hash hash);

		/// <summary>
		/// Verify the signature with the certificate. Return the result of the trust check.
		/// </summary>
		/// <param name="signatureTrustService">Trust service to be used for verification of certificate.</param>
		/// <param name="hash">Hash of the entity the signature is assumed to be signing</param>
		SignatureVerificationResult VerifySignature(SignatureTrustService signatureTrustService, Hash hash);
	}
}
