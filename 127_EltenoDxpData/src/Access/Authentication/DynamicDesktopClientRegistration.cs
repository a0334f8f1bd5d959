/*
 * Obtains client credentials through dynamic client registration and reuses earlier registrations.
 * A software statement is chosen by whether the cloud tenant registry reports a connection, and
 * the credentials manager is asked for credentials stored under the issuer and that statement. If
 * none are stored, the client is registered at the registration endpoint held in the intermediate
 * settings, and the response is stored under the issuer and yielded. Registration errors become
 * token-error exceptions. Because the method is an iterator, all of this, including the network
 * registration, happens only once enumeration begins.
 */
using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.OAuth2;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class DynamicDesktopClientRegistration : IOAuth2SettingsSegment
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DynamicDesktopClientRegistration));
        private readonly OAuth2ClientCredentialsManager clientCredentialsManager;

        public DynamicDesktopClientRegistration(OAuth2ClientCredentialsManager clientCredentialsManager)
        {
            this.clientCredentialsManager = clientCredentialsManager;
        }

        public IEnumerable<ITokenSetting<object>> GetSettings(IDataAdapterExecutionContext executionContext, IntermediateOAuth2Settings currentSettings, System.Threading.CancellationToken cancellationToken)
        {
            var softwareStatement = GetSoftwareStatement(executionContext);
            var issuer = currentSettings.GetIssuer();
            // Stored credentials are yielded first, and enumeration stops there; a new registration
            // is only attempted when no stored credentials exist.
            if (clientCredentialsManager.TryGetCredentials(issuer, softwareStatement, out var clientInfo))
            {
                yield return TokenSetting.ClientCredentials(clientInfo.Credentials, TokenSettingOrigin.DynamicClientRegistrationResponse);
                yield break;
            }

            OAuth2ClientRegistrationInformationResponse registrationResponse = default;
            // TryRegisterClient reports failure through its return value instead of throwing, and
            // fills the response through ref. GetRegistrationEndpoint is required, so a missing
            // endpoint throws before any request is made.
            var registrationError = OAuth2AuthenticationFlow.TryRegisterClient(softwareStatement, currentSettings.GetRegistrationEndpoint(),
                ref registrationResponse);
            // Cancellation is checked only after registration returns, and a cancelled run throws
            // before the new credentials are stored.
            cancellationToken.ThrowIfCancellationRequested();

            if (registrationError is not null)
            {
                throw DataAdapterMethodError.CreateTokenError(registrationError.Message).Exception();
            }

            // The stored info is built from the response's own software statement, client id and
            // secret.
            clientInfo = OAuth2ClientRegistrationInfo.Create(registrationResponse.SoftwareStatement, registrationResponse.ClientId,
                registrationResponse.ClientSecret);
            // The credentials are stored before they are yielded, so a later call for this issuer
            // can take the stored-credentials branch instead of registering again.
            clientCredentialsManager.StoreCredentials(issuer, clientInfo);

            yield return TokenSetting.ClientCredentials(clientInfo.Credentials, TokenSettingOrigin.DynamicClientRegistrationResponse);
        }

        public string GetLogDetails() => string.Empty;

        /// <summary>
        /// A connected cloud tenant gives the default statement, and any other state gives the
        /// on-premises one.
        /// </summary>
        private static string GetSoftwareStatement(IServiceProvider serviceProvider)
        {
            Logger.Debug("Getting software statement.");
            var cloudTenantRegistry = Framework.Services.Extensions.RequireService<Cloud.CloudTenantRegistry>(serviceProvider);
            if (cloudTenantRegistry.IsConnected)
            {
                Logger.Debug("Using default software statement.");
                return ProductConstants.SoftwareStatement;
            }

            Logger.Debug("Using on-prem software statement.");
            return ProductConstants.OnPremClientSoftwareStatement;
        }
    }
}
