/*
 * Serves the Google sign-in web UI for a data adapter by supplying the bundled script and style
 * sheet and answering two callbacks. GetAuthUrl returns a consent URL, a redirect URI and a state
 * value. GetCredentials takes an authorization code and a redirect URI and returns a username and
 * a serialized token. Both callbacks report problems as a dictionary with a single error entry
 * instead of throwing, and subclasses can reject an account by overriding ValidateAccount.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Resources = Elteno.Dxp.Data.Adapters.GoogleCommon.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal abstract class GoogleWebUIHandlerBase : WebUIHandler<DataAdapter>
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(GoogleWebUIHandlerBase));
		private const string Oauth2ServicePath = "/elteno/wp/oauth2/code";
		private readonly GoogleAuthorizationBroker authorizationBroker;

		internal GoogleWebUIHandlerBase(GoogleOAuthSettings googleClientSettings)
		{
			authorizationBroker = new GoogleAuthorizationBroker(googleClientSettings);
		}

		public IDictionary<string, string> GetAuthUrl(IReadOnlyDictionary<string, string> parameters)
		{
			if (!parameters.TryGetValue("RedirectProtocol", out var redirectProtocol) ||
				!parameters.TryGetValue("RedirectHost", out var redirectHost))
			{
				return CreateError("Could not execute GetAuthUrl: required parameters missing.");
			}

			// The protocol value is followed directly by two slashes, so it must carry its own
			// colon; the fixed service path goes after the host.
			var redirectAddressBuilder = new StringBuilder(redirectProtocol);
			redirectAddressBuilder.Append("//").Append(redirectHost);
			redirectAddressBuilder.Append(Oauth2ServicePath);
			var redirectAddress = redirectAddressBuilder.ToString();

			// Each call creates a fresh random state, which is passed to the broker and also
			// returned with the URL.
			var state = Guid.NewGuid().ToString();
			var authUrl = authorizationBroker.BuildAuthUrl(redirectAddress, state);

			return new Dictionary<string, string>
			{
				{"authUrl", authUrl},
				{"redirectUri", redirectAddress},
				{"state", state}
			};
		}

		public IDictionary<string, string> GetCredentials(IReadOnlyDictionary<string, string> parameters,
			CancellationToken cancellationToken)
		{
			if (!parameters.TryGetValue("AuthCode", out var authCode) ||
				!parameters.TryGetValue("RedirectUri", out var redirectUri))
			{
				return CreateError("Could not execute GetCredentials: required parameters missing.");
			}

			GoogleUserCredential userCredential;
			try
			{
				// Blocking on Result wraps any failure in an AggregateException, which is caught
				// below; ValidateAccount also runs inside this try.
				userCredential = authorizationBroker.GetUserCredentialFromAuthCodeAsync(authCode, redirectUri, cancellationToken).Result;
				var validationError = ValidateAccount(userCredential, cancellationToken);

				// A non-null string from ValidateAccount is the error text returned to the caller,
				// while null means the account is accepted.
				if (validationError != null)
				{
					Logger.Error("No Google account is registered for this user.");
					return CreateError(validationError);
				}
			}
			catch (AggregateException e)
			{
				// The error text is the AuthError resource followed by the inner exception's
				// message, or by nothing if there is no inner exception.
				return CreateError(Resources.AuthError + e.InnerException?.Message);
			}

			return new Dictionary<string, string>
			{
				{"username", userCredential.UserId},
				{"password", userCredential.Token}
			};
		}

		/// <summary>
		/// The base implementation accepts every account.
		/// </summary>
		protected virtual string ValidateAccount(GoogleUserCredential userCredential, CancellationToken cancellationToken)
		{
			return null;
		}

		protected override string GetScriptCore(CancellationToken cancellationToken)
		{
			var fullName = typeof(GoogleWebUIHandlerBase).Assembly;
			var localizedScript = WebResourceReader.GetLocalizedScript(fullName,
				"Elteno.Dxp.Data.Adapters.GoogleCommon.Resources.WebView.js",
				Resources.ResourceManager, "Data.Adapters.GoogleCommon\\Web\\*.js");

			// The script is one strict-mode function expression that returns Adapters.webUi and
			// contains, in order, the common script, the localized view script and then the SVG
			// images.
			var script = new StringBuilder("(function(){\r\n\"use strict\";");
			script.Append(WebResourceReader.GetCommonScript());
			script.Append(localizedScript);
			var resources = new Dictionary<string, string> {{"btn_google", "Elteno.Dxp.Data.Adapters.GoogleCommon.Web.Images.btn_google.svg"}};
			WebResourceReader.AppendSvgImages(script, "Images", resources, typeof(GoogleWebUIHandlerBase).Assembly);
			script.AppendLine("return Adapters.webUi;})();");
			return script.ToString();
		}

		protected override string GetStyleSheetCore(CancellationToken cancellationToken)
		{
			var customStyleSheet = WebResourceReader.GetResource(typeof(GoogleWebUIHandlerBase).Assembly,
				"Elteno.Dxp.Data.Adapters.GoogleCommon.Resources.WebView.css",
				"Data.Adapters.GoogleCommon\\Web\\*.css");
			return WebResourceReader.GetCommonStyleSheet() + customStyleSheet;
		}

		protected override object ExecuteCallbackCore(IReadOnlyDictionary<string, string> parameters,
			CancellationToken cancellationToken)
		{
			// An unknown CallbackMethod value yields null, and a missing key makes the indexer
			// throw KeyNotFoundException.
			switch (parameters["CallbackMethod"])
			{
				case "GetAuthUrl":
					return GetAuthUrl(parameters);
				case "GetCredentials":
					return GetCredentials(parameters, cancellationToken);
				default:
					return null;
			}
		}

		private static IDictionary<string, string> CreateError(string error)
		{
			return new Dictionary<string, string>
			{
				{"error", error}
			};
		}
	}
}
