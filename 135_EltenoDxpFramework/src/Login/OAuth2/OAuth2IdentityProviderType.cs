namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>
	/// Kind of identity provider to sign in against.
	/// </summary>
	enum OAuth2IdentityProviderType
	{
		TibcoCloud, // Special case for our current approach, subject to change
		OpenId,
		OAuth2,
		/// <summary>Another name of <see cref="TibcoCloud"/>.</summary>
		Tibco = TibcoCloud,
		/// <summary>Another name of <see cref="OpenId"/>.</summary>
		OpenIdConnect = OpenId,
		/// <summary>A provider whose type could not be read.</summary>
		Invalid = 3
	}
}
