/*
 * Refreshes an expired adapter token through an OAuth2 authorization server, using the token's
 * refresh token. TryRefreshToken rejects missing settings or a token without a refresh token,
 * exchanges the refresh token through OAuth2AuthenticationHelper, and builds the refreshed token
 * from the response. CreateError turns an AuthenticationException into a token error whose retry
 * flag depends on the OAuth2 error code.
 */
using System.Collections.Generic;
using System.Security.Authentication;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using LogManager = log4net.LogManager;
using ILog = log4net.ILog;

namespace Elteno.Dxp.Data.Access.Authentication
{
	internal sealed class AuthorizationServerTokenRefresher : ITokenRefresher
	{
		static readonly log4net.ILog Logger = LogManager.GetLogger("AuthorizationServerTokenRefresher");

		public DataAdapterMethodError TryRefreshToken(TokenAuthenticationSettings tokenSettings, AdapterToken expiredToken, out AdapterToken refreshedToken)
		{
			if (tokenSettings == null)
			{
				Logger.Debug("The token has expired but no settings for refreshing tokens are available.");
				var noTokenSettingsError = DataAdapterMethodError.CreateTokenError(Resources.DataAdapterTokenRefreshError_TokenRefreshIsNotSupported);
				refreshedToken = null;
				return noTokenSettingsError;
			}

			if (!expiredToken.HasRefreshToken)
			{
				Logger.DebugFormat("Could not refresh expired token with key {0} (no available refresh token).", expiredToken.Key);
				refreshedToken = null;
				return DataAdapterMethodError.CreateTokenError(Resources.DataAdapterTokenRefreshError_TokenRefreshIsNotSupported);
			}

			AdapterToken newToken;
			try
			{
				// The cast picks the overload that takes a string.
				var settings = tokenSettings.ToOAuth2AuthenticationSettings((string)null);
				var response = OAuth2AuthenticationHelper.GetNewTokensUsingRefreshToken(settings, expiredToken.RefreshToken);

				var attributes = response.Attributes;
				var expires = response.Expires;
				var scope = OAuth2Scope.Create(response.Scope);
				// The resource is reset to OAuth2Resource.Empty, while the access token, refresh
				// token, scope, expiry and attributes all come from the response.
				newToken = expiredToken.CreateRefreshed(response.AccessToken, response.RefreshToken, scope, OAuth2Resource.Empty, expires, attributes);
			}
			catch (AuthenticationException e)
			{
				Logger.ErrorFormat("Could not refresh expired token with key: '{0}'.", expiredToken.Key);

				refreshedToken = null;
				return CreateError(e);
			}

			// A response without an access token is reported as a refresh error marked
			// irrevocable.
			if (newToken == null || !newToken.HasAccessToken)
			{
				refreshedToken = null;
				return DataAdapterMethodError.CreateTokenRefreshError(Resources.DataAdapterTokenRefreshError_UnknownError, isIrrevocable: true);
			}

			refreshedToken = newToken;
			return null;
		}

		static DataAdapterMethodError CreateError(System.Exception exception)
		{
			ExceptionHelper.TryGetContextualData<OAuth2TokenErrorCode>(exception, out var errorCode);
			// When no code is attached to the exception, Unknown is used. For example, a plain
			// AuthenticationException with no contextual data gives Unknown, so retryMayHelp is
			// false.
			if (errorCode == null)
				errorCode = OAuth2TokenErrorCode.Unknown;

			// Retrying is flagged as helpful for every code except InvalidRequest and Unknown.
			var retryMayHelp =
				errorCode != OAuth2TokenErrorCode.InvalidRequest &&
				errorCode != OAuth2TokenErrorCode.Unknown;

			return DataAdapterMethodError.CreateTokenError(
				ExceptionHelper.GetuserMessageOrDefault(exception, Resources.DataAdapterTokenRefreshError_UnknownError),
				new List<LocalizedKeyValuePair>
				{
					new LocalizedKeyValuePair(Resources.DataAdapterErrorDetailsLabel, exception.Message)
				},
				retryMayHelp);
		}
	}
}
