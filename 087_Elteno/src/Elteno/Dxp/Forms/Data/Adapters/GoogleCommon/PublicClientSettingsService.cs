namespace Elteno.Dxp.Forms.Data.Adapters.GoogleCommon
{
	using log4net;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.GoogleCommon;
	using Elteno.Dxp.Data.Adapters.Internals.Common;

	/// <summary>
	/// Client settings for the public Google OAuth client.
	/// </summary>
	internal class PublicClientSettingsService : ClientSettingsService
	{
		/// <summary>
		/// The logger for this class.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(PublicClientSettingsService));

		/// <summary>
		/// The OAuth client identifier
		/// </summary>
		private const string DefaultClientId = "<client-id>.apps.googleusercontent.com";

		/// <summary>
		/// The OAuth client secret
		/// </summary>
		private const string DefaultClientSecret = "<client-secret>";

		/// <summary>
		/// Create the authentication settings.
		/// </summary>
		/// <typeparam name="T">The authentication preferences type.</typeparam>
		/// <param name="executionContext">The data adapter execution context</param>
		/// <param name="serviceScope">The service scope e.g. user or settings URL.</param>
		/// <returns>A client settings instance.</returns>
		internal override GoogleOAuthSettings Create<T>(IDataAdapterExecutionContext executionContext, string serviceScope)
		{
			// RequireService is used here, so the execution context must supply
			// IAdapterPreferences before any settings can be built.
			var preferences = executionContext.RequireService<IAdapterPreferences>();

			// Get the currently used preferences from the services provided by the execution context.
			var authenticationPreferences = (GoogleAuthenticationPreferences)preferences.GetPreference(typeof(T));
			// The GooglePreferences entry is read as well as the one for T, so both sources feed
			// the preference and redirect fallbacks below.
			var settingsPreferences = (GoogleAuthenticationPreferences)preferences.GetPreference(typeof(GooglePreferences));

			// Assume that if our application settings provides data, they take precedence
			GoogleOAuthSettings settings = CreateFromApplicationSettings(serviceScope);
			// Application settings always win; when they exist, neither preference object is
			// consulted.
			if (settings != null)
			{
				return settings;
			}

			Logger.Debug("Could not create authentication settings from application settings.");

			// Now see if one or both of the incoming preferences have enough information to make one
			settings = CreateFromPreferences(serviceScope, authenticationPreferences, settingsPreferences);
			// A null result means neither preference object held enough to build settings, so the
			// code falls through to the defaults.
			if (settings != null)
			{
				return settings;
			}

			Logger.Debug("Could not create authentication settings from preferences.");

			// Still not found. We will return our hardcoded defaults with a configured redirect setting.
			var localRedirectSettings = GetLocalRedirectSettings(authenticationPreferences, settingsPreferences);

			// Only the redirect template and ports come from preferences here; the client
			// identifier and secret are always the built-in defaults.
			return new GoogleOAuthSettings("elteno", DefaultClientId, DefaultClientSecret,
				localRedirectSettings.LocalRedirectAddressTemplate, localRedirectSettings.LocalRedirectPorts, serviceScope);
		}
	}
}
