using log4net;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2;

namespace Elteno.Dxp.Forms.Data.Adapters.Salesforce.Salesforce2
{
	/// <summary>
	/// Public Client Settings Service.  Creates a new SalesforceOAuthSettings based
	/// on application settings or preferences to use with the Installed Client
	/// authorization flow
	/// </summary>
	internal sealed class PublicClientSettingsService : ClientSettingsService
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(PublicClientSettingsService));

		/// <summary>
		/// Used only when neither application settings nor preferences yield client settings.
		/// </summary>
		private const string DefaultClientId = "YOUR_CLIENT_ID";
		private const string DefaultClientSecret = "YOUR_CLIENT_SECRET";

		/// <summary>
		/// Creates a new SalesforceOAuthSettings where SandboxUrl is null and ClientId and
		/// ClientSecret are read from application settings or Preferences.  If this method
		/// cannot obtain client settings it will return a new SalesforceOAuthSettings that
		/// contains the default client settings.
		/// </summary>
		/// <param name="executionContext">An IExecutionContext providing custom settings for the Salesforce application</param>
		/// <returns>A SalesforceOAuthSettings for use with the Installed Client Authorization Flow.</returns>
		internal override SalesforceOAuthSettings Create(IDataAdapterExecutionContext executionContext)
		{
			// Application settings take priority over preferences and the defaults come last; the
			// first non-null result is returned, so Create never returns null.
			var settings = CreateFromApplicationSettings();
			if (settings != null) 
			{
				Logger.Debug("Created OAuth settings for installed client from application settings.");
				return settings;
			}

			settings = CreateFromPreferences(executionContext);
			if (settings != null) 
			{
				Logger.Debug("Created OAuth settings for installed client from preferences.");
				return settings;
			}

			Logger.Debug("Creating OAuth settings for installed client using default values.");
			// The sandbox URL is always null in settings built here.
			return new SalesforceOAuthSettings(DefaultClientId, DefaultClientSecret, null);
		}
	}
}
