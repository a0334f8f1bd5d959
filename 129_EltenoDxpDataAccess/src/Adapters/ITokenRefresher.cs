/*
 * Refreshes an expired token, returning an error and the new token.
 */
namespace Elteno.Dxp.Data.Access.Adapters {
	internal interface ITokenRefresher {
		DataAdapterMethodError TryRefreshToken(TokenAuthenticationSettings tokenSettings, AdapterToken expiredToken, out AdapterToken refreshedToken);
	}
}
