using System;
using System.Security.Authentication;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>
	/// Signs a user in to a server that uses its own OAuth2 authorization server: in the web browser,
	/// with a user name and password, or by renewing the tokens with a refresh token. The client
	/// registration (client id and secret) is the one the server information holds.
	/// </summary>
	internal sealed class OAuth2AuthenticationFlow
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(OAuth2AuthenticationFlow));

		private readonly ServerInformation serverInformation;
		private readonly bool rememberMe;

		/// <summary>
		/// Creates the flow for <paramref name="serverInformation"/>; refresh tokens are asked for only
		/// when the user lets the login be remembered and the server gives them.
		/// </summary>
		public OAuth2AuthenticationFlow(ServerInformation serverInformation, bool rememberMe)
		{
			Robustness.ValidateArgumentNotNull("serverInformation", serverInformation);
			this.serverInformation = serverInformation;
			this.rememberMe = rememberMe;
		}

		/// <summary>
		/// The text shown while the user logs in in the web browser.
		/// </summary>
		public static string ProgressMessage
		{
			get { return Resources.OAuth2_Authentication_ProgressMessage; }
		}

		/// <summary>
		/// Registers this client at the authorization server's registration endpoint (OAuth 2.0
		/// dynamic client registration, RFC 7591) with the given software statement. On success
		/// <paramref name="response"/> holds the issued client id and secret and null is returned;
		/// otherwise the error is returned and <paramref name="response"/> is left as it was.
		/// </summary>
		public static Exception TryRegisterClient(string softwareStatement, Uri registrationEndpoint, ref Elteno.Dxp.Services.OAuth2.OAuth2ClientRegistrationInformationResponse response)
		{
			if (registrationEndpoint == null || !registrationEndpoint.IsAbsoluteUri)
			{
				return new AuthenticationException("No absolute client registration endpoint is known.");
			}

			string requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<string, string> { { "software_statement", softwareStatement } });
			try
			{
				// A registration POST is not repeated, so a retry cannot register a second client.
				string result = EltenoHttpClient.ExecuteNonEltenoServerRequestWithRetry<string>(
					() =>
					{
						var request = EltenoHttpRequest.Create(registrationEndpoint, RequestOptions.Post());
						request.ContentType = "application/json";
						request.Accept = "application/json";
						request.SetBody(writer => writer.Write(requestBody));
						return request;
					},
					RetryOptions.NoDuplicates,
					registrationResponse => registrationResponse.GetBodyAsString());

				var registration = string.IsNullOrEmpty(result) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<Elteno.Dxp.Services.OAuth2.OAuth2ClientRegistrationInformationResponse>(result);
				if (registration == null || string.IsNullOrEmpty(registration.ClientId))
				{
					return new AuthenticationException(Localization.FormatInvariant("The client registration at {0} returned no client id.", registrationEndpoint));
				}

				response = registration;
				return null;
			}
			catch (Exception e) when (!(e is OutOfMemoryException))
			{
				Log.Info(Localization.FormatInvariant("Client registration at {0} failed.", registrationEndpoint), e);
				return e;
			}
		}

		/// <summary>
		/// Lets the user log in in the default web browser and gets the tokens the login gives.
		/// </summary>
		public void AuthenticateUsingBrowser(CobrandingService cobrandingService, CancellationToken cancellationToken, out string authToken, out string refreshToken)
		{
			if (!OAuth2AuthenticationHelper.TryGetRandomUnusedPort(out int port))
			{
				throw new AuthenticationException(Resources.OAuth2_Authentication_CannotLogin);
			}

			string redirectUri = Localization.FormatInvariant("http://127.0.0.1:{0}/", port);
			OAuth2ResponsePageHandler responsePage = hasError => cobrandingService == null
				? (hasError ? Resources.OAuth2_Authentication_Failed : Resources.OAuth2_Authentication_Successful)
				: cobrandingService.GetOAuthResponsePage(hasError, null, null);
			var response = OAuth2AuthenticationHelper.GetTokensUsingBrowser(CreateSettings(redirectUri), responsePage, cancellationToken);
			GetTokens(response, out authToken, out refreshToken);
		}

		/// <summary>
		/// Gets tokens for a user name and password.
		/// </summary>
		public void AuthenticateUsingUsernamePassword(string userName, string password, out string authToken, out string refreshToken)
		{
			var response = OAuth2AuthenticationHelper.GetTokensUsingPassword(CreateSettings(null), userName, password);
			GetTokens(response, out authToken, out refreshToken);
		}

		/// <summary>
		/// Gets new tokens with <paramref name="currentRefreshToken"/>; false, with the reason in <paramref name="error"/>, when the server refuses.
		/// </summary>
		public bool TryAuthenticateUsingRefreshToken(string currentRefreshToken, out string authToken, out string refreshToken, out Exception error)
		{
			authToken = null;
			refreshToken = null;
			error = null;
			try
			{
				var response = OAuth2AuthenticationHelper.GetNewTokensUsingRefreshToken(CreateSettings(null), currentRefreshToken);
				GetTokens(response, out authToken, out refreshToken);
				// A server that gives no new refresh token lets the old one be used again.
				if (string.IsNullOrEmpty(refreshToken))
				{
					refreshToken = currentRefreshToken;
				}
				return true;
			}
			catch (Exception e) when (!(e is OutOfMemoryException))
			{
				Log.Info("Could not renew the OAuth2 tokens with the refresh token.", e);
				error = e;
				return false;
			}
		}

		private OAuth2AuthenticationSettings CreateSettings(string redirectUri)
		{
			if (serverInformation.OAuth2TokenEndpoint == null)
			{
				throw new AuthenticationException(Localization.FormatInvariant("The server {0} names no OAuth2 token endpoint.", serverInformation.Uri));
			}

			bool useRefreshTokens = rememberMe && serverInformation.UseOAuth2RefreshToken;
			string scope = useRefreshTokens ? "openid offline_access" : "openid";
			string tokenEndpointAuthMethod = string.IsNullOrEmpty(serverInformation.OAuth2ClientSecret) ? OAuth2AuthenticationHelper.ClientSecretPost : OAuth2AuthenticationHelper.ClientSecretBasic;
			return new OAuth2AuthenticationSettings(
				scope,
				false,
				null,
				serverInformation.OAuth2ClientId,
				serverInformation.OAuth2ClientSecret,
				ToAbsolute(serverInformation.OAuth2AuthorizationEndpoint),
				ToAbsolute(serverInformation.OAuth2TokenEndpoint),
				tokenEndpointAuthMethod,
				redirectUri,
				useRefreshTokens);
		}

		private string ToAbsolute(Uri endpoint)
		{
			if (endpoint == null)
			{
				return null;
			}
			return endpoint.IsAbsoluteUri ? endpoint.AbsoluteUri : serverInformation.GetAbsoluteUri(endpoint.OriginalString).AbsoluteUri;
		}

		private static void GetTokens(OAuth2AuthenticationResponse response, out string authToken, out string refreshToken)
		{
			if (response == null || string.IsNullOrEmpty(response.AccessToken))
			{
				throw new AuthenticationException(Resources.OAuth2_Authentication_Failed);
			}
			authToken = response.AccessToken;
			refreshToken = response.RefreshToken;
		}
	}
}
