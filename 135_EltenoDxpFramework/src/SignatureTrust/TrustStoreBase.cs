/*
 * Public entry points that hand each trust operation to an abstract Core method for a subclass to
 * implement. Only QueryTrust adds logic of its own.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	[DoNotUseOutsideAssemblyAttribute]
	internal abstract class TrustStoreBase
	{
		protected TrustStoreBase() {}

		public void AddAuthorTrust(SignerWithRole signerWithRole)
		{
			AddAuthorTrustCore(signerWithRole);
		}

		public void RevokeModAuthorTrust(SignerWithRole signerWithRole)
		{
			RevokeAuthorTrustCore(signerWithRole);
		}

		public void AddEntityTrust(Dictionary<TypedHash, AddEntityTrustInfo> typedHashes)
		{
			AddEntityTrustCore(typedHashes);
		}

		public void RevokeEntityTrust(Set<TypedHash> typedHashes)
		{
			RevokeEntityTrustCore(typedHashes);
		}

		/// <summary>
		/// An empty query returns TrustedEntities.CreateEmpty() without calling QueryTrustCore, so
		/// implementations only ever see non-empty queries.
		/// </summary>
		public TrustedEntities QueryTrust(TrustQuery trustQuery)
		{
			if (!trustQuery.IsEmpty())
			{
				return QueryTrustCore(trustQuery);
			}
			return TrustedEntities.CreateEmpty();
		}
		protected abstract void AddAuthorTrustCore(SignerWithRole signerWithRole);
		protected abstract void RevokeAuthorTrustCore(SignerWithRole signerWithRole);
		protected abstract void AddEntityTrustCore(Dictionary<TypedHash, AddEntityTrustInfo> hashes);
		protected abstract void RevokeEntityTrustCore(Set<TypedHash> typedHashes);
		protected abstract TrustedEntities QueryTrustCore(TrustQuery trustQuery);
	}
}
