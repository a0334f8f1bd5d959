using System.Collections.Generic;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// One author in the trust view, with the signed entities of that author.
	/// </summary>
	internal sealed class AuthorTrustView
	{
		public AuthorTrustView(SignerWithRole signerWithRole, SignerDisplayInfo signerDisplayInfo, AuthorTrustInfo trustInfo, List<SignedEntityTrustView> signedEntities)
		{
			SignerWithRole = signerWithRole;
			SignerDisplayInfo = signerDisplayInfo;
			TrustInfo = trustInfo;
			SignedEntities = signedEntities;
		}

		public SignerWithRole SignerWithRole { get; }

		public SignerDisplayInfo SignerDisplayInfo { get; }

		public AuthorTrustInfo TrustInfo { get; }

		public List<SignedEntityTrustView> SignedEntities { get; }
	}
}
