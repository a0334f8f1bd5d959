/*
 * Declares a stored preference set of three strings: a client identifier, a client secret and a
 * tenant identifier, filed under the "Connectors" category and the "Azure AD Authentication"
 * subcategory. The constructor registers each value with the base class through AddPreference and
 * keeps the returned property, and the read-only properties expose the current values.
 * MicrosoftCommonAddIn registers this type with the host, and MicrosoftTokenSettingsProvider reads
 * it when building token settings.
 */
using System;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.Adapters.MicrosoftCommon
{
    [PersistenceVersion(1, 0)]
    internal class AzureActiveDirectoryPreferences : CustomPreference
    {
        #region Constants

        /// <summary>
        /// Keys passed to each PreferenceProperty; changing one changes the name the value is
        /// registered under.
        /// </summary>
        private const string ClientIdProperty = "ClientID";
        private const string ClientSecretProperty = "ClientSecret";
        private const string TenantIdProperty = "TenantID";

        #endregion

        #region Fields

        private readonly PreferenceProperty<string> clientId;
        private readonly PreferenceProperty<string> clientSecret;
        private readonly PreferenceProperty<string> tenantId;

        #endregion

        #region Constructor

        public AzureActiveDirectoryPreferences()
        {
            // All three values are kept on the server for user groups and default to an empty string, so readers
            // see "" rather than null until a value is written.
            this.clientId = AddPreference(new PreferenceProperty<string>(ClientIdProperty, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, String.Empty));
            this.clientSecret = AddPreference(new PreferenceProperty<string>(ClientSecretProperty, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, String.Empty));
            this.tenantId = AddPreference(new PreferenceProperty<string>(TenantIdProperty, "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, String.Empty));
        }

        #endregion

        #region Properties

        public override string SubCategory
        {
            get { return "Azure AD Authentication"; }
        }

        public override string Category
        {
            get { return "Connectors"; }
        }

        /// <summary>
        /// Yields "" when nothing has been stored, which the provider's whitespace check treats the
        /// same as unset.
        /// </summary>
        public string ClientId
        {
            get
            {
                return this.clientId.Value;
            }
        }

        public string ClientSecret
        {
            get
            {
                return this.clientSecret.Value;
            }
        }

        public string TenantId
        {
            get
            {
                return this.tenantId.Value;
            }
        }

        #endregion
    }
}
