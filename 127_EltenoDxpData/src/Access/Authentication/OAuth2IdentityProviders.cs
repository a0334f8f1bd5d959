/*
 * Exposes the identity provider registry as public provider descriptions and builds, for each
 * issuer, the list of segments that compute its token settings. Providers skips invalid entries,
 * while TryGet and CreateSettingsProvider look providers up by issuer. For a known issuer the list
 * starts with the given issuer and a resource segment. Confidential-only providers used by a
 * non-public client go straight to the pipe. Other providers also get preference reading, metadata
 * loading when the preferences lack endpoints, application-settings credentials for non-public
 * clients, and the access scope. Lookup failures are not thrown here; they come back as a provider
 * whose settings computation throws the recorded error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Internal.Utilities;
using ErrorDetails = Elteno.Dxp.Data.Access.Adapters.LocalizedKeyValuePair;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class OAuth2IdentityProviders : IOAuth2IdentityProviders
    {
        private readonly OAuth2IdentityProviderRegistry registry;
        private readonly IOAuth2Capabilities oauth2Info;

        public OAuth2IdentityProviders(OAuth2IdentityProviderRegistry registry, IOAuth2Capabilities oauth2Info)
        {
            Robustness.ValidateArgumentNotNull(nameof(registry), registry);
            Robustness.ValidateArgumentNotNull(nameof(oauth2Info), oauth2Info);
            this.registry = registry;
            this.oauth2Info = oauth2Info;
        }

        public IEnumerable<OAuth2IdentityProvider> Providers
        {
            // The query is lazy, so each enumeration reads the registry afresh.
            get { return registry.Providers.Where(p => p.Type != OAuth2IdentityProviderType.Invalid).Select(Convert); }
        }

        /// <summary>
        /// Unlike Providers, this lookup does not skip providers of the Invalid type.
        /// </summary>
        public bool TryGet(Uri issuer, out OAuth2IdentityProvider provider)
        {
            if (registry.TryGetProviderByIssuer(issuer, out var info))
            {
                provider = Convert(info);
                return true;
            }
            else
            {
                provider = null;
                return false;
            }
        }

        public TokenSettingsProvider CreateSettingsProvider(ITokenSetting<Uri> issuer, ITokenSetting<OAuth2Scope>? scope, ITokenSetting<string> dataSource)
        {
            if (!registry.TryGetProviderByIssuer(issuer.Value, out var info))
            {
                // Return a stand-in token settings provider that reports the error discovered
                // in the constructor. This enables us to return errors from a different call
                // depending on how the information is used.
                return new StandInSettingsProvider(
                    DataAdapterMethodError.CreateTokenError(
                        Localization.Format(Elteno.Dxp.Data.Properties.Resources.OAuth2MissingIssuer, issuer.Value))
                        .Exception());
            }

            // The issuer segment goes in first because later segments, such as metadata loading
            // and client credentials, call GetIssuer, which throws when no issuer is present.
            var settings = new List<IOAuth2SettingsSegment>
            {
                new IssuerSegment(issuer),
            };

            // At this point the scope reflects the origin where it came from, either user, preferences, or the cloud.
            var accessScope = scope ?? (info.DefaultScope is { } scopeFromProvider
                ? TokenSetting.Scope(OAuth2Scope.Create(scopeFromProvider), TokenSettingOrigin.Preferences)
                : TokenSetting.Scope(OAuth2Scopes.OfflineAccess, TokenSettingOrigin.Constant));

            settings.Add(new OAuth2Settings.ResourceSegment(info));

            // In this branch the pipe gets only the issuer and resource segments, with no
            // preferences, metadata, credentials or scope segment.
            if (info.ConfidentialClient == ConfidentialClientMode.Always && !oauth2Info.IsPublicClient)
            {
                // A failed check returns a provider carrying the registry's error, with its
                // message as a detail. When there is no error object, it carries a missing-issuer
                // message instead.
                if (!registry.ZalviniaProviderExists(issuer.Value, out var registryError))
                {
                    return new StandInSettingsProvider(
                        (registryError is not null
                            ? DataAdapterMethodError.CreateTokenError(
                                ExceptionHelper.GetuserMessageOrDefault(registryError, Properties.Resources.DataAdapterTokenError),
                                new[] { new ErrorDetails(Properties.Resources.DataAdapterErrorDetailsLabel, registryError.Message) })
                            : DataAdapterMethodError.CreateTokenError(Localization.Format(Elteno.Dxp.Data.Properties.Resources.OAuth2MissingIssuerZalvinia, issuer.Value)))
                        .Exception());
                }

                // accessScope is the caller's scope if given, otherwise the provider's default
                // scope with the Preferences origin, otherwise offline access with the Constant
                // origin.
                return OAuth2SettingsPipe.CreateProvider(issuer.Value, accessScope, dataSource, settings.ToArray());
            }

            // HasEndpoints is read here, while the list is being built, to decide whether metadata
            // needs to be loaded at all.
            var providerInfo = new ReadProviderInfoPreference(info);
            settings.Add(providerInfo);

            // Metadata is not read if the provider info exist in preferences, since they have previously been set.
            if (!providerInfo.HasEndpoints)
            {
                settings.Add(new LoadAuthorizationServerMetadata(info.Type));
            }

            // If the plugin is used as a public client we don't use client credentials.
            if (!oauth2Info.IsPublicClient)
            {
                // On this path, application settings are the only credential source added.
                settings.Add(new ApplicationSettingsClientCredentials());
            }

            // The scope segment is added last, after every other segment in the list.
            settings.Add(new OAuth2Settings.AccessScopeSegment(accessScope));

            return OAuth2SettingsPipe.CreateProvider(issuer.Value, accessScope, dataSource, settings.ToArray());
        }

        private static OAuth2IdentityProvider Convert(OAuth2IdentityProviderInfo info) =>
            new OAuth2IdentityProvider(info.Issuer, info.DisplayName, info.DefaultScope);

        private sealed class IssuerSegment : IOAuth2SettingsSegment
        {
            private readonly ITokenSetting<Uri> issuer;

            public IssuerSegment(ITokenSetting<Uri> issuer)
            {
                this.issuer = issuer;
            }

            public IEnumerable<ITokenSetting<object>> GetSettings(IDataAdapterExecutionContext executionContext, IntermediateOAuth2Settings currentSettings, System.Threading.CancellationToken cancellationToken)
            {
                // Yields the caller's issuer setting unchanged, keeping its original origin.
                yield return issuer;
            }

            public string GetLogDetails() => $"issuer: '{issuer.Value.OriginalString}'";
        }

        private sealed class StandInSettingsProvider : TokenSettingsProvider
        {
            private readonly DataAdapterException exception;

            public StandInSettingsProvider(DataAdapterException exception)
            {
                this.exception = exception;
            }

            public override TokenAuthenticationSettingsCacheKey CacheKey
            {
                get
                {
                    // A random id makes sure this cannot be cached.
                    return TokenAuthenticationSettingsCacheKey.Create(new DataAdapterTypeIdentifier(Guid.NewGuid().ToString()));
                }
            }

            /// <summary>
            /// The same exception object, built once in CreateSettingsProvider, is thrown on every
            /// call, so the error appears wherever the settings are first used.
            /// </summary>
            protected override IEnumerable<ITokenSetting<object>> ComputeSettingsCore(IDataAdapterExecutionContext executionContext, System.Threading.CancellationToken cancellationToken)
            {
                throw exception;
            }
        }
    }
}
