/*
 * Holds the token settings collected so far while segments run, keyed by setting name, and gives
 * typed access to the ones later segments need. Combine builds a new instance from the existing
 * values followed by the added ones, so the current instance never changes. Because the
 * constructor keeps the first setting for each name, settings already present win over later ones.
 * The typed getters unbox by name and either throw or return null when a setting is absent, and
 * EnumerateTokenSettings returns the final set without the temporary endpoint settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Login.OAuth2;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class IntermediateOAuth2Settings
    {
        /// <summary>
        /// The empty settings.
        /// </summary>
        public static readonly IntermediateOAuth2Settings Empty = new IntermediateOAuth2Settings(Array.Empty<ITokenSetting<object>>());
        private readonly IReadOnlyDictionary<string, ITokenSetting<object>> currentSettings;

        private IntermediateOAuth2Settings(IEnumerable<ITokenSetting<object>> settings)
        {
            // The first occurrence wins. For the names Issuer, Issuer and TokenEndpoint, the first
            // Issuer and the TokenEndpoint are kept, and the second Issuer is dropped without
            // notice.
            var collected = new Dictionary<string, ITokenSetting<object>>();
            foreach (var setting in settings)
            {
                if (!collected.ContainsKey(setting.Name))
                {
                    collected.Add(setting.Name, setting);
                }
            }

            currentSettings = collected;
        }

        public Uri? GetIssuer(bool required = true) => Get<Uri>("Issuer", required);

        public Uri? GetAuthorizationEndpoint(bool required = true) => Get<Uri>("AuthorizationEndpoint", required);

        public Uri? GetTokenEndpoint(bool required = true) => Get<Uri>("TokenEndpoint", required);

        public Uri? GetMetadataEndpoint(bool required = true) => Get<Uri>(IntermediateOAuth2Setting.MetadataEndpointName, required);

        public Uri? GetRegistrationEndpoint(bool required = true) => Get<Uri>(IntermediateOAuth2Setting.RegistrationEndpointName, required);

        public Uri? GetFormsRedirectAddress(bool required = true) => Get<Uri>("FormsRedirectAddress", required);

        public IReadOnlyList<int>? GetFormsRedirectPorts(bool required = true) => Get<IReadOnlyList<int>>("FormsRedirectPorts", required);

        public ITokenSetting<OAuth2Scope>? GetAccessScope()
        {
            // A missing scope gives null rather than an error, unlike the getters called with
            // required true.
            currentSettings.TryGetValue("AccessScope", out var setting);
            if (setting == null)
            {
                return null;
            }

            // Rebuilds a typed scope setting from the boxed value and keeps its original origin.
            return TokenSetting.AccessScope(TokenSetting.UnboxValue<OAuth2Scope>(setting), setting.Origin);
        }

        /// <summary>
        /// Example: an Issuer from IssuerSegment combined with an Issuer read from provider
        /// metadata keeps the first one, so the metadata cannot replace it.
        /// </summary>
        public IntermediateOAuth2Settings Combine(IEnumerable<ITokenSetting<object>> addedSettings) =>
            new(currentSettings.Values.Concat(addedSettings));

        public IEnumerable<ITokenSetting<object>> EnumerateTokenSettings()
        {
            foreach (var setting in currentSettings.Values)
            {
                if (!IntermediateOAuth2Setting.IsTemporary(setting))
                {
                    yield return setting;
                }
            }
        }

        private T? Get<T>(string settingName, bool required) where T : class
        {
            // With required false a missing name falls through to the null check below. With
            // required true it throws an internal error that names the setting.
            if (!currentSettings.TryGetValue(settingName, out var setting) && required)
            {
                throw DataAdapterMethodError.CreateInternalError($"Expected setting '{settingName}' to be available.").Exception();
            }

            if (setting == null)
            {
                return null;
            }

            return TokenSetting.UnboxValue<T>(setting);
        }
    }
}
