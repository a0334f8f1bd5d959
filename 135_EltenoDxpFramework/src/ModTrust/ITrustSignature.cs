/*
 * Contract for a mod's trust signature. It can be serialized, written into an ASiC-E zip
 * container, verified against a mod hash, and turned into the trust information shown for the mod.
 */
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModTrust
{
	[FriendVisible( true )]
	internal interface ITrustSignature : ISerializable
	{
		void WriteToAsice( ZipWriter asiceWriter );


		ModsTrustModInfo GetModsTrustModInfo( ModsTrustService modsTrustService, ModsTrustHash hash, ModsTrustMetaData metaData );


		/// <summary>
		/// Verifies the signature and saves it to the <see cref="ModsTrustSignatureVerificationCache"/>.
		/// </summary>
		ModsTrustCachedVerifiedCertificate VerifyAndCacheSignature( ModsTrustSignatureVerificationCache signatureVerificationCache, ModsTrustHash hash );


		/// <summary>
		/// Returns the verification outcome of this signature for the given mod hash.
		/// </summary>
		ModsTrustSignatureVerificationResult VerifySignature( ModsTrustService modsTrustService, ModsTrustHash hash );
	}
}
