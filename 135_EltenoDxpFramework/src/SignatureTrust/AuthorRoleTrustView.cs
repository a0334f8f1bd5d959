using System.Collections.Generic;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// The entities of one author role in the trust view: per author, with an invalid signature,
	/// and unsigned.
	/// </summary>
	internal sealed class AuthorRoleTrustView
	{
		public Dictionary<SignerWithRole, AuthorTrustView> Authors { get; } = new Dictionary<SignerWithRole, AuthorTrustView>();

		public List<InvalidSignatureEntityTrustView> InvalidSignatureEntities { get; } = new List<InvalidSignatureEntityTrustView>();

		public List<UnsignedEntityTrustView> UnsignedEntities { get; } = new List<UnsignedEntityTrustView>();
	}
}
