namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// A type of <see cref="EntityTrustView"/> that contains signer information.
	/// </summary>
	internal sealed class SignedEntityTrustView : EntityTrustView
	{
		/// <summary>
		/// Holds the verified signature so the view can show who signed the entity.
		/// </summary>
		private readonly VerifiedSignature verifiedSignature;

		public SignedEntityTrustView(TypedHash typedHash, TrustViewEntityMetaData metaData, EntityTrustInfo trustInfo,
			VerifiedSignature verifiedSignature)
			: base(typedHash, metaData, trustInfo)
		{
			this.verifiedSignature = verifiedSignature;
		}

		public VerifiedSignature VerifiedSignature => this.verifiedSignature;
	}
}
