/*
 * Builds Salesforce OAuth client settings (client id, secret and redirect ports) from one of two
 * sources: the adapter preferences reached through the execution context, or the assembly's
 * application settings. Subclasses decide the source in Create and can call either protected
 * helper. Each helper returns null, after a debug log entry, when the id or the secret is null,
 * empty or whitespace.
 */
using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
	internal abstract class ClientSettingsService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ClientSettingsService));

		internal abstract SalesforceOAuthSettings? Create(IDataAdapterExecutionContext executionContext);

		protected static SalesforceOAuthSettings? CreateFromPreferences(IDataAdapterExecutionContext context)
		{
			var adapterPreferences = context.RequireService<IAdapterPreferences>();
			// The explicit cast throws InvalidCastException if the preference object is of another
			// type.
			var preferences = (SalesforcePreferences)adapterPreferences.GetPreference(typeof(SalesforcePreferences));
			var clientId = preferences.ClientId;
			var clientSecret = preferences.ClientSecret;
			var redirectPorts = preferences.RedirectPorts;
			// Only the id and the secret are checked; the redirect ports are passed on as read,
			// whatever their value.
			if (!string.IsNullOrWhiteSpace(clientId) && !string.IsNullOrWhiteSpace(clientSecret))
			{
				return new SalesforceOAuthSettings(clientId!, clientSecret!, redirectPorts);
			}

			Logger.Debug("Could not create OAuth settings from preferences.");
			return null;
		}

		protected static SalesforceOAuthSettings? CreateFromApplicationSettings()
		{
			var clientId = Settings.Default.ClientId;
			var clientSecret = Settings.Default.ClientSecret;
			var redirectPorts = Settings.Default.RedirectPorts;
			if (!string.IsNullOrWhiteSpace(clientId) && !string.IsNullOrWhiteSpace(clientSecret))
			{
				return new SalesforceOAuthSettings(clientId!, clientSecret!, redirectPorts);
			}

			Logger.Debug("Could not create OAuth settings from application settings.");
			return null;
		}
	}
}
