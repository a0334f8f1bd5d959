/*
 * Supplies the OAuth 2.0 token settings for signing in to Microsoft's login endpoints.
 * ComputeSettingsCore yields constant protocol, issuer and scopes, then endpoints and optional
 * client credentials, and finally the forms localhost redirect setting. Endpoints and credentials
 * are resolved from the Azure AD preferences first and the application settings second, and each
 * setting records that source as its origin. Subclasses supply Scope and may override AccessScope;
 * the optional factory delegate changes how client credentials are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.MicrosoftCommon.Properties;

namespace Elteno.Dxp.Data.Adapters.MicrosoftCommon
{
    /// <summary>
    /// Builds client credentials from an ID and secret; callers check only the ID, so the secret
    /// may arrive empty.
    /// </summary>
    internal delegate OAuth2ClientCredentials MicrosoftOAuth2ClientCredentialsFactory(string clientId, string clientSecret);

    internal abstract class MicrosoftTokenSettingsProvider : TokenSettingsProvider
    {
        #region Constants

        private static readonly ILog Logger = LogManager.GetLogger(typeof(MicrosoftTokenSettingsProvider));

        private static readonly Uri Issuer = new Uri("https://login.microsoftonline.com/");

        private const string Protocol = "oauth2";
        /// <summary>
        /// Used when neither preferences nor settings name a tenant; the log text treats this as a
        /// multi-tenant environment.
        /// </summary>
        private const string DefaultTenantId = "common";

        private const string AuthorizationEndpointFormat = "https://login.microsoftonline.com/{0}/oauth2/v2.0/authorize";
        private const string TokenEndpointFormat = "https://login.microsoftonline.com/{0}/oauth2/v2.0/token";

        #endregion

        #region Fields

        private readonly MicrosoftOAuth2ClientCredentialsFactory clientCredentialsFactory;

        #endregion

        #region Constructors

        protected MicrosoftTokenSettingsProvider(MicrosoftOAuth2ClientCredentialsFactory clientCredentialsFactory = null)
        {
            // Without a factory, credentials are built directly from the ID and secret.
            this.clientCredentialsFactory = clientCredentialsFactory ?? ((clientId, clientSecret) => new OAuth2ClientCredentials(clientId, clientSecret));
        }

        #endregion

        #region Properties

        protected abstract OAuth2Scope Scope { get; }

        /// <summary>
        /// Defaults to Scope, so both yielded scope settings are equal unless a subclass overrides
        /// this.
        /// </summary>
        protected virtual OAuth2Scope AccessScope => this.Scope;

        #endregion

        #region Methods

        /// <summary>
        /// Iterator: nothing runs, not even the preference lookup, until enumerated, and each new
        /// enumeration repeats the lookup.
        /// </summary>
        protected override IEnumerable<ITokenSetting<object>> ComputeSettingsCore(IDataAdapterExecutionContext executionContext, CancellationToken cancellationToken)
        {
            yield return TokenSetting.Protocol(Protocol, TokenSettingOrigin.Constant);

            yield return TokenSetting.Issuer(Issuer, TokenSettingOrigin.Constant);

            yield return TokenSetting.Scope(this.Scope, TokenSettingOrigin.Constant);
            yield return TokenSetting.AccessScope(this.AccessScope, TokenSettingOrigin.Constant);

            IAdapterPreferences adapterPreferences = executionContext.GetService<IAdapterPreferences>();
            // Read once and shared by the endpoint and credential steps, so both use the same
            // preference object.
            var azurePreferences = (AzureActiveDirectoryPreferences)adapterPreferences.GetPreference(typeof(AzureActiveDirectoryPreferences));

            // Endpoint address settings are optional since default endpoints can be used.
            foreach (ITokenSetting<Uri> endpointSetting in ComputeEndpoints(azurePreferences))
            {
                yield return endpointSetting;
            }

            // Client credentials are optional since client identifiers/secrets are not required.
            ITokenSetting<OAuth2ClientCredentials> clientCredentialsSetting = this.ComputeClientCredentials(azurePreferences);
            if (clientCredentialsSetting != null)
            {
                yield return clientCredentialsSetting;
            }

            // Yielded last and unconditionally, whether or not the optional settings were
            // produced.
            yield return TokenSetting.FormsLocalhostRedirectAddress(TokenSettingOrigin.Constant);
        }

        private static IEnumerable<ITokenSetting<Uri>> ComputeEndpoints(AzureActiveDirectoryPreferences azurePreferences)
        {
            Logger.Debug("Checking tenant ID to use.");

            // Order is preferences, then application settings, then "common"; whitespace-only
            // values count as unset. Both endpoints share one tenant and origin, e.g. blank
            // preference and setting "abc" give .../abc/oauth2/v2.0/token with origin Settings.
            string tenantId = DefaultTenantId;
            TokenSettingOrigin origin = TokenSettingOrigin.Constant;

            if (!string.IsNullOrWhiteSpace(azurePreferences.TenantId))
            {
                tenantId = azurePreferences.TenantId;
                origin = TokenSettingOrigin.Preferences;

                Logger.DebugFormat("Tenant ID '{0}' defined in preferences will be used.", tenantId);
            }
            else if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.TenantId))
            {
                tenantId = Properties.Settings.Default.TenantId;
                origin = TokenSettingOrigin.Settings;

                Logger.DebugFormat("Tenant ID '{0}' defined in application settings will be used.", tenantId);
            }
            else
            {
                Logger.Debug("Tenant ID was not found in either preferences or application settings. Note that a multi-tenant environment will be assumed.");
            }

            yield return TokenSetting.AuthorizationEndpoint(Localization.FormatInvariant(AuthorizationEndpointFormat, tenantId), origin);
            yield return TokenSetting.TokenEndpoint(Localization.FormatInvariant(TokenEndpointFormat, tenantId), origin);
        }

        private ITokenSetting<OAuth2ClientCredentials> ComputeClientCredentials(AzureActiveDirectoryPreferences azurePreferences)
        {
            Logger.Debug("Could not read token client settings from adapter secrets service.");

            // Preference credentials win even when application settings also hold an ID; the
            // secret is not checked, so an ID with an empty secret still counts.
            if (this.TryCreateClientCredentials(azurePreferences.ClientId, azurePreferences.ClientSecret, out OAuth2ClientCredentials clientCredentials))
            {
                Logger.Debug("Token client settings successfully read from preferences.");
                return TokenSetting.ClientCredentials(clientCredentials, TokenSettingOrigin.Preferences);
            }

            Logger.Debug("Could not read client settings from preferences.");
            // Fallback to application settings, reached only when the preference client ID is
            // blank.
            if (this.TryCreateClientCredentials(
                Properties.Settings.Default.ClientId,
                Properties.Settings.Default.ClientSecret,
                out clientCredentials))
            {
                Logger.Debug("Reading client settings from application settings.");
                return TokenSetting.ClientCredentials(clientCredentials, TokenSettingOrigin.Settings);
            }

            Logger.Debug("Could not read client settings from application settings.");
            // Null tells ComputeSettingsCore to yield no credentials setting at all.
            return null;
        }

        private bool TryCreateClientCredentials(string clientId, string clientSecret, out OAuth2ClientCredentials clientCredentials)
        {
            // Only the ID is validated; blank or whitespace IDs fail, while the secret is passed
            // on as given.
            if (string.IsNullOrWhiteSpace(clientId))
            {
                // Microsoft requires a client id.
                Logger.Debug("The client identifier is missing or invalid.");
                clientCredentials = null;
                return false;
            }

            clientCredentials = this.clientCredentialsFactory(clientId, clientSecret);
            return true;
        }

        #endregion
    }
}
