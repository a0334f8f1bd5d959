/*
 * Builds the response page text, given whether an error occurred.
 */
namespace Elteno.Dxp.Framework.Login.OAuth2
{
	delegate string OAuth2ResponsePageHandler(bool hasError);
}
