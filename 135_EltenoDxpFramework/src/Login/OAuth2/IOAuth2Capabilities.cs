/*
 * Reports whether the OAuth2 client is a public client.
 */
namespace Elteno.Dxp.Framework.Login.OAuth2
{
	interface IOAuth2Capabilities
	{
		bool IsPublicClient { get; }
	}
}
