/*
 * Web UI variant of the Information Services sign-in, which uses no local listener. Initialize
 * gives the page script the initiate URL, ending in an empty target_uri, together with two
 * per-instance random strings. Read then serves the sign-in GET: it returns a small HTML page that
 * writes state into localStorage on success, or errorState on failure. On failure, CreateError
 * first parses the query into an error that the "Error" method later returns. "SignedIn" simply
 * answers success.
 */
using System;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System.Linq;

#pragma warning disable ELTENO_INTERNAL
namespace Elteno.Dxp.Web.Forms.Data
{
	using Properties = global::Elteno.Dxp.Data.Access.Properties;

	/// <summary>
	/// Web UI Control for Information Services
	/// </summary>
	internal class InformationServicesWebTokenCredentialsControl : InformationServicesTokenCredentialsControl
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(InformationServicesWebTokenCredentialsControl));

		private readonly InformationServicesTokenCredentialsPromptModel model;
		/// <summary>
		/// Generated once per control instance and sent to the script in Initialize;
		/// GetLocalStorageScript writes one of them as both the key and the value.
		/// </summary>
		private readonly string state = OAuth2AuthenticationHelper.GetCryptographicRandomString(32);
		private readonly string errorState = OAuth2AuthenticationHelper.GetCryptographicRandomString(32);

		/// <summary>
		/// Unlike the Forms endpoint, this ends at "target_uri=" with no placeholder, so the
		/// formatted path carries no redirect value.
		/// </summary>
		private const string ZalviniaAuthenticationEndpoint = @"/elteno/auth/oauth2/v1/initiate?iss={0}&scope={1}{2}&target_uri=";

		/// <summary>
		/// Set only by CreateError; each failure overwrites it, so only the latest is kept.
		/// </summary>
		private InformationServicesAuthenticationError latestAuthorizationError;

		public InformationServicesWebTokenCredentialsControl(InformationServicesTokenCredentialsPromptModel model)
			: base(model)
		{
			this.model = model;
		}

		///  <inheritdoc />
		public override void Initialize(Guid viewId, StringBuilder scriptBuilder)
		{
			string loadedScript;
			var configuration = ToBundle(model, HelpTopicId, HelpTopicId);
			try
			{
				var authResource = !string.IsNullOrEmpty(model.TokenAuthenticationSettings.Resource)
					? $"&resource={WebLink.EncodeUrlParameter(model.TokenAuthenticationSettings.Resource)}"
					: string.Empty;
				string authenticationPath = Localization.FormatInvariant(ZalviniaAuthenticationEndpoint,
					WebLink.EncodeUrlParameter(model.TokenAuthenticationSettings.Issuer.OriginalString),
					WebLink.EncodeUrlParameter(model.TokenAuthenticationSettings.Scope.ToString()),
					authResource);

				// With no public address the popup bundle carries a null serverUri; an
				// InvalidOperationException from these steps instead produces an init call with a
				// null popup bundle and an error bundle.
				var loginServerUri = model.TokenAuthenticationService.GetServerPublicUri();
				var url = loginServerUri != null ? new Uri(loginServerUri, authenticationPath) : null;
				var popupBundle = ToBundle(url?.AbsoluteUri, state, errorState);
				loadedScript = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', {configuration.ToJson()}, true, false, null, {popupBundle.ToJson()});");
			}
			catch (InvalidOperationException e)
			{
				var error = new JsonBundle
				{
					["title"] = Properties.Resources.OAuth2Login_ConnectErrorDetailsTitle,
					["shortMessage"] = e.Message
				};
				loadedScript = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', {configuration.ToJson()}, true, false, null, null, {error.ToJson()});");
			}

			scriptBuilder.AppendLine(loadedScript);
		}

		/// <summary>
		/// The help topic id.
		/// </summary>
		internal override string HelpTopicId
		{
			get { return "209010"; }
		}

		/// <summary>
		/// The help context id.
		/// </summary>
		internal override string HelpContextId
		{
			get { return "209010"; }
		}

		/// <summary>
		/// The label/title of the sign in button.
		/// </summary>
		public string SignInButtonText
		{
			get { return Properties.Resources.OAuth2PromptModel_SignInButtonText; }
		}

		/// <summary>
		/// Source of the Anchor image.
		/// </summary>
		public string SignInButtonSvg
		{
			get { return "Images/Application/LandingPage/externalLink_16x16.svg"; }
		}

		/// <summary>
		/// Serves a message from the login page when the login succeeds or fails.
		/// </summary>
		public override object Read(string method, string args)
		{
			switch (method)
			{
				case "SignedIn":
					{
						return new JsonBundle { ["success"] = true };
					}
				case "Error":
					{
						return new JsonBundle { ["error"] = ToBundle(latestAuthorizationError) };
					}
				case "sf-http-get":
					{
						// Null or empty args count as success, as does any args string without the
						// substring "error"; "?code=abc" succeeds, while "?error=access_denied"
						// fails.
						if (string.IsNullOrEmpty(args) || !args.Contains("error"))
						{
							// Success. Set a local storage entry.
							return GetLocalStorageScript(state, state);
						}

						// Set error response in local storage.
						CreateError(args);
						// The error is stored before the page is returned, so a following "Error"
						// call can return it.
						return GetLocalStorageScript(errorState, errorState);
					}
				default:
					return base.Read(method, args);
			}
		}

		private object GetLocalStorageScript(string key, string value)
		{
			var contentBuilder = new StringBuilder();
			contentBuilder.Append("<html>");
			contentBuilder.Append("<head>");
			contentBuilder.Append("<script>");
			// Produces localStorage.setItem('k', 'v') with the key and value inserted as given.
			contentBuilder.Append("localStorage.setItem('").Append(key).Append("', '").Append(value).Append("')");
			contentBuilder.Append("</script>");
			contentBuilder.Append("</head>");
			contentBuilder.Append("<body></body>");// Empty body
			contentBuilder.Append("</html>");

			// Returned as HTML content in answer to the GET.
			return new HttpContentReadResult(new HttpContent("text/html", contentBuilder.ToString()));
		}

		private void CreateError(string args)
		{
			args = args.StartsWith("?") ? args.Substring(1) : args; // remove ? if it exists
			// Example: "?error=access_denied&error_description=User%20denied" gives error
			// "access_denied" and description "User denied". Parts without "=" are dropped,
			// "a=b=c" keeps "b" as the value, and a repeated key makes ToDictionary throw
			// ArgumentException.
			var argsToDictionary = args.Split('&')
								  .Select(arg => arg.Split('='))
								  .Where(kvp => kvp != null && kvp.Length >= 2)
								  .ToDictionary(
									  kvp => Uri.UnescapeDataString(kvp[0]),
									  kvp => Uri.UnescapeDataString(kvp[1])
							  );

			// Stays Unknown when the query has no error value.
			OAuth2TokenErrorCode errorCode = OAuth2TokenErrorCode.Unknown;
			if (argsToDictionary.TryGetValue("error", out string error))
			{
				errorCode = OAuth2TokenErrorCode.Create(error);
			}

			var invalidZalviniaCallbackError = new InformationServicesAuthenticationError(
				Properties.Resources.OAuth2Login_ConnectErrorDetailsTitle,
				Localization.Format(Properties.Resources.OAuth2PromptModel_AuthenticationError,
					model.TokenAuthenticationSettings.Issuer.ToString(), errorCode));

			// The description is only logged; the stored error shows the issuer and the error
			// code.
			var error_description = argsToDictionary.TryGetValue("error_description", out string errorDescription) ? errorDescription : null;
			var loggerError = new StringBuilder("Error authenticating with the authorization server. " + Environment.NewLine +
												string.Format("Error code: {0}", errorCode));
			if (!string.IsNullOrEmpty(error_description))
			{
				loggerError.Append(Environment.NewLine + "Error description: " + error_description);
			}

			// Errors are not that rare, and the details might help diagnosing the issue.
			Logger.Info(loggerError.ToString());

			latestAuthorizationError = invalidZalviniaCallbackError;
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
#pragma warning restore ELTENO_INTERNAL
