using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Oauth2.v2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	/// <summary>
	/// Builds the consent link and turns an authorization code or a stored token into credentials
	/// plus the account e-mail. The e-mail scope is always requested so the address can be read.
	/// </summary>
	internal class GoogleAuthorizationBroker
	{
		#region Constants

		private static readonly ILog Logger = LogManager.GetLogger(typeof(GoogleAuthorizationBroker));

		#endregion

		#region Private Fields

		private readonly GoogleClientSecrets googleClientSecrets;
		private readonly string userId;
		private readonly string[] scopes;

		#endregion

		#region Constructors

		public GoogleAuthorizationBroker(GoogleOAuthSettings googleOAuthSettings)
		{
			googleClientSecrets = googleOAuthSettings.ClientSecrets;
			userId = googleOAuthSettings.UserId;
			scopes = new[]
			{
				googleOAuthSettings.ServiceScope,
				Oauth2Service.Scope.UserinfoEmail,
			};
		}

		#endregion

		/// <summary>
		/// The length is in bytes before encoding, so the string is about 4/3 as long.
		/// </summary>
		public static string GetRandomBase64Url(uint length)
		{
			var bytes = new byte[length];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return Base64UrlEncodeNoPadding(bytes);
		}

		/// <summary>
		/// Base64url per RFC 4648 without padding. For example, bytes FB FF give "+/8=" in standard
		/// base64 and "-_8" here.
		/// </summary>
		public static string Base64UrlEncodeNoPadding(byte[] buffer) =>
			Convert.ToBase64String(buffer)
				.ReplaceOrdinal("+", "-")
				.ReplaceOrdinal("/", "_")
				.ReplaceOrdinal("=", string.Empty);

		#region Public Methods

		/// <summary>
		/// access_type=offline asks for a refresh token. The prompt forces the consent screen so
		/// that a refresh token is returned on every sign-in. The redirect address must exactly
		/// match the one later used in the code exchange.
		/// </summary>
		public string BuildAuthUrl(string redirectUrl, string state)
		{
			Robustness.ValidateArgumentNotNull(nameof(redirectUrl), redirectUrl);
			Robustness.ValidateArgumentNotNull(nameof(state), state);
			const string AuthorizationServerUrl = "https://accounts.google.com/o/oauth2/auth";
			var authUrl = new StringBuilder(AuthorizationServerUrl + "?");
			authUrl.Append("access_type=offline&");
			authUrl.AppendFormatInvariant("scope={0}&", Uri.EscapeDataString(string.Join(" ", scopes)));
			authUrl.AppendFormatInvariant("redirect_uri={0}&", Uri.EscapeDataString(redirectUrl));
			authUrl.AppendFormatInvariant("client_id={0}&", Uri.EscapeDataString(googleClientSecrets.ClientId));
			authUrl.AppendFormatInvariant("state={0}&", Uri.EscapeDataString(state));
			authUrl.AppendFormatInvariant("prompt={0}&", Uri.EscapeDataString("consent select_account"));
			authUrl.Append("response_type=code");
			return authUrl.ToString();
		}

		/// <summary>
		/// Attempts to exchange an authorization code for a user credential.
		/// </summary>
		/// <param name="authCode">The authorization code to use in the token request</param>
		/// <param name="redirectUrl">The redirect URI associated with the authentication request.</param>
		/// <param name="ct">A cancellation token that will be signaled if the calling operation is cancelled.</param>
		/// <exception cref="Google.GoogleApiException">
		/// Thrown when the Google Authentication process resulted in an authorization error.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Thrown when the provided cancellation token is signaled.
		/// </exception>
		public async Task<GoogleUserCredential> GetUserCredentialFromAuthCodeAsync(
				   string authCode, string redirectUrl,
				   CancellationToken ct)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(authCode), authCode);

			ct.ThrowIfCancellationRequested();

			//try to exchange code for an auth token
			UserCredential userCredential;
			string email;
			try
			{
				userCredential = await this.AuthorizeAsync(authCode, redirectUrl, ct, new GoogleTokenDataStore()).ConfigureAwait(false);
				email = await GetEmailFromCredential(userCredential).ConfigureAwait(false);
			}
			catch (GoogleApiException e)
			{
				Logger.Error("Authorization failed.", e);
				throw;
			}

			ct.ThrowIfCancellationRequested();

			return new GoogleUserCredential(userCredential, email);
		}

		/// <summary>
		/// Google API and token errors are rethrown as DataAdapterMethodException, so callers don't
		/// need to handle Google exception types.
		/// </summary>
		public async Task<GoogleUserCredential> GetCredentialsFromTokenAsync(string token, CancellationToken ct)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(token), token);

			ct.ThrowIfCancellationRequested();

			var ds = new GoogleTokenDataStore(token);
			UserCredential userCredential;
			string email;
			try
			{
				userCredential = await this.AuthorizeAsync(null, null, ct, ds).ConfigureAwait(false);
				email = await GetEmailFromCredential(userCredential).ConfigureAwait(false);
			}
			catch (GoogleApiException e)
			{
				Logger.Error("Authorization failed.", e);
				//Converting the exception since the caller is unlikely to be Google aware, also this provides a nicer mapping in an error message
				throw new DataAdapterMethodException(DataAdapterMethodError.CreateConnectionUnknownError(e.Error.Message));
			}
			catch (TokenResponseException e)
			{
				Logger.Error("Authorization failed.", e);
				//Converting the exception since the caller is unlikely to be Google aware, also this provides a nicer mapping in an error message
				throw new DataAdapterMethodException(DataAdapterMethodError.CreateConnectionUnknownError(e.Error.ErrorDescription));
			}

			ct.ThrowIfCancellationRequested();

			return new GoogleUserCredential(userCredential, email);
		}

		/// <summary>
		/// Uses a user credential instance to determine the email address of the linked account.
		/// </summary>
		/// <param name="credential">The user credentials used to authenticate and authorize the client.</param>
		private static async Task<string> GetEmailFromCredential(UserCredential credential)
		{
			var initializer = new BaseClientService.Initializer
			{
				HttpClientInitializer = credential
			};
			using (var oauth2Service = new Oauth2Service(initializer))
			{
				var user = await oauth2Service.Userinfo.Get().ExecuteAsync().ConfigureAwait(false);
				return user.Email;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Attempts to exchange an authorization code for a user credential.
		/// </summary>
		/// <param name="code">The authentication token received from google</param>
		/// <param name="redirectUrl">The redirect URI associated with the authorization token.</param>
		/// <param name="ct">A cancellation token that will be signaled if the calling operation is cancelled.</param>
		/// <exception cref="OperationCanceledException">
		/// Thrown when the provided cancellation token is signaled.
		/// </exception>
		private async Task<UserCredential> AuthorizeAsync(
			string code,
			string redirectUrl,
			CancellationToken ct,
			IDataStore dataStore = null)
		{
			Logger.Debug("Running AuthorizeAsync.");

			ct.ThrowIfCancellationRequested();

			var clientSecrets = new ClientSecrets
			{
				ClientId = googleClientSecrets.ClientId,
				ClientSecret = googleClientSecrets.ClientSecret
			};

			var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
			{
				ClientSecrets = clientSecrets,
				Scopes = scopes,
				DataStore = dataStore ?? new GoogleTokenDataStore()
			});

			// Check if the token is stored locally and is still valid.
			var token = await flow.LoadTokenAsync(userId, ct).ConfigureAwait(false);

			// Check if the token was loaded.
			if (token == null || token.RefreshToken == null && token.IsExpired(flow.Clock))
			{
				// Exchange code for token.
				Logger.Debug("Exchanging code for token.");
				token = await flow.ExchangeCodeForTokenAsync(userId, code, redirectUrl, ct).ConfigureAwait(false);
			}

			// Check if the token needs to be refreshed.
			else if (token.IsExpired(flow.Clock))
			{
				// Refresh token.
				Logger.Debug("Refreshing expired token.");
				token = await flow.RefreshTokenAsync(userId, token.RefreshToken, ct).ConfigureAwait(false);
			}

			ct.ThrowIfCancellationRequested();

			return new UserCredential(flow, userId, token);
		}

		#endregion
	}
}
