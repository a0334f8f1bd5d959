/*
 * A pipe segment that turns preconfigured identity-provider information into token settings, all
 * tagged as coming from preferences. Endpoint paths may be absolute, or relative to the provider's
 * issuer. Client id, redirect address and redirect ports are emitted only when the running context
 * reports a public client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class ReadProviderInfoPreference : IOAuth2SettingsSegment
    {
        private readonly OAuth2IdentityProviderInfo info;

        public ReadProviderInfoPreference(OAuth2IdentityProviderInfo info)
        {
            this.info = info;
        }

        /// <summary>
        /// True only when both the authorization and token endpoints are non-empty; a missing
        /// Metadata counts as false.
        /// </summary>
        public bool HasEndpoints => !string.IsNullOrEmpty(info.Metadata?.AuthorizationEndpoint) && !string.IsNullOrEmpty(info.Metadata?.TokenEndpoint);
        /// <summary>
        /// Iterator that ignores currentSettings; its output depends only on the stored info and
        /// the public-client capability.
        /// </summary>
        public IEnumerable<ITokenSetting<object?>> GetSettings(IDataAdapterExecutionContext executionContext, IntermediateOAuth2Settings currentSettings, CancellationToken cancellationToken)
        {
            var metadata = info.Metadata;
            if (metadata is not null)
            {
                if (!string.IsNullOrEmpty(metadata.DocumentPath))
                {
                    // The metadata document location is emitted as an intermediate setting rather
                    // than a token setting, so segments later in the pipe can use it.
                    yield return IntermediateOAuth2Setting.MetadataEndpoint(CreateUri(metadata.DocumentPath));
                }

                if (!string.IsNullOrEmpty(metadata.AuthorizationEndpoint))
                {
                    yield return TokenSetting.AuthorizationEndpoint(CreateUri(metadata.AuthorizationEndpoint!).OriginalString, TokenSettingOrigin.Preferences);
                }

                if (!string.IsNullOrEmpty(metadata.TokenEndpoint))
                {
                    yield return TokenSetting.TokenEndpoint(CreateUri(metadata.TokenEndpoint!).OriginalString, TokenSettingOrigin.Preferences);
                }
            }

            // Client settings need both a PublicClient entry and a public-client capability. The
            // capability service is requested only when PublicClient is non-null, because of the
            // short-circuit.
            var publicClient = info.PublicClient;
            if (publicClient is not null &&
                executionContext.RequireService<IOAuth2Capabilities>().IsPublicClient)
            {
                if (!string.IsNullOrEmpty(publicClient.Id))
                {
                    // The secret is passed through unchecked and may be empty; only a non-empty id
                    // triggers this setting.
                    yield return TokenSetting.ClientCredentials(publicClient.Id!, publicClient.Secret, TokenSettingOrigin.Preferences);
                }

                if (!string.IsNullOrEmpty(publicClient.RedirectUrl))
                {
                    yield return TokenSetting.FormsRedirectAddress(publicClient.RedirectUrl!, TokenSettingOrigin.Preferences);
                }
                if (publicClient.RedirectPorts.Any())
                {
                    yield return TokenSetting.FormsRedirectPorts(publicClient.RedirectPorts, TokenSettingOrigin.Preferences);
                }
            }
        }

        public string GetLogDetails() => string.Format("info: {0}", info);

        /// <summary>
        /// Example: an absolute value is returned unchanged. A relative value such as
        /// "connect/token" fails the absolute parse and is combined with info.Issuer via
        /// AppendPath.
        /// </summary>
        private Uri CreateUri(string relativeOrAbsoluteUri)
        {
            if (Uri.TryCreate(relativeOrAbsoluteUri, UriKind.Absolute, out var endpoint))
            {
                return endpoint;
            }

            return info.Issuer.AppendPath(relativeOrAbsoluteUri);
        }
    }
}
