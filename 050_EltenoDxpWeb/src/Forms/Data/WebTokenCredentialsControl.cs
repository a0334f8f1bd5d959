/*
 * Runs the web side of an OAuth2 token sign-in for a data source. Initialize works out the token
 * settings, builds the sign-in URL and two random state strings, and writes the client init
 * script. Either a consent or an error setup is chosen. Read then serves the client's later calls.
 * A redirect arriving as "sf-http-get" records either an access token id or an authorization
 * error, and answers with a small page that writes the matching state string to localStorage.
 * "SignedIn", "Consented" and "Error" then use what was recorded. Initialize must run first,
 * because the error path reads the settings it stores.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using System.Text;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application;
using System.Linq;
using Elteno.Dxp.Data.Access.Properties;
using log4net;

namespace Elteno.Dxp.Web.Forms.Data
{
	internal class WebTokenCredentialsControl : TokenCredentialsControl
	{
		private readonly TokenCredentialsPromptModel model;
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(WebTokenCredentialsControl));

		// Resource endpoint to initiate the oAuth2 flow
		private const string ZalviniaAuthenticationEndpoint = "/elteno/auth/oauth2/v1/initiate?iss={0}&scope={1}&resource={2}&target_uri=";
		private const string GetTokenByIdEndpoint = "/elteno/wp/backend/oauth2/tokens/{0}";
		/// <summary>
		/// Fresh random values for each instance. They are sent to the client in Initialize and
		/// written back as both key and value of a localStorage item, to signal success (state) or
		/// failure (errorState).
		/// </summary>
		private readonly string state = OAuth2AuthenticationHelper.GetCryptographicRandomString(32);
		private readonly string errorState = OAuth2AuthenticationHelper.GetCryptographicRandomString(32);
		/// <summary>
		/// Set only by CreateError and returned by the "Error" method.
		/// </summary>
		private DataAdapterError latestAuthorizationError;
		private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Set from the "id" parameter of a successful redirect and used by "SignedIn" to fetch the
		/// token.
		/// </summary>
		private string accessTokenId;
		private TokenAuthenticationSettings tokenAuthenticationSettings;

		public WebTokenCredentialsControl(TokenCredentialsPromptModel model)
			: base(model)
		{
			this.model = model;
		}

		public override void Initialize(Guid viewId, StringBuilder scriptBuilder)
		{
			string function;
			var resources = TokenCredentialsControl.ToBundle(this.model, formsHelpId: HelpTopicId, webHelpId: HelpTopicId);
			try
			{
				var integration = this.model.AuthenticationService;
				// Stored for CreateError, which reads the issuer from it.
				this.tokenAuthenticationSettings = this.model.ComputeSettings(CancellationToken.None);
				Uri baseUri = integration.GetServerPublicUri();
				// The issuer and scope are URL-encoded before insertion, and the resource is
				// inserted as given. target_uri is left empty at the end of the template.
				var endpoint = Localization.FormatInvariant(ZalviniaAuthenticationEndpoint, WebLink.EncodeUrlParameter(this.tokenAuthenticationSettings.Issuer.ToString()), WebLink.EncodeUrlParameter(this.tokenAuthenticationSettings.Scope.ToString()), this.tokenAuthenticationSettings.Resource);

				// With no public server URI, serverUri is sent as null instead of an absolute
				// sign-in URL.
				var args = ToBundle(baseUri == null ? null : new Uri(baseUri, endpoint).AbsoluteUri, this.state, this.errorState);

				if (this.model.Consent)
				{
					// Authentication setting resource restricted when using the integrated service.
					var consentResources = TokenCredentialsControl.ToBundle(this.model.ComputeSettings(CancellationToken.None).Resource);
					function = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', {resources.ToJson()}, false, {consentResources.ToJson()}, null, {args.ToJson()});");
				}
				else
				{
					function = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', {resources.ToJson()}, false, null, null, {args.ToJson()});");
				}
			}
			catch (DataAdapterException error)
			{
				var errorPayload = TokenCredentialsControl.ToBundle(error.Error);
				function = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', {resources.ToJson()}, false, true, null, null, {errorPayload.ToJson()});");
			}

			scriptBuilder.AppendLine(function);
		}

		public override object Read(string method, string args)
		{
			TokenAuthenticationSettings authenticationSettings;
			try
			{
				// Settings are recomputed on every call under this control's token. A cancellation
				// yields null, and an adapter error becomes the standard error result.
				authenticationSettings = this.model.ComputeSettings(this.cancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			catch (DataAdapterException exception)
			{
				return TokenCredentialsControl.OnError(this.model, exception.Error);
			}

			switch (method)
			{
				case "Consented":
					// Uses the current token. On success the resource is recorded on the server,
					// and a failure there is only logged. The credentials are then tested, and a
					// token that fails the test is invalidated before the error is returned.
					return this.model.AuthenticationService.GetCurrentToken(authenticationSettings).Unwrap(
						token =>
						{
							// Update information in Elteno Server about which resource is used with the token.
							var consentException = this.model.AuthenticationService.AddResourceToTokenFromEltenoServer(token.Id, authenticationSettings);
							if (consentException != null)
								Logger.DebugFormat("An exception occurred when persisting the consent on the Elteno Server: {0}", consentException);

							var error = this.model.TestCredentials(token, CancellationToken.None);
							if (error != null)
							{
								this.model.AuthenticationService.InvalidateIntegratedToken(token);
								return TokenCredentialsControl.OnError(this.model, error);
							}

							return TokenCredentialsControl.OnSuccess(this.model, token);
						},
						error => TokenCredentialsControl.OnError(this.model, error)
					);
				case "SignedIn":
					AdapterToken accessToken;
					// Relies on accessTokenId captured by an earlier "sf-http-get" call, and uses
					// the token-by-id endpoint template.
					var errorOnGetNewToken = this.model.AuthenticationService.GetTokenByIdFromEltenoServer(authenticationSettings, GetTokenByIdEndpoint, this.accessTokenId, out accessToken);
					if (errorOnGetNewToken != null)
					{
						return TokenCredentialsControl.OnError(this.model, errorOnGetNewToken.Error);
					}

					var testCredentialsError = this.model.TestCredentials(accessToken, CancellationToken.None);

					if (testCredentialsError != null)
					{
						this.model.AuthenticationService.InvalidateIntegratedToken(accessToken);
						return TokenCredentialsControl.OnError(this.model, testCredentialsError);
					}

					return TokenCredentialsControl.OnSuccess(this.model, accessToken);
				case "Error":
					var bundle = new JsonBundle { { "error", TokenCredentialsControl.ToBundle(this.latestAuthorizationError) } };
					return bundle;
				case "sf-http-get":
					// Input that is empty or contains no "error" text counts as success. An id is
					// captured only when "id=" is present, and success is signalled either way.
					if (string.IsNullOrEmpty(args) || !args.Contains("error"))
					{
						if (!string.IsNullOrEmpty(args) && args.Contains("id="))
						{
							CreateAccessTokenId(args); //get the access token ID as this will be used finally
						}
						return GetLocalStorageScript(this.state, this.state);
					}

					CreateError(args);
					return GetLocalStorageScript(this.errorState, this.errorState);

				default:
					return base.Read(method, args);
			}
		}

		private object GetLocalStorageScript(string key, string value)
		{
			// The key and value are appended without escaping. They come only from the two random
			// state fields.
			var script = new StringBuilder("<html><head><script>localStorage.setItem('")
					.Append(key)
					.Append("', '")
					.Append(value)
					.Append("')</script></head><body></body></html>")
					.ToString();
			return new HttpContentReadResult(new HttpContent("text/html", script));
		}

		private void CreateAccessTokenId(string args)
		{
			// The query is parsed into unescaped name/value pairs, and pieces without an "=" are
			// dropped. For example, "?id=a%20b&x" gives {"id": "a b"}, so accessTokenId becomes "a
			// b".
			args = args.StartsWith("?") ? args.Substring(1) : args;
			var parameters = args.Split('&')
							.Select(arg => arg.Split('='))
							.Where(kvp => kvp is not null && kvp.Length >= 2)
							.ToDictionary(
									kvp => Uri.UnescapeDataString(kvp[0]),
									kvp => Uri.UnescapeDataString(kvp[1])
							);
			// Without an "id" parameter, any earlier id is kept.
			if (parameters.TryGetValue("id", out var authorizationError))
			{
				this.accessTokenId = authorizationError;
			}

		}
		private void CreateError(string args)
		{
			args = args.StartsWith("?") ? args.Substring(1) : args;

			var parameters = args.Split('&')
							.Select(arg => arg.Split('='))
							.Where(kvp => kvp is not null && kvp.Length >= 2)
							.ToDictionary(
									kvp => Uri.UnescapeDataString(kvp[0]),
									kvp => Uri.UnescapeDataString(kvp[1])
							);

			// Unknown is used when the redirect carries no "error" parameter.
			OAuth2TokenErrorCode errorCode = OAuth2TokenErrorCode.Unknown;
			if (parameters.TryGetValue("error", out var error))
			{
				errorCode = OAuth2TokenErrorCode.Create(error);
			}

			// The user-facing detail names the issuer from the settings stored by Initialize, plus
			// the error code.
			var details = new List<LocalizedKeyValuePair>{
					new LocalizedKeyValuePair(Resources.DataAdapterErrorDetailsLabel, Localization.Format(Resources.OAuth2PromptModel_AuthenticationError, tokenAuthenticationSettings.Issuer, errorCode)),
			};

			var authorizationError = DataAdapterMethodError.CreateTokenError(Resources.OAuth2Login_ConnectErrorDetailsTitle, details, false);

			//log authorization error
			parameters.TryGetValue("error_description", out var description);
			// The log line adds the error description only when the redirect supplied a non-empty
			// one.
			StringBuilder detailedLogTextBuilder = new StringBuilder($"Error authenticating with the authorization server. {Environment.NewLine}" +
					$"Error code: {errorCode}");
			if (!string.IsNullOrEmpty(description))
			{
				detailedLogTextBuilder.Append($"{Environment.NewLine}Error description: {description}");
			}

			var detailedLogText = detailedLogTextBuilder.ToString();
			Logger.Info(detailedLogText);

			// Stored last, so "Error" returns the most recent redirect failure.
			this.latestAuthorizationError = authorizationError;
		}

		private static JsonBundle ToBundle(string serverUri, string state, string errorState)
		{
			return new JsonBundle
			{
				["serverUri"] = serverUri,
				["state"] = state,
				["errorState"] = errorState
			};
		}
	}
}
