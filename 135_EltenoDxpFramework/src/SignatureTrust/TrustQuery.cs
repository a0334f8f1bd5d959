using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Names the typed hashes and signers whose trust is to be looked up.
	/// </summary>
	internal sealed class TrustQuery
	{
		private readonly Set<TypedHash> typedHashes;
		private readonly Set<SignerWithRole> signersWithRole;

		public TrustQuery(Set<TypedHash> typedHashes, Set<SignerWithRole> signersWithRole)
		{
			this.typedHashes = typedHashes;
			this.signersWithRole = signersWithRole;
		}

		public Set<TypedHash> TypedHashes => this.typedHashes;

		public Set<SignerWithRole> SignersWithRole => this.signersWithRole;

		/// <summary>
		/// True only when neither hashes nor signers are requested.
		/// </summary>
		public bool IsEmpty()
		{
			return this.typedHashes.Count == 0 && this.signersWithRole.Count == 0;
		}
	}
}
