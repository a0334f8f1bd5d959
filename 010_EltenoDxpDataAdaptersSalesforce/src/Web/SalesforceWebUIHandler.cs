/*
 * Serves the web configuration UI for the adapter: a localized script and stylesheet from embedded
 * resources, a TestCredentials callback, and conversion between adapter and UI parameters keyed by
 * SandboxUrl.
 */
using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Web
{
	internal class SalesforceWebUIHandler : WebUIHandler<DataAdapter>
	{
		protected override string GetScriptCore(CancellationToken token)
		{
			return WebResourceReader.GetLocalizedScript(typeof(SalesforceWebUIHandler).Assembly, "Elteno.Dxp.Data.Adapters.Salesforce.Resources.WebView.js", Resources.ResourceManager, "Data.Adapters.Salesforce\\Web\\*.js");
		}

		protected override string GetStyleSheetCore(CancellationToken token)
		{
			return WebResourceReader.GetResource(typeof(SalesforceWebUIHandler).Assembly, "Elteno.Dxp.Data.Adapters.Salesforce.Resources.WebView.css", "Data.Adapters.Salesforce\\Web\\*.css");
		}

		protected override object ExecuteCallbackCore(IReadOnlyDictionary<string, string> parameters, CancellationToken token)
		{
			// A missing CallbackMethod, Username, Password or SandboxUrl key throws
			// KeyNotFoundException; an unknown method name returns null.
			var callbackMethod = parameters["CallbackMethod"];
			if (callbackMethod == "TestCredentials")
			{
				var result = SalesforceAdapter.TestCredentials(new AdapterCredentialsValue(parameters["Username"], parameters["Password"]), parameters["SandboxUrl"]);
				// The UI receives true when the test call returns null.
				return result == null;
			}

			return null;
		}

		protected override DataAdapter BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken token)
		{
			return new SalesforceAdapter(parameters["SandboxUrl"]);
		}

		protected override IReadOnlyDictionary<string, string> BuildParametersCore(DataAdapter instance, CancellationToken cancellationToken)
		{
			var adapter = (SalesforceAdapter)instance;
			// The SandboxUrl value is what BuildCore reads back, and ShowCancel is always "True".
			return new Dictionary<string, string>
			{
				{ "SandboxUrl", adapter.SandboxUrl },
				{ "ShowCancel", bool.TrueString }
			};
		}
	}
}
