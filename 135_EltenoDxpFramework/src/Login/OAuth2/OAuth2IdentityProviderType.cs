namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>
	/// Kind of identity provider to sign in against.
	/// </summary>
	enum OAuth2IdentityProviderType
	{
		TibcoCloud, // Special case for our current approach, subject to change
		OpenId,
		OAuth2
	}
}
