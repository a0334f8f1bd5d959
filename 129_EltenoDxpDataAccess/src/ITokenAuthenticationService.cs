/*
 * Declares the token operations that adapters use: getting a token through a browser or by
 * exchanging an authorization code, reading the current token, refreshing an expired one, fetching
 * or extending tokens held by the server, and invalidating an integrated token. Most members take
 * a TokenAuthenticationSettings that says which token is meant.
 */
using System;
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;

#nullable enable

namespace Elteno.Dxp.Data.Access {

	[DataAccessApi]
	public interface ITokenAuthenticationService {

		string GetAuthenticationRedirectAddress(string protocol, string host);

		TokenWebAuthenticationInfo GetWebAuthenticationInfo(TokenAuthenticationSettings authenticationSettings, string redirectAddress);

		AdapterToken AuthenticateUsingBrowser(TokenAuthenticationSettings authenticationSettings, CancellationToken cancellationToken);

		/// <summary>
		/// Takes the authorization code together with the redirect address and code verifier of the
		/// same sign-in.
		/// </summary>
		AdapterToken ExchangeAuthorizationCodeForToken(string authorizationCode, TokenAuthenticationSettings authenticationSettings, string redirectAddress, string codeVerifier, CancellationToken cancellationToken);

		TokenResult GetCurrentToken(TokenAuthenticationSettings tokenSettings);

		DataAdapterMethodError TryRefreshToken(TokenAuthenticationSettings tokenSettings, AdapterToken expiredToken, out AdapterToken refreshedToken);

		Uri GetServerPublicUri();

		/// <summary>
		/// Errors are reported through the nullable DataAdapterException return, and the token
		/// comes back in the out parameter.
		/// </summary>
		DataAdapterException? GetTokenByIdFromEltenoServer(TokenAuthenticationSettings settings, string getTokenByIdEndpoint, string id, out AdapterToken? token);

		void AddResourceToStoredToken(TokenAuthenticationSettings settings, AdapterToken token);

		DataAdapterException? AddResourceToTokenFromEltenoServer(string tokenId, TokenAuthenticationSettings tokenSettings);

		DataAdapterException? AddResourceToToken(TokenAuthenticationSettings tokenSettings);

		void InvalidateIntegratedToken(AdapterToken token);
	}
}
