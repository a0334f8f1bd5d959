/*
 * Builds a token settings provider for a tenant resource URI. The requested scope is a constant
 * setting. The segments are listed to load the cloud issuer, load the authorization server
 * metadata, and then read client credentials from adapter secrets and from application settings.
 * Adapter-secret lookup keys are derived from the issuer, so each issuer has its own pair of keys.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Authentication.OAuth2Settings;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class WebTibcoCloudTokenSettings : ITibcoCloudTokenSettings
    {
        private const string ClientIdKey = "TibcoCloudClientId";
        private const string ClientSecretKey = "TibcoCloudClientSecret";

        public TokenSettingsProvider CreateProvider(Uri tenantResourceUri, OAuth2Scope scope)
        {
            return OAuth2SettingsPipe.CreateProvider(
                tenantResourceUri,
                TokenSetting.Scope(scope, TokenSettingOrigin.Constant),
                null,
                new IOAuth2SettingsSegment[]
                {
                    new LoadCloudIssuer(tenantResourceUri),
                    new LoadAuthorizationServerMetadata(OAuth2IdentityProviderType.TibcoCloud),
                    new AdapterSecretsClientCredentials(GetAdapterSecretsKeys),
                    new ApplicationSettingsClientCredentials(),
                });
        }

        /// <summary>
        /// Used by the adapter-secrets segment once the issuer is known; the id and secret keys
        /// differ only by key name.
        /// </summary>
        private static (string? qualifiedKey, string? qualifiedSecret) GetAdapterSecretsKeys(Uri issuer)
        {
            // OriginalString is used, so the key follows the issuer text as written; an issuer
            // with and without a trailing slash gives different keys.
            var clientIdKey = CreateQualifiedKey(issuer.OriginalString, ClientIdKey);
            var clientSecretKey = CreateQualifiedKey(issuer.OriginalString, ClientSecretKey);
            return (clientIdKey, clientSecretKey);
        }

        private static string CreateQualifiedKey(string issuer, string keyName)
        {
            var bytes = Encoding.UTF8.GetBytes(keyName + ":" + issuer);
            using (HashAlgorithm algorithm = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Sha256))
            {
                byte[] hashed = algorithm.ComputeHash(bytes);
                // Each of the 32 SHA-256 bytes becomes two lowercase hex digits, giving a
                // 64-character key.
                return string.Join(string.Empty, hashed.Select(b => b.ToString("x2")));
            }
        }
    }
}
