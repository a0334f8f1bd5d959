/*
 * Supplies OAuth2 client credentials for an issuer by reading two named secrets from the execution
 * context's IAdapterSecrets service. The constructor's delegate maps the issuer to the secret
 * parameter names. Because GetSettings is an iterator, the issuer lookup, the delegate call and
 * the secret reads run only when enumeration starts. It yields at most one client-credentials
 * setting, tagged with the Secrets origin.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Authentication
{
    using Elteno.Dxp.Data.Access.Adapters;

    internal sealed class AdapterSecretsClientCredentials : IOAuth2SettingsSegment
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdapterSecretsClientCredentials));
        /// <summary>
        /// Maps an issuer URI to the names of the secrets that hold its client id and client
        /// secret.
        /// </summary>
        private readonly Func<Uri, (string KeyParameter, string SecretParameter)> getKeys;

        public AdapterSecretsClientCredentials(Func<Uri, (string KeyParameter, string SecretParameter)> getKeys)
        {
            this.getKeys = getKeys;
        }

        public IEnumerable<ITokenSetting<object>> GetSettings(IDataAdapterExecutionContext executionContext, IntermediateOAuth2Settings currentSettings, System.Threading.CancellationToken cancellationToken)
        {
            Logger.Debug("Reading client credentials from adapter secrets.");
            // The issuer is required here, so Get throws an internal data adapter error if no
            // earlier segment supplied one.
            var issuer = currentSettings.GetIssuer();
            var (keyParameter, secretParameter) = getKeys(issuer);
            var secretsService = executionContext.GetService<IAdapterSecrets>();
            if (secretsService == null)
            {
                Logger.Debug("The IAdapterSecrets service is not available.");
                yield break;
            }

            var clientId = secretsService.GetSecret(keyParameter);
            // A missing client id yields nothing, while the secret is passed on as whatever
            // GetSecret returned, null included.
            if (clientId == null)
            {
                yield break;
            }

            var secret = secretsService.GetSecret(secretParameter);
            yield return TokenSetting.ClientCredentials(new OAuth2ClientCredentials(clientId, secret), TokenSettingOrigin.Secrets);
        }

        public string GetLogDetails() => string.Empty;
    }
}
