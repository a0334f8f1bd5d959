using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
    internal sealed class OAuth2IdentityProviderRegistry
    {
        /// <summary>
        /// This class provides the ability to manipulate a collection of identity provider info where the keys are
        /// the issuer URLs of the identity providers.
        /// </summary>
        private sealed class OAuth2IdentityProvidersCollection : KeyedCollection<Uri, OAuth2IdentityProviderInfo>
        {
            /// <summary>
            /// The first provider with a given issuer wins; later duplicates are logged and skipped
            /// instead of throwing, which Add would do on a repeated key.
            /// </summary>
            public OAuth2IdentityProvidersCollection(IEnumerable<OAuth2IdentityProviderInfo> providers)
            {
                foreach (var provider in providers)
                {
                    if (this.Contains(provider.Issuer))
                    {
                        Logger.DebugFormat("The identity provider '{0}' will not be added since an identity provider with the same issuer already exists. Note that issuer URLs must be unique.", provider.DisplayName);
                        continue;
                    }

                    this.Add(provider);
                }
            }

            /// <summary>
            /// Keys use Uri equality, so issuers differing only in host case compare equal while a
            /// trailing slash makes them distinct.
            /// </summary>
            protected override Uri GetKeyForItem(OAuth2IdentityProviderInfo item) => item.Issuer;
        }

        /// <summary>
        /// Starts empty so Providers and lookups work before Initialize runs.
        /// </summary>
        private OAuth2IdentityProvidersCollection _providers = new OAuth2IdentityProvidersCollection(Enumerable.Empty<OAuth2IdentityProviderInfo>());

        // Either the list of issuer URIs fetched from the Elteno Server (left),
        // or an exception that occurred when fetching the list (right).
        private Either<IReadOnlyList<Uri>,Exception> _zalviniaProviders = Either<IReadOnlyList<Uri>, Exception>.CreateLeft(new List<Uri>());

        private bool _initialized;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OAuth2IdentityProviderRegistry));
        /// <summary>
        /// The server path for the provider list.
        /// </summary>
        private const string ProvidersEndpointZalvinia = "/elteno/wp/backend/oauth2/servers/list";

        /// <summary>
        /// Initializes the identity provider registry using optional identity providers as the initial set.
        /// </summary>
        /// <param name="providers">The identity providers.</param>
        private void Initialize(IEnumerable<OAuth2IdentityProviderInfo> providers)
        {
            Logger.Debug("Initializing identity provider registry.");
            // The flag is set here but never read by the code in this class.
            this._initialized = true;
            // Replaces the whole collection, so calling Initialize again drops any previously
            // loaded providers.
            this._providers = new OAuth2IdentityProvidersCollection(providers ?? Enumerable.Empty<OAuth2IdentityProviderInfo>());
        }

        /// <summary>
        /// Initializes the identity provider registry using identity providers fetched from the application services.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public void Initialize(IServiceProvider serviceProvider)
        {
            var providers = OAuth2Preferences.ParseOAuth2IdentityProviderRegistry(
                serviceProvider.RequireService<PreferenceManager>().GetPreference<OAuth2Preferences>().OAuth2IdentityProviderRegistry);

            var connectivityService = serviceProvider.GetService<ConnectivityService>();
            var oauth2Capabilities = serviceProvider.GetService<IOAuth2Capabilities>();
            // The server list is fetched only for confidential clients on a server supporting this
            // OAuth mode; with the desktop capabilities, which are always public, this branch is
            // skipped and the list stays empty.
            if (connectivityService?.Server != null && connectivityService.Server.SupportsTdvOAuth && oauth2Capabilities != null && !oauth2Capabilities.IsPublicClient)
            {
                try
                {
                    // Only InvalidOperationException is caught; other failures, including a
                    // malformed issuer in the Uri constructor below, propagate out of Initialize.
                    OAuth2AuthenticationHelper.ListProvidersOnZalvinia(ProvidersEndpointZalvinia, out List<ListProvidersResponse.Provider> providerList);
                    // A null list leaves the previous result in place, which on first use is the
                    // empty list.
                    if (providerList != null)
                    {
                        var providersList = new List<Uri>();
                        foreach (var kvp in providerList)
                        {
                            providersList.Add(new Uri(kvp.Issuer, UriKind.Absolute));
                        }

                        this._zalviniaProviders = Either<IReadOnlyList<Uri>, Exception>.CreateLeft(providersList);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // The error is kept rather than thrown so ZalviniaProviderExists can report it to
                    // the caller later.
                    this._zalviniaProviders = Either<IReadOnlyList<Uri>, Exception>.CreateRight(ex);
                }
                
            }

            // Local preferences are loaded even when the server fetch failed.
            this.Initialize(providers);
        }

        /// <summary>
        /// Gets all available identity providers.
        /// </summary>
        public IEnumerable<OAuth2IdentityProviderInfo> Providers => _providers;

        /// <summary>
        /// Gets all identity providers of the type TibcoCloud that are available.
        /// </summary>
        public IEnumerable<OAuth2IdentityProviderInfo> CloudProviders => this.Providers.Where(idp => idp.Type == OAuth2IdentityProviderType.TibcoCloud);
        
        /// <summary>
        /// Attempts to get the identity provider info for a given identity provider.
        /// </summary>
        /// <param name="issuer">The provider Issuer</param>
        /// <param name="provider">The provider.</param>
        /// <returns>True if the provider was found, false otherwise.</returns>
        public bool TryGetProviderByIssuer(Uri issuer, out OAuth2IdentityProviderInfo provider)
        {
            Logger.DebugFormat("Trying to get a provider with key '{0}'.", issuer);
            // Issuer must not be null, because the keyed collection rejects a null key.
            if (!this._providers.Contains(issuer))
            {
                Logger.Debug("Could not find provider.");
                provider = null;
                return false;
            }

            Logger.Debug("Found provider.");
            provider = this._providers[issuer];
            return true;
        }

        /// <summary>
        /// Checks if a provider exists from the fetched list of Providers.
        /// </summary>
        /// <param name="issuer">Presenting a URL without checking against the ZALVINIA</param>
        /// <returns><c>true</c> if the <paramref name="issuer"/> exist, <c>false</c> otherwise</returns>
        public bool ZalviniaProviderExists(Uri issuer, out Exception error)
        {
            // A stored fetch error takes precedence: the result is false with that error, and no
            // lookup is attempted.
            if (this._zalviniaProviders.IsRight)
            {
                error = this._zalviniaProviders.Right;
                return false;
            }

            Logger.DebugFormat("Trying to get a provider from the Elteno Server with key '{0}'.", issuer);
            // A linear scan is acceptable because the list holds only what the server returned.
            foreach (var id in this._zalviniaProviders.Left)
            {
                // Uses Uri equality, so the comparison follows the same normalization as the local
                // registry keys; issuer must not be null.
                if (issuer.Equals(id))
                {
                    Logger.Debug("Found provider.");
                    error = null;
                    return true;
                }
            }

            Logger.Debug("Could not find provider.");
            // False with a null error means the list was read and the issuer is absent, as opposed
            // to a failed fetch.
            error = null;
            return false;
        }
    }
}
