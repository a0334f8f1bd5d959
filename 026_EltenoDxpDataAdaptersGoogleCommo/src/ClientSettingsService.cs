/*
 * Builds GoogleOAuthSettings for a Google service scope from one of three sources: the application
 * settings, adapter-specific authentication preferences or shared authentication preferences.
 * Subclasses implement Create and choose which source to use. The static helpers return null when
 * no usable client id and secret pair exists, so callers must handle a null result.
 * GetLocalRedirectSettings resolves only the redirect template and ports. It checks the
 * application settings first, then the adapter preferences, then the shared ones.
 */
using System.Linq;
using System.Net.NetworkInformation;
using log4net;
using Elteno.Dxp.Data.Adapters.GoogleCommon.Properties;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal abstract class ClientSettingsService
	{
		/// <summary>
		/// Passed as the user id of every GoogleOAuthSettings built here, so all of them share this
		/// one fixed id.
		/// </summary>
		protected const string UserId = "elteno";
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ClientSettingsService));

		protected sealed class GoogleLocalRedirectSettings
		{
			#region Public Properties

			public string LocalRedirectPorts { get; }

			public string LocalRedirectAddressTemplate { get; }

			#endregion

			#region Constructors

			public GoogleLocalRedirectSettings(
				string localRedirectAddressTemplate = null,
				string localRedirectPorts = null)
			{
				LocalRedirectAddressTemplate = localRedirectAddressTemplate;
				LocalRedirectPorts = localRedirectPorts;
			}

			#endregion
		}

		#region Public Members

		/// <summary>
		/// Entry point for callers; each subclass decides which of the static helpers below
		/// supplies the settings.
		/// </summary>
		internal abstract GoogleOAuthSettings Create<T>(
			Data.Access.Adapters.IDataAdapterExecutionContext executionContext,
			string serviceScope);

		#endregion

		#region Implementations

		protected static GoogleOAuthSettings CreateFromApplicationSettings(
			string serviceScope)
		{
			Logger.Debug("Creating authentication settings from application settings.");
			// Both id and secret must be non-blank; a single missing value gives null rather than
			// partial settings.
			if (string.IsNullOrWhiteSpace(Settings.Default.ClientId)
				|| string.IsNullOrWhiteSpace(Settings.Default.ClientSecret))
			{
				Logger.Info(
					"The ClientId and/or the ClientSecret settings are not defined in the application settings.");
				return null;
			}
			return new GoogleOAuthSettings(
				UserId,
				Settings.Default.ClientId,
				Settings.Default.ClientSecret,
				Settings.Default.LocalRedirectAddressTemplate,
				Settings.Default.LocalRedirectPorts,
				serviceScope);
		}

		protected static GoogleOAuthSettings CreateFromPreferences(
			string serviceScope,
			GoogleAuthenticationPreferences adapterAuthPreferences,
			GoogleAuthenticationPreferences commonAuthPreferences)
		{
			GoogleOAuthSettings createdSettings;
			// Both arguments must be non-null because they are dereferenced. The adapter pair wins
			// only when its id and secret are both non-blank. The redirect template and ports
			// always come from the same source as the chosen pair and are never mixed.
			if (adapterAuthPreferences.HasClientPreferences)
			{
				Logger.Debug("Creating authentication settings from adapter preferences.");
				createdSettings = new GoogleOAuthSettings(
					UserId,
					adapterAuthPreferences.ClientId,
					adapterAuthPreferences.ClientSecret,
					adapterAuthPreferences.LocalRedirectAddressTemplate,
					adapterAuthPreferences.LocalRedirectPorts,
					serviceScope);
			}
			else if (commonAuthPreferences.HasClientPreferences)
			{
				Logger.Warn(
					"The ClientId and/or ClientSecret preferences are either missing or invalid for the current adapter. Falling back on Google Authentication preferences.");
				Logger.Debug(
					"Creating authentication settings from Google Authentication preferences.");

				createdSettings = new GoogleOAuthSettings(
					UserId,
					commonAuthPreferences.ClientId,
					commonAuthPreferences.ClientSecret,
					commonAuthPreferences.LocalRedirectAddressTemplate,
					commonAuthPreferences.LocalRedirectPorts,
					serviceScope);
			}
			else
			{
				Logger.Info(
					"No ClientId and/or ClientSecret preferences have been set.");

				return null;
			}
			return createdSettings;
		}

		protected static GoogleLocalRedirectSettings GetLocalRedirectSettings(
			GoogleAuthenticationPreferences adapterAuthPreferences,
			GoogleAuthenticationPreferences commonAuthPreferences) =>
			new GoogleLocalRedirectSettings[]
			{
				new GoogleLocalRedirectSettings(
					Settings.Default.LocalRedirectAddressTemplate,
					Settings.Default.LocalRedirectPorts),
				new GoogleLocalRedirectSettings(
					adapterAuthPreferences.LocalRedirectAddressTemplate,
					adapterAuthPreferences.LocalRedirectPorts),
				new GoogleLocalRedirectSettings(
					commonAuthPreferences.LocalRedirectAddressTemplate,
					commonAuthPreferences.LocalRedirectPorts)
			}.FirstOrDefault(s =>
			{
				// A source is chosen if either value is non-blank, so a source with only ports set
				// wins and its template stays blank. Example: blank application settings plus
				// adapter ports "8080" give the adapter's values. If nothing matches, both values
				// of the fallback are null.
				return !string.IsNullOrWhiteSpace(s.LocalRedirectAddressTemplate)
					|| !string.IsNullOrWhiteSpace(s.LocalRedirectPorts);
			}) ?? new GoogleLocalRedirectSettings();

		#endregion
	}
}
