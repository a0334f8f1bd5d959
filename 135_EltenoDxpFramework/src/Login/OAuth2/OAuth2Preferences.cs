using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>Preferences for OAuth2 sign in to data sources: the identity providers an administrator configured.</summary>
	[PersistenceVersion(1, 0)]
	internal class OAuth2Preferences : PreferenceBase
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(OAuth2Preferences));

		/// <summary>
		/// The identity providers as a JSON array of <see cref="OAuth2IdentityProviderInfo"/>; stored on the server per user group.
		/// </summary>
		private readonly PreferenceProperty<string> oAuth2IdentityProviderRegistry;

		/// <summary>
		/// By default no identity provider is configured.
		/// </summary>
		public OAuth2Preferences()
		{
			this.oAuth2IdentityProviderRegistry =
				this.AddPreference(new PreferenceProperty<string>("OAuth2IdentityProviderRegistry", "1.0", PreferencePersistenceScope.Server,
					PreferenceUsage.UserGroup, "[]"));
		}

		/// <summary>
		/// The identity providers as a JSON array of <see cref="OAuth2IdentityProviderInfo"/>.
		/// </summary>
		public string OAuth2IdentityProviderRegistry
		{
			get { return this.oAuth2IdentityProviderRegistry.Value; }
			set { this.oAuth2IdentityProviderRegistry.Value = value; }
		}

		/// <summary>
		/// Category and subcategory identify where this preference group is stored and shown.
		/// </summary>
		public override string Category { get { return "Application"; } }

		/// <inheritdoc />
		public override string SubCategory { get { return "OAuth2Preferences"; } }

		/// <summary>
		/// Reads the identity providers from their JSON array; null, empty or unreadable text gives none.
		/// </summary>
		public static List<OAuth2IdentityProviderInfo> ParseOAuth2IdentityProviderRegistry(string json)
		{
			if (string.IsNullOrWhiteSpace(json))
			{
				return new List<OAuth2IdentityProviderInfo>();
			}

			try
			{
				return JsonConvert.DeserializeObject<List<OAuth2IdentityProviderInfo>>(json) ?? new List<OAuth2IdentityProviderInfo>();
			}
			catch (JsonException e)
			{
				Log.Warn("Could not read the OAuth2 identity provider registry preference.", e);
				return new List<OAuth2IdentityProviderInfo>();
			}
		}
	}
}
