/*
 * Keeps one shared adapter token, or the error that replaced it, and controls how it is refreshed
 * across threads. Callers read it through Matches, replace it with TryUpdateToken, add consented
 * resources with AddConsentedResourcesToToken, or fetch a usable token with TryGetRefreshedToken.
 * TryGetRefreshedToken refreshes through the injected ITokenRefresher when the token has no access
 * token or has expired. Reads and writes of tokenResult and isRefreshing happen under
 * tokenResultLock, but the refresh call itself runs outside it. A new token is stored only when
 * ValidateCanBeReplaced accepts it, and an irrevocable failure puts the handle into an error state
 * and raises Invalidated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using LocalizedStrings = Elteno.Dxp.Data.Access.Properties.Resources;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal sealed class AdapterTokenHandle
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdapterTokenHandle));

        private readonly object tokenResultLock = new object();
        
        /// <summary>
        /// Left holds the live token and Right holds the error after a refresh fails irrevocably.
        /// Only TryGetRefreshedToken stores a Right value, and nothing in this class turns it back
        /// into Left.
        /// </summary>
        private Either<AdapterTokenWrapper, DataAdapterMethodError> tokenResult;
        private readonly ITokenRefresher tokenRefresher;
        /// <summary>
        /// Taken once from the initial token, so Key keeps returning it after the token is
        /// replaced.
        /// </summary>
        private readonly AdapterTokenKey refreshKey;
        private readonly TokenAuthenticationSettings tokenSettings;
        /// <summary>
        /// True while one thread runs a refresh outside the lock. Other callers of
        /// TryGetRefreshedToken wait on tokenResultLock until it is cleared and pulsed.
        /// </summary>
        private bool isRefreshing;

        /// <summary>
        /// Raised after a refresh ends with an irrevocable error. It is raised outside the lock.
        /// </summary>
        public event EventHandler Invalidated;

        public AdapterTokenHandle(AdapterTokenWrapper tokenWrapper, ITokenRefresher tokenRefresher, TokenAuthenticationSettings tokenSettings)
        {
            // tokenSettings is not checked here and is passed to the refresher as given.
            Robustness.ValidateArgumentNotNull("tokenWrapper", tokenWrapper);
            Robustness.ValidateArgumentNotNull("tokenRefresher", tokenRefresher);

            this.tokenResult = Either<AdapterTokenWrapper, DataAdapterMethodError>.CreateLeft(tokenWrapper);
            this.refreshKey = tokenWrapper.Key;
            this.tokenRefresher = tokenRefresher;
            this.tokenSettings = tokenSettings;
        }

        public AdapterTokenKey Key => this.refreshKey;

        public bool Matches(Predicate<AdapterToken> matches)
        {
            lock (this.tokenResultLock)
            {
                // A handle in the error state never matches.
                return this.tokenResult.Select(
                    token => matches(token.Token),
                    _ => false);
            }
        }

        public bool HasEqualKey(AdapterTokenKey key)
        {
            // Requires exact key equality. HasMatchingKey is looser: a protocol key whose scope
            // and resource include another key's also matches it.
            return this.Key.Equals(key);
        }

        public bool HasMatchingKey(AdapterTokenKey key)
        {
            return this.Key.Matches(key);
        }

        public DataAdapterMethodError TryUpdateToken(AdapterToken newToken)
        {
            lock (this.tokenResultLock)
            {
                // In the error state the stored error is returned and nothing changes. Otherwise
                // the new token is stored only if ValidateCanBeReplaced accepts it, and it keeps
                // the consented resources of the current token. A null result means success.
                return this.tokenResult.Select(
                    currentToken =>
                        {
                            var validationError = ValidateCanBeReplaced(currentToken.Token, newToken);
                            if (validationError != null)
                            {
                                return validationError;
                            }
                            var tokenWrapper = new AdapterTokenWrapper(newToken, new HashSet<string>(currentToken.ConsentedResources));
                            this.tokenResult = Either<AdapterTokenWrapper, DataAdapterMethodError>.CreateLeft(tokenWrapper);
                            return null;
                        },
                    currentError => currentError);
            }
        }

        public DataAdapterMethodError TryGetRefreshedToken(out AdapterTokenWrapper token)
        {
            AdapterTokenWrapper currentToken;
            DataAdapterMethodError error = null;
            var isInvalidated = false;

            Logger.Debug("Trying to get token.");

            lock (this.tokenResultLock)
            {
                // Waits while another thread refreshes. Monitor.Wait releases the lock so that
                // thread can store its result, and the loop checks again after each PulseAll.
                while (this.isRefreshing)
                {
                    Monitor.Wait(this.tokenResultLock);
                }

                if (this.tokenResult.IsRight)
                {
                    Logger.Debug("Could not get token (the token is in an invalid state).");
                    token = null;
                    return this.tokenResult.Right;
                }

                currentToken = this.tokenResult.Left;

                // A present, unexpired token is returned without calling the refresher.
                if (currentToken.HasAccessToken && !currentToken.IsExpired)
                {
                    Logger.DebugFormat("Returning current token (info: {0}).", currentToken);
                    token = currentToken;
                    return null;
                }

                // Claims the refresh before the lock is released, so later callers wait instead of
                // starting a second refresh with the same token.
                this.isRefreshing = true;
            }

            Logger.Debug("Refreshing token.");

            // Runs outside the lock, so Matches, TryUpdateToken and AddConsentedResourcesToToken
            // are not blocked by a slow refresh. Those methods may change tokenResult in the
            // meantime.
            var refreshedToken = RefreshToken(this.tokenRefresher, this.tokenSettings, currentToken.Token);
            var validationResult = refreshedToken.Select(
                refreshedTokenValue =>
                    {
                        Logger.Debug("Successfully refreshed token.");
                        // Checks against the token the refresh started from. The stored token is
                        // compared again after the lock is taken back.
                        var validationError = ValidateCanBeReplaced(currentToken.Token, refreshedTokenValue);
                        if (validationError != null)
                        {
                            return Either<AdapterTokenWrapper, DataAdapterMethodError>.CreateRight(validationError);
                        }
                        Logger.Debug("Replacing current token.");
                        var newToken = new AdapterTokenWrapper(refreshedTokenValue, new HashSet<string>(currentToken.ConsentedResources));
                        return Either<AdapterTokenWrapper, DataAdapterMethodError>.CreateLeft(newToken);
                    }, 
                refreshError =>
                    {
                        refreshError.Log(Logger, "Could not refresh token.");
                        return Either<AdapterTokenWrapper, DataAdapterMethodError>.CreateRight(refreshError);
                    });

            lock (this.tokenResultLock)
            {
                // Cleared on both success and failure, so the threads held at Monitor.Wait can go
                // on once pulsed.
                this.isRefreshing = false;
                token = validationResult.Select(
                    validatedToken =>
                    {
                        error = null;
                        isInvalidated = false;
                        var storedToken = this.tokenResult.Left;
                        // TryUpdateToken may have stored a different token during the refresh. If
                        // the refreshed token cannot replace it, for example because the stored
                        // token expires later, the stored token is kept and returned.
                        if (!ReferenceEquals(storedToken.Token, currentToken.Token)
                            && ValidateCanBeReplaced(storedToken.Token, validatedToken.Token) != null)
                        {
                            Logger.Debug("Token was replaced during refresh (stored token is kept).");
                            return storedToken;
                        }
                        Logger.Debug("Token validation succeeded (current token will be updated).");
                        // Takes consented resources from the stored token, not from currentToken,
                        // so resources added by AddConsentedResourcesToToken during the refresh
                        // are kept.
                        var mergedToken = new AdapterTokenWrapper(validatedToken.Token, new HashSet<string>(storedToken.ConsentedResources));
                        this.tokenResult = Either<AdapterTokenWrapper, DataAdapterMethodError>.CreateLeft(mergedToken);
                        return mergedToken;
                    }, 
                    validationError =>
                    {
                        Logger.Warn("Token validation failed.");
                        error = validationError;
                        // Only an irrevocable error replaces the stored token. A revocable one is
                        // returned while the old token stays, so a later call can try again. Every
                        // error from ValidateCanBeReplaced is revocable.
                        isInvalidated = error.IsIrrevocable();
                        if (isInvalidated)
                        {
                            this.tokenResult = validationResult;
                        }
                        return null;
                    });
                // Wakes every thread waiting at Monitor.Wait. Each then checks isRefreshing and
                // the stored state again.
                Monitor.PulseAll(this.tokenResultLock);
            }

            if (isInvalidated)
            {
                Logger.Warn("The current token is in an invalid state.");
                // Raised after the lock is released, so handlers run without holding
                // tokenResultLock.
                Invalidated?.Invoke(this, EventArgs.Empty);
            }

            return error;
        }

        public DataAdapterMethodError AddConsentedResourcesToToken(HashSet<string> resources)
        {
            // Null or empty input succeeds and changes nothing, even when the handle is in the
            // error state.
            if (resources == null || resources.Count == 0)
            {
                Logger.Debug("No resource provided, nothing will be done.");
                return null;
            }

            Logger.Debug("Trying to add consented resource to token.");

            lock (this.tokenResultLock)
            {
                if (this.tokenResult.IsRight)
                {
                    Logger.Debug("Could not get token (the token is in an invalid state).");
                    return this.tokenResult.Right;
                }

                var currentToken = this.tokenResult.Left;
                Logger.DebugFormat("Returning current token (info: {0}).", currentToken);

                // Builds a new set and a new wrapper rather than changing the current one. Names
                // already present are absorbed by the HashSet.
                var newConsentedResources = new HashSet<string>(currentToken.ConsentedResources);
                foreach (var resource in resources)
                {
                    newConsentedResources.Add(resource);
                }

                var newToken = new AdapterTokenWrapper(currentToken.Token, newConsentedResources);
                this.tokenResult = Either<AdapterTokenWrapper, DataAdapterMethodError>.CreateLeft(newToken);
                return null;
            }
        }

        /// <summary>
        /// Accepts a replacement only when both tokens have an expiry, their keys are equal, and
        /// the new expiry is not earlier. Example: a current token valid until 10:00 and a new one
        /// until 09:00 fails, while equal expiries pass. The first check also keeps null expiries
        /// out of the later comparison. Every failure is the same revocable internal error.
        /// </summary>
        private static DataAdapterMethodError ValidateCanBeReplaced(AdapterToken currentToken, AdapterToken newToken)
        {
            Logger.DebugFormat("Validating tokens (info: {0}, new info: {1})", currentToken, newToken);

            if (!currentToken.ValidUntilUtc.HasValue || !newToken.ValidUntilUtc.HasValue)
            {
                Logger.DebugFormat(
                    "The current token or new token cannot expire (current token can expire: {0}, new token can expire: {1})",
                    currentToken.ValidUntilUtc.HasValue, newToken.ValidUntilUtc.HasValue);
                return DataAdapterMethodError.CreateTokenRefreshError(
                    LocalizedStrings.DataAdapterTokenError_InternalError,
                    isIrrevocable: false);
            }

            if (!currentToken.Key.Equals(newToken.Key))
            {
                Logger.Debug("The new token is different from the current token.");
                return DataAdapterMethodError.CreateTokenRefreshError(
                    LocalizedStrings.DataAdapterTokenError_InternalError,
                    isIrrevocable: false);
            }

            if (currentToken.ValidUntilUtc > newToken.ValidUntilUtc)
            {
                Logger.DebugFormat(
                    "The current token has a longer life time than the new token (current token valid until UTC: {0}, new token valid until UTC: {1}).",
                    currentToken.ValidUntilUtc,
                    newToken.ValidUntilUtc);
                return DataAdapterMethodError.CreateTokenRefreshError(
                    LocalizedStrings.DataAdapterTokenError_InternalError,
                    isIrrevocable: false);
            }

            Logger.Debug("Validating tokens succeeded.");

            return null;
        }

        private static Either<AdapterToken, DataAdapterMethodError> RefreshToken(ITokenRefresher tokenRefresher, TokenAuthenticationSettings tokenSettings, AdapterToken token)
        {
            AdapterToken newToken;
            // The error is null on success, and newToken is then used.
            var error = tokenRefresher.TryRefreshToken(tokenSettings, token, out newToken);
            if (error != null)
            {
                error.Log(Logger, "Failed to refresh token.");
                // For a profile key, the refresher's error is replaced by an irrevocable token
                // error naming the profile, so TryGetRefreshedToken puts the handle into the error
                // state. For a protocol key the original error is kept. Handle throws
                // InvalidOperationException if the key has neither shape.
                token.Key.Handle(
                    name =>
                        {
                            var message = Localization.Format(LocalizedStrings.DataAdapterTokenRefreshError_InvalidCredentialsProfileFormat, name);
                            error = DataAdapterMethodError.CreateTokenError(
                                message,
                                Enumerable.Empty<LocalizedKeyValuePair>(),
                                true);
                        },
                    (_, __, ___, ____) => { /* Already handled */ });
            }

            if (error != null)
            {
                return Either<AdapterToken, DataAdapterMethodError>.CreateRight(error);
            }

            return Either<AdapterToken, DataAdapterMethodError>.CreateLeft(newToken);
        }
    }
}
