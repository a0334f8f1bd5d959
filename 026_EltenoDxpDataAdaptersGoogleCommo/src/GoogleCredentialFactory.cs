/*
 * Turns a saved credential string into a delegate that builds Google credentials.
 * GetGoogleCredentialCreator inspects the string once. If GoogleCredential.FromJson accepts it,
 * the delegate treats later input as service-account JSON. Otherwise the string must deserialize
 * as an OAuth TokenResponse, and the delegate exchanges later input for a user credential through
 * GoogleAuthorizationBroker. Blank or unparsable input throws a DataAdapterMethodException built
 * from SavedCredentialsFormatError.
 */
using System;
using System.Threading;
using Google.Apis.Auth.OAuth2;
using log4net;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	/// <summary>
	/// Receives its string at call time, so the delegates built below do not reuse the string that
	/// was inspected when they were created.
	/// </summary>
	internal delegate ICredential GoogleCredentialCreator(string tokenOrCredential, CancellationToken cancellationToken);

	internal static class GoogleCredentialFactory
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(GoogleCredentialFactory));

		public static GoogleCredentialCreator GetGoogleCredentialCreator(GoogleOAuthSettings authSettings,
			string tokenOrCredentialJson)
		{
			ValidateTokenOrCredentialNotNullOrWhiteSpace(tokenOrCredentialJson);
			// Service-account detection runs first, so a string that FromJson accepts never
			// reaches the token-response check.
			if (CanDeserializeServiceAccountCredential(tokenOrCredentialJson))
			{
				Logger.Debug("Creating credential factory for Google service account.");
				// The cancellation token is discarded for service accounts.
				return (credential, _) => CreateCredentialForServiceAccount(credential);
			}

			ValidateCanDeserializeTokenResponse(tokenOrCredentialJson);
			Logger.Debug("Creating credential factory for Google user account.");
			return (authToken, cancellationToken) =>
				CreateCredentialsForUserAccount(authSettings, authToken, cancellationToken);
		}

		private static UserCredential CreateCredentialsForUserAccount(GoogleOAuthSettings authSettings,
			string authToken, CancellationToken cancellationToken)
		{
			Logger.Debug("Creating credential for Google user account.");
			var authorizationBroker = new GoogleAuthorizationBroker(authSettings);
			// Blocks on the broker's task and keeps only the UserCredential part of its result.
			return authorizationBroker.GetCredentialsFromTokenAsync(authToken, cancellationToken).Result.UserCredential;
		}

		private static GoogleCredential CreateCredentialForServiceAccount(string serviceAccountCredential)
		{
			Logger.Debug("Creating credential for Google service account.");
			return GoogleCredential.FromJson(serviceAccountCredential);
		}

		/// <summary>
		/// Only InvalidOperationException counts as not being a service account; other exception
		/// types are not caught and propagate out of GetGoogleCredentialCreator.
		/// </summary>
		private static bool CanDeserializeServiceAccountCredential(string credentialJson)
		{
			try
			{
				GoogleCredential.FromJson(credentialJson);
			}
			catch (InvalidOperationException)
			{
				return false;
			}

			return true;
		}

		private static void ValidateCanDeserializeTokenResponse(string tokenJson)
		{
			try
			{
				// The deserialized value is discarded, because this call only checks that the text
				// parses.
				Newtonsoft.Json.JsonConvert.DeserializeObject<Google.Apis.Auth.OAuth2.Responses.TokenResponse>(
					tokenJson);
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				var details = new Access.Adapters.LocalizedKeyValuePair[]
				{
					new Access.Adapters.LocalizedKeyValuePair(Properties.Resources.ErrorDetailsLabel,
						e.Message)
				};
				throw new Access.Adapters.DataAdapterMethodException(Access.Adapters.DataAdapterMethodError
					.CreateKnownRuntimeError(Properties.Resources.SavedCredentialsFormatError, details));
			}
		}

		private static void ValidateTokenOrCredentialNotNullOrWhiteSpace(string tokenOrCredential)
		{
			if (!string.IsNullOrWhiteSpace(tokenOrCredential)) return;
			throw new Access.Adapters.DataAdapterMethodException(Access.Adapters.DataAdapterMethodError
				.CreateKnownRuntimeError(Properties.Resources.SavedCredentialsFormatError));
		}
	}
}
