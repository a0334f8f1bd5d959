/*
 * Fetches authorization server metadata over HTTP and turns it into issuer, authorization endpoint
 * and token endpoint settings. When the server publishes a registration endpoint, that is added as
 * a temporary setting. The metadata URL comes from an earlier temporary metadata endpoint setting
 * if there is one. Otherwise it is derived from the issuer, using the OpenID Connect or the plain
 * OAuth2 well-known path depending on the provider type. A failed request throws a token error
 * once enumeration starts.
 */
using Elteno.Dxp.Framework.Login.OAuth2;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.OAuth2;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class LoadAuthorizationServerMetadata : IOAuth2SettingsSegment
    {
        private const string DefaultMetadataPath = ".well-known/oauth-authorization-server";
        private const string DefaultOpenIdMetadataPath = ".well-known/openid-configuration";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LoadAuthorizationServerMetadata));
        private readonly OAuth2IdentityProviderType type;

        public LoadAuthorizationServerMetadata(OAuth2IdentityProviderType type)
        {
            this.type = type;
        }

        public IEnumerable<ITokenSetting<object>> GetSettings(IDataAdapterExecutionContext executionContext, IntermediateOAuth2Settings currentSettings, System.Threading.CancellationToken cancellationToken)
        {
            var metadataEndpoint = currentSettings.GetMetadataEndpoint(required: false);
            if (metadataEndpoint == null)
            {
                // The issuer is required on this path, so a settings set with neither a metadata
                // endpoint nor an issuer throws here.
                metadataEndpoint = currentSettings.GetIssuer().AppendPath(type == OAuth2IdentityProviderType.OpenIdConnect
                    ? DefaultOpenIdMetadataPath
                    : DefaultMetadataPath);
                Logger.DebugFormat("Using default metadata endpoint: '{0}'.", metadataEndpoint);
            }

            var reader = new JsonWebServiceReader(null);
            var getMetadata = reader.ExecuteHttpWebRequest<OAuth2AuthorizationServerMetadata>(metadataEndpoint, cancellationToken);

            // The success branch passes the metadata through unchanged and the error branch
            // throws, so metadata is always set past this point.
            var metadata = getMetadata.Select(
                x => x,
                errorMessage => throw DataAdapterMethodError.CreateTokenError(errorMessage).Exception());

            yield return TokenSetting.Issuer(metadata.Issuer, TokenSettingOrigin.ProviderMetadata);
            yield return TokenSetting.AuthorizationEndpoint(metadata.AuthorizationEndpoint, TokenSettingOrigin.ProviderMetadata);
            yield return TokenSetting.TokenEndpoint(metadata.TokenEndpoint, TokenSettingOrigin.ProviderMetadata);
            if (metadata.RegistrationEndpoint != null)
            {
                // The endpoint is kept temporary so a later registration segment can read it
                // through GetRegistrationEndpoint without it appearing in the final settings.
                yield return IntermediateOAuth2Setting.RegistrationEndpoint(metadata.RegistrationEndpoint);
            }
        }

        public string GetLogDetails() => $"identity provider type: '{type}'.";
    }
}
