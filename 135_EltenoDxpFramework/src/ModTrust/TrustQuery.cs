/*
 * Pairs the set of mod hashes and the set of signer identities whose trust is to be looked up.
 * TrustedEntities filters and merges by these two sets.
 */
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class TrustQuery
	{
		private readonly Set<ModsTrustSignerIdentity> signers;
		private readonly Set<ModsTrustHash> hashes;

		public TrustQuery( Set<ModsTrustHash> hashes, Set<ModsTrustSignerIdentity> signers )
		{
			this.hashes = hashes;
			this.signers = signers;
		}


		public Set<ModsTrustSignerIdentity> Signers
		{
			get { return this.signers; }
		}


		public Set<ModsTrustHash> Hashes
		{
			get { return this.hashes; }
		}


		/// <summary>
		/// True only when both sets are empty.
		/// </summary>
		public bool IsEmpty()
		{
			return (this.hashes.Count == 0 && this.signers.Count == 0);
		}
	}
}
