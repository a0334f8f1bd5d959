/*
 * Web configuration UI for the Salesforce2 adapter, signing in through OAuth with the settings
 * given at construction. The script is wrapped in a strict-mode function expression together with
 * the common script and evaluates to Adapters.webUi. TestCredentials checks a username and
 * password, GetAuthUrl returns a new state value with the authorization URL, and GetCredentials
 * trades an authorization code for an access token returned as a password, or an error text.
 * Building and parameter methods carry only the sandbox flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;
using Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Web2
{
	internal class SalesforceWebUIHandler : WebUIHandler<DataAdapter>
	{
		private readonly SalesforceOAuthSettings oAuthSettings;

		internal SalesforceWebUIHandler(SalesforceOAuthSettings oAuthSettings)
		{
			this.oAuthSettings = oAuthSettings;
		}

		protected override string GetScriptCore(CancellationToken cancellationToken)
		{
			var script = WebResourceReader.GetLocalizedScript(typeof(SalesforceWebUIHandler).Assembly, "Elteno.Dxp.Data.Adapters.Salesforce.Resources2.WebView.js", Resources.ResourceManager, "Data.Adapters.Salesforce\\Web2\\*.js");
			// The immediately invoked function limits "use strict" and the script's declarations
			// to its own scope, and its final return makes the whole script evaluate to
			// Adapters.webUi.
			var sb = new StringBuilder("(function(){\r\n\"use strict\";");
			sb.Append(WebResourceReader.GetCommonScript());
			sb.Append(script);
			sb.AppendLine("return Adapters.webUi;})();");
			return sb.ToString();
		}

		protected override string GetStyleSheetCore(CancellationToken cancellationToken)
		{
			return WebResourceReader.GetResource(typeof(SalesforceWebUIHandler).Assembly, "Elteno.Dxp.Data.Adapters.Salesforce.Resources2.WebView.css", "Data.Adapters.Salesforce\\Web2\\*.css");
		}

		protected override object ExecuteCallbackCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
		{
			var callbackMethod = parameters["CallbackMethod"];
			switch (callbackMethod)
			{
				case "TestCredentials":
					// bool.Parse throws FormatException when UseSandbox is not "True" or "False"
					// in some case.
					var result = Salesforce2.SalesforceAdapter.TestCredentials(new AdapterCredentialsValue(parameters["Username"], parameters["Password"]), bool.Parse(parameters["UseSandbox"]));
					return result == null;

				case "GetAuthUrl":
					// A new state string is made on each call and returned with the URL; only the
					// authUrl entry of the URL map is passed on.
					var state = Guid.NewGuid().ToString();
					var urls = SalesforceAuthentication.CreateAuthenticationUrlWebPlayer(bool.Parse(parameters["UseSandbox"]), parameters["RedirectHost"], state, oAuthSettings);
					return new Dictionary<string, string>
					{
						{ "state", state },
						{ "authUrl", urls["authUrl"] }
					};
				case "GetCredentials":
					var authentication = new SalesforceAuthentication(bool.Parse(parameters["UseSandbox"]), oAuthSettings);
					var error = authentication.AuthenticateOnWebPlayer(parameters["AuthCode"], parameters["RedirectHost"], out var accessToken);
					// On failure the caller gets a single "error" entry holding the detailed
					// message.
					if (error != null)
					{
						var err = new Dictionary<string, string>
						{
							{ "error", error.GetDetailedError() }
						};
						return err;
					}

					// On success the access token is returned as the password under the fixed
					// username sf_elteno.
					var sandboxCredentials = new Dictionary<string, string>
					{
						{ "username", "sf_elteno" },
						{ "password", accessToken }
					};
					return sandboxCredentials;
			}

			// Unknown callback names return null.
			return null;
		}

		protected override DataAdapter BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
		{
			// The sandbox URL is left empty, so the built adapter's UseSandbox equals the parsed
			// flag.
			return new Salesforce2.SalesforceAdapter(bool.Parse(parameters["UseSandbox"]), string.Empty);
		}

		protected override IReadOnlyDictionary<string, string> BuildParametersCore(DataAdapter instance, CancellationToken cancellationToken)
		{
			var adapter = (Salesforce2.SalesforceAdapter)instance;
			return new Dictionary<string, string>
			{
				{ "UseSandbox", adapter.UseSandbox.ToString(CultureInfo.InvariantCulture) },
				{ "ShowCancel", bool.TrueString }
			};
		}
	}
}
