using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A common base class for token settings providers.
    /// </summary>
    [DataAccessApi]
    public abstract class TokenSettingsProvider
    {
        /// <summary>
        /// Created by string name, not by type, so the logger name is the bare class name without
        /// its namespace.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(nameof(TokenSettingsProvider));

        /// <summary>
        /// Gets the cache key of the settings provider.
        /// </summary>
        public abstract TokenAuthenticationSettingsCacheKey CacheKey { get; }

        /// <summary>
        /// Gets the name (secret key) of the client ID.
        /// </summary>
        /// <remarks>Not <see langword="null"/> if the provider stored the client ID in the adapter secrets.</remarks>
        public string ClientIdKey => ClientIdKeyCore;

        /// <summary>
        /// Gets the name (secret key) of the client secret. Only present if the adapter uses a confidential client.
        /// </summary>
        /// <remarks>Not <see langword="null"/> if the provider stored the client secret in the adapter secrets.</remarks>
        public string ClientSecretKey => ClientSecretKeyCore;

        /// <summary>
        /// Called from the public <see cref="ClientIdKey"/> property.
        /// Must be overridden in derived classes. By default, this implementation returns <see langword="null"/>.
        /// </summary>
        protected virtual string ClientIdKeyCore
        {
            get { return null; }
        }

        /// <summary>
        /// Called from the public <see cref="ClientSecretKey"/> property.
        /// Must be overridden in derived classes. By default, this implementation returns <see langword="null"/>.
        /// </summary>
        protected virtual string ClientSecretKeyCore
        {
            get { return null; }
        }

        /// <summary>
        /// Computes the token authentication settings.
        /// </summary>
        /// <param name="executionContext">An execution context that may be used to read application and adapter specific settings, data adapter preferences, etc.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>The token authentication settings.</returns>
        internal virtual TokenAuthenticationSettings ComputeSettings(IDataAdapterExecutionContext executionContext, CancellationToken cancellationToken)
        {
            Logger.Debug("Computing token authentication settings...");

            // Default settings come first in the combined sequence. Because each name takes the
            // first match, a client-credentials setting from the adapter secrets wins over one
            // from ComputeSettingsCore.
            var defaultSettingsResult = ComputeDefaultSettings(executionContext);

            var settings = defaultSettingsResult.Settings;
            var accessTokenLifetime = defaultSettingsResult.AccessTokenLifetime;

            var allSettings = settings.Concat(ComputeSettingsCore(executionContext, cancellationToken));
            // ToLookup runs the key selector eagerly over every setting, so the cancellation check
            // fires once per setting during this call and not later.
            var indexedSettings =
                allSettings.ToLookup(s =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Logger.DebugFormat("Computing '{0}' setting.", s.Name);
                    return s.Name;
                });

            // Duplicate names are allowed. Every copy after the first is silently ignored.
            var protocolSetting = indexedSettings[TokenSetting.ProtocolName].FirstOrDefault();
            var issuerSetting = indexedSettings[TokenSetting.IssuerName].FirstOrDefault();
            var scopeSetting = indexedSettings[TokenSetting.ScopeName].FirstOrDefault();
            var accessScopeSetting = indexedSettings[TokenSetting.AccessScopeName].FirstOrDefault();
            var clientCredentialsSetting = indexedSettings[TokenSetting.ClientCredentialsName].FirstOrDefault();
            var authorizationEndpointSetting = indexedSettings[TokenSetting.AuthorizationEndpointName].FirstOrDefault();
            var tokenEndpointSetting = indexedSettings[TokenSetting.TokenEndpointName].FirstOrDefault();
            var formsRedirectAddressSetting = indexedSettings[TokenSetting.FormsRedirectAddressName].FirstOrDefault();
            var formsRedirectPortsSetting = indexedSettings[TokenSetting.FormsRedirectPortsName].FirstOrDefault();
            var dataSourceSetting = indexedSettings[TokenSetting.DataSourceName].FirstOrDefault();
            var useResourceSetting = indexedSettings[TokenSetting.UseResourceName].FirstOrDefault();
            var resourceSetting = indexedSettings[TokenSetting.ResourceName].FirstOrDefault();

            // Only these nine settings are traced. DataSource, UseResource and Resource are not
            // included in the log line.
            LogSettings(
                protocolSetting,
                issuerSetting,
                scopeSetting,
                accessScopeSetting,
                clientCredentialsSetting,
                authorizationEndpointSetting,
                tokenEndpointSetting,
                formsRedirectAddressSetting,
                formsRedirectPortsSetting);

            // Protocol and Issuer are the only required settings. A missing one throws a token
            // error here, and every other setting may be null.
            ValidateSettingNotNull(TokenSetting.ProtocolName, protocolSetting);
            ValidateSettingNotNull(TokenSetting.IssuerName, issuerSetting);

            var settingsResult = new TokenAuthenticationSettings(
                protocolSetting.UnboxValue<string>(),
                issuerSetting.UnboxValue<Uri>(),
                scopeSetting?.UnboxValue<OAuth2Scope>(),
                accessScopeSetting?.UnboxValue<OAuth2Scope>(),
                resourceSetting?.UnboxValue<OAuth2Resource>(),
                dataSourceSetting?.UnboxValue<string>(),
                clientCredentialsSetting?.UnboxValue<OAuth2ClientCredentials>(),
                authorizationEndpointSetting?.UnboxValue<Uri>(),
                tokenEndpointSetting?.UnboxValue<Uri>(),
                formsRedirectAddressSetting?.UnboxValue<Uri>(),
                formsRedirectPortsSetting?.UnboxValue<IReadOnlyList<int>>(),
                useResourceSetting != null && bool.Parse(useResourceSetting.UnboxValue<string>()),
                accessTokenLifetime);

            Logger.Debug("Computing token authentication settings done.");
            return settingsResult;
        }

        /// <summary>
        /// Called from the internal <see cref="ComputeSettings"/> method.
        /// Computes the token settings.
        /// </summary>
        /// <param name="executionContext">An execution context that may be used to read application and adapter specific settings, data adapter preferences, etc.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        protected virtual IEnumerable<ITokenSetting<object>> ComputeSettingsCore(
            IDataAdapterExecutionContext executionContext,
            CancellationToken cancellationToken)
        {
            return Enumerable.Empty<ITokenSetting<object>>();
        }

        /// <summary>
        /// Returns no settings and no lifetime when the secrets service is missing or holds no
        /// client ID. The lifetime is taken from the secrets only when the credentials came from
        /// them.
        /// </summary>
        private (IEnumerable<ITokenSetting<object>> Settings, TimeSpan? AccessTokenLifetime) ComputeDefaultSettings(
            IDataAdapterExecutionContext executionContext)
        {
            Logger.Debug("Computing default token authentication settings...");

            var adapterSecrets = executionContext.GetService<IAdapterSecrets>();
            if (adapterSecrets == null)
            {
                Logger.DebugFormat("The '{0}' service is not available.", nameof(IAdapterSecrets));
                return (Enumerable.Empty<ITokenSetting<object>>(), default(TimeSpan?));
            }

            if (TryGetClientCredentialsFromAdapterSecrets(adapterSecrets, out var adapterSecretsClientCredentials))
            {
                Logger.Debug("Found client credentials in adapter secrets.");
                var settings = new ITokenSetting<OAuth2ClientCredentials>[]
                {
                    TokenSetting.ClientCredentials(adapterSecretsClientCredentials, TokenSettingOrigin.Secrets)
                };
                return (settings, adapterSecrets.ExpiresIn);
            }

            Logger.Debug("Could not get client credentials from adapter secrets.");
            return (Enumerable.Empty<ITokenSetting<object>>(), default(TimeSpan?));
        }

        [AssertionMethod]
        private static void ValidateSettingNotNull(string name, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] ITokenSetting<object> value)
        {
            if (value == null)
            {
                Logger.WarnFormat("Failed to read '{0}' setting.", name);
                throw DataAdapterMethodError.CreateTokenError(Localization.Format(Properties.Resources.DataAdapterTokenError_MissingSettingFormat, name)).Exception();
            }
        }

        private bool TryGetClientCredentialsFromAdapterSecrets(IAdapterSecrets adapterSecrets, out OAuth2ClientCredentials clientCredentials)
        {
            Logger.DebugFormat("Trying to get client credentials from adapter secrets using client ID key '{0}' and client secret key '{1}'.", ClientIdKey, ClientSecretKey);

            // With no keys defined, the secrets are never read.
            if (string.IsNullOrEmpty(ClientIdKey) && string.IsNullOrEmpty(ClientSecretKey))
            {
                Logger.Debug("Neither a client ID nor a client secret key is defined.");
                clientCredentials = null;
                return false;
            }

            // An empty key is treated as no key, so GetSecret is only called for keys that have a
            // value.
            var clientId = string.IsNullOrEmpty(ClientIdKey) ? null : adapterSecrets.GetSecret(ClientIdKey);
            var clientSecret = string.IsNullOrEmpty(ClientSecretKey) ? null : adapterSecrets.GetSecret(ClientSecretKey);

            // A client ID is required, but a missing secret is not. Credentials may be built with
            // a null secret, for a public client.
            if (clientId == null)
            {
                Logger.Debug("No client ID was found.");
                clientCredentials = null;
                return false;
            }

            clientCredentials = new OAuth2ClientCredentials(clientId, clientSecret);
            return true;
        }

        private static void LogSettings(params ITokenSetting<object>[] settings)
        {
            // Checked first so no message is built when tracing is off.
            if (TraceLogger.IsTraceEnabled(Logger) == false)
            {
                return;
            }

            var message = new StringBuilder();
            var separator = string.Empty;
            foreach (var setting in settings.Where(s => s != null))
            {
                // The value is written through its ToString, so client credentials appear in the
                // trace as whatever that method returns.
                message.Append(Localization.FormatInvariant("{0}{1}: '{2}' (origin: {3})", separator, setting.Name, setting.Value, setting.Origin));
                separator = ", ";
            }

            TraceLogger.Trace(Logger, message.ToString());
        }
    }
}
