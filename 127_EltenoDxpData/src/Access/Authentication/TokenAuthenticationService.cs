/*
 * Manages OAuth2 access tokens for data adapters: it obtains them through a browser sign-in or an
 * authorization-code exchange, stores them, refreshes them and records which resources each token
 * has consent for. Tokens come from two places: the token provider's integrated tokens, each
 * wrapped with the integrated refresher, and the handles kept in the token store. Lookups merge
 * both sources, keep handles whose key equals or matches the requested key, rank exact keys first
 * and use the first one that refreshes without error. If no local token works, GetCurrentToken
 * asks the provider for a server token and stores it. Consent is added locally or through the
 * Elteno Server, depending on whether the token has an id.
 */
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Authentication;
using System.Threading;

namespace Elteno.Dxp.Data.Access.Authentication
{
    /// <summary>
    /// A service for token authentication.
    /// </summary>
    internal sealed class TokenAuthenticationService : ITokenAuthenticationService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TokenAuthenticationService));
        private readonly CobrandingService cobrandingService;
        private readonly ConnectivityService connectivityService;
        private readonly ITokenStore tokenStore;
        private readonly ITokenProvider tokenProvider;
        /// <summary>
        /// Attached to handles built from provider tokens and from tokens fetched from the Elteno
        /// Server, and to stored tokens whose Integrated flag is set.
        /// </summary>
        private readonly ITokenRefresher integratedTokenRefresher;
        /// <summary>
        /// Attached to profile tokens and to non-integrated stored tokens. It is also the only
        /// refresher TryRefreshToken uses, even for integrated tokens.
        /// </summary>
        private readonly ITokenRefresher externalTokenRefresher;
        /// <summary>
        /// {0} is the token id and {1} is the resource, as filled in by
        /// AddConsentedResourceToTokenEltenoServer.
        /// </summary>
        public const string AddResourceEndpoint = "/elteno/wp/backend/oauth2/tokens/{0}?resource={1}";

        /// <summary>
        /// Creates a new <see cref="TokenAuthenticationService"/>.
        /// </summary>
        public TokenAuthenticationService(CobrandingService cobrandingService, ConnectivityService connectivityService, ITokenStore tokenStore, ITokenProvider tokenProvider, ITokenRefresher externalTokenRefresher, ITokenRefresher integratedTokenRefresher)
        {
            // All six dependencies are checked up front, so a missing one is reported at
            // construction rather than on first use.
            Robustness.ValidateArgumentNotNull(nameof(cobrandingService), cobrandingService);
            Robustness.ValidateArgumentNotNull(nameof(connectivityService), connectivityService);
            Robustness.ValidateArgumentNotNull(nameof(tokenStore), tokenStore);
            Robustness.ValidateArgumentNotNull(nameof(tokenProvider), tokenProvider);
            Robustness.ValidateArgumentNotNull(nameof(externalTokenRefresher), externalTokenRefresher);
            Robustness.ValidateArgumentNotNull(nameof(integratedTokenRefresher), integratedTokenRefresher);

            this.cobrandingService = cobrandingService;
            this.connectivityService = connectivityService;
            this.tokenStore = tokenStore;
            this.tokenProvider = tokenProvider;
            this.externalTokenRefresher = externalTokenRefresher;
            this.integratedTokenRefresher = integratedTokenRefresher;
        }

        /// <inheritdoc />
        public string GetAuthenticationRedirectAddress(string protocol, string host)
        {
            string redirectAddress = Localization.FormatInvariant("{0}//{1}/elteno/wp/oauth2/code", protocol, host);
            return redirectAddress;
        }

        /// <inheritdoc />
        public TokenWebAuthenticationInfo GetWebAuthenticationInfo(TokenAuthenticationSettings authenticationSettings, string redirectAddress)
        {
            // Only the authorization endpoint is checked here. Scope and ClientId are passed on
            // unchanged.
            Robustness.ValidateNotNull(authenticationSettings.AuthorizationEndpoint);

            string state = OAuth2AuthenticationHelper.GetCryptographicRandomString(32);
            // State and nonce are each requested as 32 random characters, and both are returned in
            // the result. Only the state is passed to GetAuthenticationUrl; the nonce is not.
            string nonce = OAuth2AuthenticationHelper.GetCryptographicRandomString(32);

            string webSignInUrl = OAuth2AuthenticationHelper.GetAuthenticationUrl(authenticationSettings.AuthorizationEndpoint.OriginalString, authenticationSettings.Scope.ToString(), false, string.Empty, authenticationSettings.ClientId, redirectAddress, null, state);

            return new TokenWebAuthenticationInfo(webSignInUrl, nonce, state);
        }

        /// <inheritdoc />
        public AdapterToken AuthenticateUsingBrowser(TokenAuthenticationSettings authenticationSettings, CancellationToken cancellationToken)
        {
            // The redirect URI is built outside ExecuteTokenAction. When no free port is found,
            // CreateRedirectUri's exception reaches the caller directly and skips the failure
            // logging callback below.
            string redirectUri = CreateRedirectUri(authenticationSettings);

            return ExecuteTokenAction(
                nameof(this.AuthenticateUsingBrowser),
                authenticationSettings,
                settings =>
                {
                    Logger.Debug("Starting authentication flow in browser.");

                    // The cobranding service's GetOAuthResponsePage is handed to the helper as a
                    // delegate, together with the cancellation token and the settings rewritten to
                    // use the chosen redirect URI.
                    return OAuth2AuthenticationHelper.GetTokensUsingBrowser(settings.ToOAuth2AuthenticationSettings(redirectUri), this.cobrandingService.GetOAuthResponsePage, cancellationToken);
                },
                () => Logger.Debug("Successfully finished authentication flow in browser."),
                exception => Logger.Debug("Failed to perform authentication flow in browser.", exception));
        }

        /// <inheritdoc />
        public AdapterToken ExchangeAuthorizationCodeForToken(
            string authorizationCode,
            TokenAuthenticationSettings authenticationSettings,
            string redirectAddress,
            string codeVerifier,
            CancellationToken cancellationToken) =>
            ExecuteTokenAction(
                nameof(this.ExchangeAuthorizationCodeForToken),
                authenticationSettings,
                settings =>
                {
                    Logger.Debug("Starting to exchange code for token.");
                    // Unlike the browser flow, the exchange helper takes no cancellation token, so
                    // CancellationHelper wraps the call with it.
                    return CancellationHelper.Execute(cancellationToken, () => OAuth2AuthenticationHelper.ExchangeAuthorizationCodeForTokens(authorizationCode, settings.ToOAuth2AuthenticationSettings(redirectAddress), codeVerifier));
                },
                () => Logger.Debug("Successfully exchanged code for token."),
                exception => Logger.Debug("Failed to exchange code for token.", exception));

        /// <summary>
        /// Returns null when the connectivity service has no server.
        /// </summary>
        public Uri GetServerPublicUri() => this.connectivityService.Server?.PublicEndpointUri;

        /// <inheritdoc />
        public TokenResult GetCurrentToken(TokenAuthenticationSettings tokenSettings) => this.GetCurrentToken(tokenSettings, tokenSettings.CreateKey());

        /// <inheritdoc />
        public DataAdapterMethodError TryRefreshToken(TokenAuthenticationSettings tokenSettings, AdapterToken expiredToken, out AdapterToken refreshedToken)
        {
            Logger.DebugFormat("Trying to refresh token with key: {0} using settings: {1}.", expiredToken.Key, tokenSettings);

            // A token that has not expired is returned unchanged with a null error. Callers can
            // therefore pass any token, and only expired ones reach the refresher.
            if (!expiredToken.IsExpired)
            {
                Logger.DebugFormat("The token has not expired. Returning token.");
                refreshedToken = expiredToken;

                return null;
            }

            return this.externalTokenRefresher.TryRefreshToken(tokenSettings, expiredToken, out refreshedToken);
        }

        /// <inheritdoc/>
        public void RegisterProfileToken(TokenAuthenticationSettings tokenSettings, AdapterToken token)
        {
            TraceLogger.TraceFormat(Logger, "Register profile token with settings: {0}.", tokenSettings);

            // Only profile tokens are accepted; StoreValidToken enforces the opposite rule.
            Robustness.Validate(token.Key.IsProfile, "Expected a profile token.");

            // With no resource, the wrapper starts with no consented resources. Otherwise the
            // settings' resource is its single consented resource.
            var wrapper = string.IsNullOrEmpty(tokenSettings.Resource)
                ? new AdapterTokenWrapper(token)
                : new AdapterTokenWrapper(token, new[] { tokenSettings.Resource }.ToHashSet());

            this.tokenStore.StoreToken(new AdapterTokenHandle(wrapper, this.externalTokenRefresher, tokenSettings));
        }

        /// <inheritdoc/>
        public void StoreValidToken(TokenAuthenticationSettings tokenSettings, AdapterToken token)
        {
            TraceLogger.TraceFormat(Logger, "Storing token with key {0} and settings: {1}", token.Key, tokenSettings);

            Robustness.Validate(!token.Key.IsProfile, "Did not expect a profile token.");

            // Only a handle whose key is exactly equal is reused; a handle whose key merely
            // matches is not considered here.
            AdapterTokenHandle handle = this.tokenStore.GetTokens(token.Key).FirstOrDefault(h => h.HasEqualKey(token.Key));

            if (handle is not null)
            {
                DataAdapterMethodError error = handle.TryUpdateToken(token);

                if (error is null)
                {
                    // A null resource is recorded as an empty-string consent.
                    // AddResourceToStoredToken, by contrast, skips a null resource entirely.
                    if ((error = handle.AddConsentedResourcesToToken(new string[] { tokenSettings.Resource ?? string.Empty }.ToHashSet())) is not null)
                    {
                        Logger.DebugFormat("Error adding consent for token with key {0}: {1}", token.Key, error.GetShortDisplayMessage());
                    }
                    else
                    {
                        Logger.DebugFormat("Consent for resource {0} was added to a token matching the key {1}", tokenSettings.Resource, token.Key);
                    }

                    // Once the update succeeds the method returns, even if adding consent failed;
                    // that failure is only logged.
                    return;
                }

                // When the update fails, control falls through and a new handle is stored. The
                // existing handle is not removed here.
                TraceLogger.TraceFormat(Logger, "Error updating token with key {0}: {1}", token.Key, error.GetShortDisplayMessage());
            }

            var wrapper = new AdapterTokenWrapper(token, new[] { tokenSettings.Resource ?? string.Empty }.ToHashSet());
            // The refresher follows the token's Integrated flag, so an integrated token stored
            // here is refreshed the same way as the provider's tokens.
            this.tokenStore.StoreToken(new AdapterTokenHandle(wrapper, token.Integrated ? this.integratedTokenRefresher : this.externalTokenRefresher, tokenSettings));
        }

        /// <inheritdoc/>
        public void InvalidateIntegratedToken(AdapterToken token)
        {
            this.tokenProvider.InvalidateToken(token);
        }

        /// <inheritdoc />
        public DataAdapterException AddResourceToTokenFromEltenoServer(string tokenId, TokenAuthenticationSettings tokenSettings)
        {
            Logger.DebugFormat("Attempting to add consent for resource on the Elteno Server for token matching key: {0}", tokenSettings.CreateKey());

            try
            {
                TokenResponse.AuthenticationToken responseToken =
                    OAuth2AuthenticationHelper.AddConsentedResourceToTokenEltenoServer(tokenId, tokenSettings.Resource, AddResourceEndpoint).Token;
                // The server response becomes an integrated token with no refresh token. An empty
                // scope string maps to OAuth2Scope.Empty.
                var token = AdapterToken.CreateIntegrated(
                    responseToken.Protocol,
                    new Uri(responseToken.Issuer),
                    responseToken.Id,
                    responseToken.Token,
                    null,
                    string.IsNullOrEmpty(responseToken.Scope) ? OAuth2Scope.Empty : OAuth2Scope.Create(responseToken.Scope),
                    OAuth2Resource.Create(responseToken.Resources.ToArray()),
                    responseToken.ValidUntilUtc);

                AdapterTokenHandle adapterTokenHandle = this.tokenStore.GetTokens(token.Key).FirstOrDefault(h => h.HasEqualKey(token.Key));

                // If a stored handle with an equal key accepts the new token, only the server's
                // consented resources are added and the result of that call is not checked.
                // Otherwise a fresh handle carrying those resources is stored.
                if (adapterTokenHandle is not null && adapterTokenHandle.TryUpdateToken(token) is null)
                {
                    adapterTokenHandle.AddConsentedResourcesToToken(responseToken.ConsentedResources);
                }
                else
                {
                    var tokenWrapper = new AdapterTokenWrapper(token, responseToken.ConsentedResources);
                    this.tokenStore.StoreToken(new AdapterTokenHandle(tokenWrapper, this.integratedTokenRefresher, tokenSettings));
                }

                return null;
            }
            catch (InvalidOperationException exception)
            {
                // Only InvalidOperationException becomes a returned error. Any other exception
                // propagates, for example the one new Uri throws for a malformed issuer.
                return new DataAdapterException(Resources.DataAdapterTokenError, exception);
            }
        }

        /// <inheritdoc />
        public DataAdapterException AddResourceToToken(TokenAuthenticationSettings tokenSettings)
        {
            AdapterTokenKey key = tokenSettings.CreateKey();

            TraceLogger.TraceFormat(Logger, "Attempting to add consent for resource '{0}' token matching key: {1}", tokenSettings.Resource, key);

            // Candidates are the provider's tokens followed by the store's tokens for the key,
            // kept only if their key is equal or matching. OrderByDescending is stable, so exact
            // keys come first and each group keeps provider-before-store order. For example, a
            // matching provider handle A and an equal store handle B are tried as B, then A.
            foreach (AdapterTokenHandle handle in
                GetIntegratedTokensCore(tokenSettings).Concat(this.tokenStore.GetTokens(key))
                .Select(h => (equal: h.HasEqualKey(key), match: h.HasMatchingKey(key), handle: h))
                .Where(t => t.equal || t.match)
                .OrderByDescending(t => t.equal).Select(t => t.handle))
            {
                // The first handle that refreshes without error decides the outcome. Handles that
                // fail to refresh are skipped without logging.
                if (handle.TryGetRefreshedToken(out AdapterTokenWrapper tokenWrapper) is null)
                {
                    // A token without an id gets consent locally. One with an id gets it through
                    // the server endpoint, and that call's error is returned.
                    if (string.IsNullOrEmpty(tokenWrapper.Id))
                    {
                        // The lookup inside uses the token's own key and searches only the store.
                        // A provider token that was never stored is therefore only trace-logged
                        // there.
                        this.AddResourceToStoredToken(tokenSettings, tokenWrapper.Token);
                        return null;
                    }

                    return this.AddResourceToTokenFromEltenoServer(tokenWrapper.Id, tokenSettings);
                }
            }

            // Null is also returned when no candidate refreshed, which looks the same to the
            // caller as success.
            return null;
        }

        /// <inheritdoc />
        public DataAdapterException GetTokenByIdFromEltenoServer(TokenAuthenticationSettings settings, string getTokenByIdEndpoint, string id, out AdapterToken adapterToken)
        {
            TraceLogger.TraceFormat(Logger, "Requesting token from Elteno Server with token id '{0}'", id);

            // Cleared before the request so the out value is null whenever an error is returned.
            adapterToken = null;

            try
            {
                TokenResponse.AuthenticationToken responseToken =
                    OAuth2AuthenticationHelper.GetAccessTokenByIdFromEltenoServer(id, getTokenByIdEndpoint).Token;

                adapterToken = AdapterToken.CreateIntegrated(
                    responseToken.Protocol,
                    new Uri(responseToken.Issuer),
                    responseToken.Id,
                    responseToken.Token,
                    null,
                    string.IsNullOrEmpty(responseToken.Scope) ? OAuth2Scope.Empty : OAuth2Scope.Create(responseToken.Scope),
                    OAuth2Resource.Create(responseToken.Resources.ToArray()),
                    responseToken.ValidUntilUtc);

                return null;
            }
            catch (InvalidOperationException exception)
            {
                // As in AddResourceToTokenFromEltenoServer, only InvalidOperationException
                // becomes a returned error, and adapterToken stays null in that case.
                return new DataAdapterException(Resources.DataAdapterTokenError, exception);
            }
        }

        /// <inheritdoc />
        public void AddResourceToStoredToken(TokenAuthenticationSettings settings, AdapterToken token)
        {
            // Only null is skipped; an empty resource string still proceeds and is added as a
            // consent.
            if (settings.Resource is null)
            {
                TraceLogger.TraceFormat(Logger, "No resource to add");
                return;
            }

            AdapterTokenKey key = token.Key;

            Logger.DebugFormat("Adding accepted resource to stored token (key: {0})", key);

            // Requires an exact key match, and the first such handle is used.
            AdapterTokenHandle adapterTokenHandle = this.tokenStore.GetTokens(key).FirstOrDefault(h => h.HasEqualKey(key));

            if (adapterTokenHandle is null)
            {
                TraceLogger.TraceFormat(Logger, "No matching token in the token store (key: {0})", key);
            }
            else if (adapterTokenHandle.AddConsentedResourcesToToken(new[] { settings.Resource }.ToHashSet()) is DataAdapterMethodError error)
            {
                Logger.DebugFormat("An error with the token with key {0} occured: {1}", key, error.GetShortDisplayMessage());
            }
        }

        internal DataAdapterError TryGetStoredToken(AdapterTokenKey key, out AdapterToken token)
        {
            TraceLogger.TraceFormat(Logger, "Trying to get stored token using key: {0}.", key);

            token = null;

            // Missing handle yields a token error with the internal-error message and a null
            // token.
            AdapterTokenHandle adapterTokenHandle = this.tokenStore.GetTokens(key).FirstOrDefault(h => h.HasEqualKey(key));

            if (adapterTokenHandle is null)
            {
                return DataAdapterMethodError.CreateTokenError(Resources.DataAdapterTokenError_InternalError);
            }

            DataAdapterMethodError error = adapterTokenHandle.TryGetRefreshedToken(out AdapterTokenWrapper tokenWrapper);
            token = tokenWrapper.Token;

            return error;
        }

        internal void UpdateStoredToken(AdapterToken token)
        {
            Logger.DebugFormat("Updating stored token (key: {0})", token.Key);

            // Count runs TryUpdateToken on every handle the store returns for the key, not just
            // exact matches, and counts each one that succeeds. More than one success is logged as
            // a warning but still allowed.
            int updated = this.tokenStore.GetTokens(token.Key).Count(h => h.TryUpdateToken(token) is null);

            if (updated > 1)
            {
                Logger.WarnFormat("More than one token was updated (count: {0})", updated);
            }
        }

        internal TokenResult GetCurrentToken(TokenAuthenticationSettings tokenSettings, AdapterTokenKey accessKey)
        {
            Logger.DebugFormat("Trying to get current token (key: {0})...", accessKey);

            // Holds the first refresh failure, so the error reported comes from the highest-ranked
            // candidate that failed.
            DataAdapterMethodError error = null;

            // Same candidate set and ranking as AddResourceToToken: exact keys first, provider
            // tokens ahead of store tokens within each rank.
            foreach (AdapterTokenHandle adapterTokenHandle in
                GetIntegratedTokensCore(tokenSettings).Concat(this.tokenStore.GetTokens(accessKey))
                .Select(h => (equal: h.HasEqualKey(accessKey), match: h.HasMatchingKey(accessKey), handle: h))
                .Where(t => t.equal || t.match)
                .OrderByDescending(t => t.equal).Select(t => t.handle))
            {
                DataAdapterMethodError tokenError = adapterTokenHandle.TryGetRefreshedToken(out AdapterTokenWrapper tokenWrapper);

                if (tokenError is null)
                {
                    Logger.Debug("Found matching token.");

                    // When no resource is requested, the token counts as consented.
                    if (string.IsNullOrEmpty(tokenSettings.Resource))
                    {
                        return TokenResult.Token(tokenWrapper.Token, true);
                    }

                    return TokenResult.Token(tokenWrapper.Token, tokenWrapper.IsResourceConsented(tokenSettings.Resource));
                }

                error ??= tokenError;
            }

            // The server fallback runs even when local candidates existed but all failed. A token
            // it finds is stored before being returned.
            AdapterTokenWrapper eltenoServerToken = this.GetTokenFromEltenoServer(tokenSettings);

            if (eltenoServerToken is not null)
            {
                return TokenResult.Token(eltenoServerToken.Token, eltenoServerToken.IsResourceConsented(tokenSettings.Resource));
            }

            Logger.Debug("No matching token was found.");

            // The result is an error if any candidate failed to refresh, and None only when no
            // candidate was found at all.
            if (error is not null)
            {
                return TokenResult.Error(error);
            }

            return TokenResult.None();
        }

        internal IEnumerable<AdapterToken> GetIntegratedTokens(Predicate<AdapterToken> predicate)
        {
            // This is a lazy iterator: the provider is queried only when the result is enumerated,
            // and again on each enumeration. Handles are built with null settings, and tokens that
            // fail to refresh are left out without logging.
            foreach (AdapterTokenHandle handle in GetIntegratedTokensCore().Where(h => h.Matches(predicate)))
            {
                if (handle.TryGetRefreshedToken(out AdapterTokenWrapper token) is null)
                {
                    yield return token.Token;
                }
            }
        }

        private static string CreateRedirectUri(TokenAuthenticationSettings authenticationSettings)
        {
            Uri value = authenticationSettings.FormsRedirectAddress;
            IReadOnlyList<int> ports = authenticationSettings.FormsRedirectPorts;
            // An empty port list means any free port may be used; a non-empty list limits the
            // choice to those ports.
            bool noPortRange = !ports.Any();

            Logger.Debug("Creating redirect address.");

            // Choose random port if no port range is defined. Choose an available port from the port range if defined.
            if (noPortRange && OAuth2AuthenticationHelper.TryGetRandomUnusedPort(out int choosedPort))
            {
                Logger.DebugFormat("Found unused port: {0}.", choosedPort);
                return new UriBuilder(value) { Port = choosedPort }.ToString();
            }
            else if (!noPortRange && OAuth2AuthenticationHelper.TryGetUnusedPort(ports, out choosedPort))
            {
                Logger.DebugFormat("Found unused port: {0}.", choosedPort);
                return new UriBuilder(value) { Port = choosedPort }.ToString();
            }
            else
            {
                // The detail message depends on whether a range was configured. A range is listed
                // with ", ", as in "8080, 8081".
                string errorDetailsValue = noPortRange
                    ? Resources.DataAdapterTokenError_CouldNotFindUnusedPort
                    : Localization.Format(Resources.DataAdapterTokenError_CouldNotFindUnusedPortInRangeFormat, string.Join(", ", ports));
                DataAdapterMethodError error = DataAdapterMethodError.CreateKnownRuntimeError(
                    Resources.DataAdapterTokenError,
                    new List<LocalizedKeyValuePair> { new(Resources.DataAdapterErrorDetailsLabel, errorDetailsValue) });
                error.Log(Logger, "Could not create a valid redirect address (no available port found).");

                throw error.Exception();
            }
        }

        private static AdapterToken ExecuteTokenAction(string name, TokenAuthenticationSettings authenticationSettings, Func<TokenAuthenticationSettings, OAuth2AuthenticationResponse> action, Action onSuccess, Action<DataAdapterException> onException)
        {
            try
            {
                TraceLogger.TraceFormat(Logger, "Invoking: '{0}'.", name);

                OAuth2AuthenticationResponse response = action(authenticationSettings);

                // Every token built here is external. It takes protocol and issuer from the
                // settings, and a null resource becomes OAuth2Resource.Empty.
                var token = AdapterToken.CreateExternal(
                    authenticationSettings.Protocol,
                    authenticationSettings.Issuer,
                    response.AccessToken,
                    response.RefreshToken,
                    OAuth2Scope.Create(response.Scope),
                    response.Resource is not null ? OAuth2Resource.Create(response.Resource) : OAuth2Resource.Empty,
                    response.Expires,
                    response.Attributes);

                // Runs only after the token is built, so a failure inside CreateExternal goes to
                // the general catch instead.
                onSuccess();

                return token;
            }
            catch (AuthenticationException exception)
            {
                // The user-facing message comes from the exception, falling back to the generic
                // token error, and the raw message is attached as a detail.
                var dataAdapterMethodException = DataAdapterMethodError.CreateKnownRuntimeError(
                    exception.GetuserMessageOrDefault(Resources.DataAdapterTokenError),
                    new[] { new LocalizedKeyValuePair(Resources.DataAdapterErrorDetailsLabel, exception.Message) }).Exception();

                onException(dataAdapterMethodException);
                throw dataAdapterMethodException;
            }
            catch (ProgressCanceledException)
            {
                // Progress cancellation becomes a plain OperationCanceledException. onException is
                // not called and the original exception is not attached.
                throw new OperationCanceledException();
            }
            catch (Exception exception) when (exception is not CanceledException)
            {
                // CanceledException is excluded by the filter, so it propagates unchanged. All
                // other failures are wrapped, reported through onException and thrown.
                var dataAdapterException = new DataAdapterException(Resources.DataAdapterTokenError, exception);
                onException(dataAdapterException);
                throw dataAdapterException;
            }
        }

        private IEnumerable<AdapterTokenHandle> GetIntegratedTokensCore(TokenAuthenticationSettings tokenSettings = null)
        {
            TraceLogger.Trace(Logger, "Getting integrated tokens.");

            // New handles are built on every call, and nothing is cached. Settings may be null, as
            // in GetIntegratedTokens.
            return this.tokenProvider.GetTokens().Select(token => new AdapterTokenHandle(token, this.integratedTokenRefresher, tokenSettings));
        }

        private AdapterTokenWrapper GetTokenFromEltenoServer(TokenAuthenticationSettings tokenSettings)
        {
            // The provider's own return value is ignored; only the out wrapper decides the result.
            this.tokenProvider.GetTokenFromEltenoServer(tokenSettings.Issuer, tokenSettings.AccessScope, tokenSettings.Resource, out AdapterTokenWrapper tokenWrapper);

            if (tokenWrapper is null)
            {
                return null;
            }

            // Storing the server token with the integrated refresher lets later lookups find it in
            // the store without another server request.
            this.tokenStore.StoreToken(new AdapterTokenHandle(tokenWrapper, this.integratedTokenRefresher, tokenSettings));

            return tokenWrapper;
        }
    }
}
