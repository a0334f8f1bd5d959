/*
 * Describes one data adapter for a data source link, in either an enabled or a disabled shape, and
 * converts it to and from a JsonBundle. The live constructor fills every field from the factory
 * and link. The bundle constructor and ToJsonBundle handle only IsEnabled and DisabledMessage when
 * the adapter is disabled. A disabled instance therefore loses its other details when serialized.
 * Token authentication settings travel with the bundle only for authentication methods whose
 * Handle call runs the fourth delegate.
 */
namespace Elteno.Dxp.Data.Access
{
    using System.Linq;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Json;

    internal sealed class DataAdapterInfo
    {
        public DataAdapterInfo(JsonBundle bundle)
        {
            this.IsEnabled = bundle.GetBool("IsEnabled");
            // A disabled bundle carries only the message, so every other property stays null or
            // default for instances read this way.
            if (this.IsEnabled)
            {
                this.Capabilities = SerializedDataAdapterCapabilities.Deserialize(bundle.GetBundle("Capabilities"));
                this.DisplayName = bundle.GetString("DisplayName");
                this.AliasDisplayName = bundle.GetString("AliasDisplayName");
                this.SupportsWebUI = bundle.GetBool("SupportsWebUI");
                this.SvgIcons = new DataAdapterSvgIcons(bundle.GetString("SvgIcon16x16"), bundle.GetString("SvgIcon32x32"));
                this.AuthenticationMethod = DataAdapterAuthenticationMethod.FromJsonBundle(bundle.GetBundle("AuthenticationMethod"));
                this.HasCustomCredentialsPrompt = bundle.GetBool("HasCustomCredentialsPrompt");
                this.DisplayInfo = new AdapterDisplayInfo(bundle.GetBundle("DisplayInfo"));
                this.ConnectionInfo = new DataSourceInfo(bundle.GetBundle("ConnectionInfo"));
                TokenAuthenticationSettings tokenSettings = null;
                TokenAuthenticationSettingsCacheKey cacheKey = null;
                // Handle is given null for its first three delegates and a lambda for the fourth.
                // Token settings and their cache key are read only when Handle runs that fourth
                // one; otherwise both stay null.
                this.AuthenticationMethod.Handle<object>(null, null, null, () =>
                {
                    tokenSettings = new TokenAuthenticationSettings(bundle.GetBundle("TokenSettings"));
                    cacheKey = TokenAuthenticationSettingsCacheKey.Create(bundle.GetBundle("TokenSettingsCacheKey"));
                    return null;
                });
                this.TokenSettings = tokenSettings;
                this.TokenSettingsCacheKey = cacheKey;
            }
            else
            {
                this.DisabledMessage = bundle.GetString("DisabledMessage");
            }
        }

        /// <summary>
        /// Reads capabilities, display info and connection info from the link's adapter, and icons
        /// and names from the factory. The token settings are taken as given.
        /// </summary>
        public DataAdapterInfo(DataAdapterFactory factory, DataAccessDataSourceLink dataSourceLink, TokenAuthenticationSettings tokenSettings, TokenAuthenticationSettingsCacheKey tokenSettingsCacheKey)
        {
            var adapter = dataSourceLink.DataAdapter;

            this.Capabilities = adapter.Capabilities;

            // If data adapter capabilities shows adapter is doing implicit aggregation on server side or continuous query is supported, disable the data source node.
            this.IsEnabled = !adapter.Capabilities.PerformsImplicitAggregation && !adapter.Capabilities.SupportsContinuousQueries;
            // The adapter is disabled if either capability flag is set. For example,
            // PerformsImplicitAggregation false and SupportsContinuousQueries true gives IsEnabled
            // = true && false = false, with the server-side message. The other fields below are
            // still filled in.
            if (!this.IsEnabled)
            {
                this.DisabledMessage = Elteno.Dxp.Data.Properties.Resources.ServerSideNotSupported;
            }

            this.DisplayName = factory.DisplayName;
            this.SupportsWebUI = factory.SupportsWebUI;
            this.SvgIcons = factory.AdapterFactoryResources.SvgIcons;
            this.AuthenticationMethod = dataSourceLink.AuthenticationMethod;
            this.HasCustomCredentialsPrompt = adapter.HasCustomCredentialsPromptModel;
            this.DisplayInfo = adapter.AdapterDisplayInfo;
            this.ConnectionInfo = adapter.ConnectionInfo;
            // Picks the display name of the factory alias whose Name equals the link's alias name.
            // With no match, FirstOrDefault yields null and AliasDisplayName stays null.
            this.AliasDisplayName = factory.AdapterAliases.FirstOrDefault(a => a.Name == dataSourceLink.AliasName)?.DisplayName;
            this.TokenSettings = tokenSettings;
            this.TokenSettingsCacheKey = tokenSettingsCacheKey;
        }

        /// <summary>
        /// Used only by CreateDisabled. It sets nothing but the flag and the message.
        /// </summary>
        private DataAdapterInfo(string disabledMessage)
        {
            this.IsEnabled = false;
            this.DisabledMessage = disabledMessage;
        }

        public DataAdapterCapabilities Capabilities { get; }

        public bool IsEnabled { get; }

        public string DisabledMessage { get; }

        public string DisplayName { get; }

        public string AliasDisplayName { get; }

        public bool SupportsWebUI { get; }

        public DataAdapterSvgIcons SvgIcons { get; }

        public DataAdapterAuthenticationMethod AuthenticationMethod { get; }

        public bool HasCustomCredentialsPrompt { get; }

        public AdapterDisplayInfo DisplayInfo { get; }

        public DataSourceInfo ConnectionInfo { get; }

        public TokenAuthenticationSettings TokenSettings { get; }

        public TokenAuthenticationSettingsCacheKey TokenSettingsCacheKey { get; }

        public static DataAdapterInfo CreateDisabled()
        {
            return new DataAdapterInfo(Elteno.Dxp.Data.Properties.Resources.AdapterDisabledMessage);
        }

        public JsonBundle ToJsonBundle()
        {
            var bundle = new JsonBundle();
            // The enabled branch dereferences Capabilities, SvgIcons, AuthenticationMethod,
            // DisplayInfo and ConnectionInfo, so they must all be set. That is why it cannot be
            // used for an instance built by CreateDisabled that was then marked enabled.
            if (this.IsEnabled)
            {
                bundle["Capabilities"] = this.Capabilities.ToJsonBundle();
                bundle["IsEnabled"] = true;
                bundle["DisplayName"] = this.DisplayName;
                bundle["AliasDisplayName"] = this.AliasDisplayName;
                bundle["SupportsWebUI"] = this.SupportsWebUI;
                bundle["SvgIcon16x16"] = this.SvgIcons.Icon16x16;
                bundle["SvgIcon32x32"] = this.SvgIcons.Icon32x32;
                bundle["AuthenticationMethod"] = this.AuthenticationMethod.ToJsonBundle();
                bundle["HasCustomCredentialsPrompt"] = this.HasCustomCredentialsPrompt;
                bundle["DisplayInfo"] = this.DisplayInfo.ToJsonBundle();
                bundle["ConnectionInfo"] = this.ConnectionInfo.ToJsonBundle();
                // The token keys are left out when they are null, which matches the bundle
                // constructor reading them only for token authentication.
                if (this.TokenSettings != null)
                {
                    bundle["TokenSettings"] = this.TokenSettings.ToJsonBundle();
                }
                if (this.TokenSettingsCacheKey != null)
                {
                    bundle["TokenSettingsCacheKey"] = this.TokenSettingsCacheKey.ToJsonBundle();
                }
            }
            else
            {
                bundle["IsEnabled"] = false;
                bundle["DisabledMessage"] = this.DisabledMessage;
            }
            return bundle;
        }
    }
}
