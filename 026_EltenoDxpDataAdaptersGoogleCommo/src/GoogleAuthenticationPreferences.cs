/*
 * Declares four server-scoped, user-group preferences holding a Google OAuth client id, client
 * secret, redirect address template and redirect ports, each defaulting to an empty string.
 * Subclasses supply the subcategory under Connectors, so several instances can coexist. Examples
 * are the adapter-specific and shared instances that ClientSettingsService reads.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal abstract class GoogleAuthenticationPreferences : CustomPreference
	{
		#region Constants

		private const string ClientIdProperty = "ClientID";
		private const string ClientSecretProperty = "ClientSecret";
		private const string LocalRedirectAddressTemplateProperty = "LocalRedirectAddressTemplate";
		private const string LocalRedirectPortsProperty = "LocalRedirectPorts";

		#endregion

		#region Fields

		private readonly PreferenceProperty<string> clientId;
		private readonly PreferenceProperty<string> clientSecret;
		private readonly PreferenceProperty<string> localRedirectAddressTemplate;
		private readonly PreferenceProperty<string> localRedirectPorts;

		#endregion

		#region Constructors

		protected GoogleAuthenticationPreferences()
		{
			// The value returned by AddPreference is kept in the field so that the getters below
			// read the registered property.
			this.clientId = AddPreference(
				new PreferenceProperty<string>(ClientIdProperty, "1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.UserGroup,
					string.Empty));

			this.clientSecret = AddPreference(
				new PreferenceProperty<string>(ClientSecretProperty, "1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.UserGroup,
					string.Empty));

			this.localRedirectAddressTemplate = AddPreference(
				new PreferenceProperty<string>(LocalRedirectAddressTemplateProperty, "1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.UserGroup,
					string.Empty));

			this.localRedirectPorts = AddPreference(
				new PreferenceProperty<string>(LocalRedirectPortsProperty, "1.0",
					PreferencePersistenceScope.Server,
					PreferenceUsage.UserGroup,
					string.Empty));
		}

		#endregion

		#region Properties

		/// <summary>
		/// True only when both id and secret are non-blank; the redirect values play no part.
		/// </summary>
		public bool HasClientPreferences => !string.IsNullOrWhiteSpace(ClientId)
			&& !string.IsNullOrWhiteSpace(ClientSecret);

		#endregion

		#region CustomPreference

		public override string SubCategory => SubCategoryName;

		public override string Category => "Connectors";

		#endregion

		/// <summary>
		/// Supplied by each subclass and exposed as SubCategory.
		/// </summary>
		protected abstract string SubCategoryName { get; }

		public string ClientId => this.clientId.Value;

		public string ClientSecret => this.clientSecret.Value;

		public string LocalRedirectAddressTemplate => this.localRedirectAddressTemplate.Value;

		public string LocalRedirectPorts => this.localRedirectPorts.Value;
	}
}
