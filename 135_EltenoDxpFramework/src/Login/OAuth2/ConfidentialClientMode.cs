namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>
	/// Where confidential client settings come from: the server or app settings.
	/// </summary>
	enum ConfidentialClientMode
	{
		UseEltenoServer,
		UseAppSettings,
		/// <summary>A confidential client is always needed, so the server's registered client is used: another name of <see cref="UseEltenoServer"/>.</summary>
		Always = UseEltenoServer
	}
}
