namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>
	/// Where confidential client settings come from: the server or app settings.
	/// </summary>
	enum ConfidentialClientMode
	{
		UseEltenoServer,
		UseAppSettings
	}
}
