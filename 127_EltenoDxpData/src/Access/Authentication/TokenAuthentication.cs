/*
 * An authentication handler that looks up the current OAuth token through a token service, keyed
 * by the computed token settings. When a profile key function is supplied, the credentials are
 * system-owned: no prompt is requested and prompt results are ignored. Otherwise the user-facing
 * methods decide from that lookup whether to prompt, whether consent is needed, and what to store
 * or export. Every lookup recomputes the settings from the handle, so nothing is cached here
 * between calls.
 */
using System;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class TokenAuthentication : AuthenticationHandlerBase
    {
        private readonly IDataAdapterExecutionContext executionContext;
        private readonly TokenAuthenticationService tokenService;
        private readonly TokenAuthenticationSettingsHandle tokenSettingsHandle;
        /// <summary>
        /// When set, it chooses the token key in place of settings.CreateKey() and switches the
        /// handler to system credentials.
        /// </summary>
        private readonly Func<TokenAuthenticationSettings, AdapterTokenKey>? profileTokenKey;
        private readonly Func<IDataAdapterExecutionContext, bool> allowExportCredentials;

        public TokenAuthentication(IDataAdapterExecutionContext executionContext, TokenAuthenticationService tokenService, TokenAuthenticationSettingsHandle tokenSettingsHandle, Func<TokenAuthenticationSettings, AdapterTokenKey>? profileTokenKey, Func<IDataAdapterExecutionContext, bool> allowExportCredentials)
        {
            this.executionContext = executionContext;
            this.tokenService = tokenService;
            this.tokenSettingsHandle = tokenSettingsHandle;
            this.profileTokenKey = profileTokenKey;
            this.allowExportCredentials = allowExportCredentials;
        }

        public override CredentialsOrigin CredentialsOrigin => profileTokenKey is null ? CredentialsOrigin.User : CredentialsOrigin.System;

        /// <summary>
        /// Always returns null. Its effect is only on the token service: it asks for consent,
        /// leaves an existing token alone, or stores the prompted credentials.
        /// </summary>
        public override AdapterCredentials? HandleCredentialsPromptResult(AdapterCredentials credentials)
        {
            if (profileTokenKey is not null)
                return null;

            // Settings are computed before the lookup with no cancellation token. A
            // DataAdapterException from this call is not caught here, unlike inside
            // TryGetCurrentToken.
            var settings = tokenSettingsHandle.Compute(executionContext, default);
            TryGetCurrentToken(default, out var existingToken, out var needsConsent);
            if (needsConsent)
            {
                tokenService.AddResourceToToken(settings);
                return null;
            }
            else if (existingToken is not null)
            {
                return null;
            }

            // We got a valid token, so store it.
            tokenService.StoreValidToken(settings, (AdapterToken)credentials);
            return null;
        }

        /// <summary>
        /// Always returns the left branch. A lookup error also leaves the token null, so it
        /// requests a prompt with consent set to false.
        /// </summary>
        public override Either<NeedsToPromptResult, DataAdapterError> NeedsToPromptForCredentials(System.Threading.CancellationToken cancellationToken)
        {
            if (profileTokenKey is not null)
                return Either<NeedsToPromptResult, DataAdapterError>.CreateLeft(new NeedsToPromptResult(false));

            TryGetCurrentToken(cancellationToken, out var token, out var needsConsent);
            return Either<NeedsToPromptResult, DataAdapterError>.CreateLeft(token is null
                ? new NeedsToPromptResult(true, needsConsent)
                : new NeedsToPromptResult(false));
        }

        /// <summary>
        /// Export needs three things: the callback allows it, the lookup raised no error, and the
        /// token it found reports CanBeExported.
        /// </summary>
        public override bool TryExportCredentials(AdapterCredentials transientCredentials, out AdapterCredentials? credentials)
        {
            credentials = null;
            if (!allowExportCredentials(executionContext))
                return false;

            if (TryGetCurrentToken(default, out var token, out _) is not null)
                return false;

            if (token is null || !token.CanBeExported)
            {
                return false;
            }

            credentials = token;
            return true;
        }

        protected override DataAdapterError? GetCredentialsInfoCore(System.Threading.CancellationToken cancellationToken, out CredentialsInfo? credentialsInfo)
        {
            credentialsInfo = null;

            // A lookup error is returned as is. A pending consent or a missing token gives a null
            // credentials info without an error.
            var error = TryGetCurrentToken(cancellationToken, out var token, out _);
            if (error is not null)
                return error;

            if (token is null)
            {
                credentialsInfo = null;
                return null;
            }

            // The cache key is derived from the token itself, so different tokens produce
            // different credential cache entries.
            credentialsInfo = new(new NullImpersonationPolicy(), token, CredentialsCacheKey.From(token));
            return null;
        }

        /// <summary>
        /// The three branches of the service result are mapped onto one return shape. A token gives
        /// the token, and consent gives a null token with needsConsent true. An error gives a null
        /// token plus that error.
        /// </summary>
        private DataAdapterError? TryGetCurrentToken(System.Threading.CancellationToken cancellationToken, out AdapterToken? token, out bool needsConsent)
        {
            var error = default(DataAdapterError);
            var consent = false;
            // Only a DataAdapterException is caught, whether from computing the settings, building
            // the key or the service call; any other exception propagates to the caller.
            try
            {
                var settings = tokenSettingsHandle.Compute(executionContext, cancellationToken);
                var tokenKey = this.profileTokenKey?.Invoke(settings) ?? settings.CreateKey();
                token = tokenService.GetCurrentToken(settings, tokenKey).Unwrap<AdapterToken?>(
                    adapterToken =>
                    {
                        error = null;
                        consent = false;
                        return adapterToken;
                    },
                    consentToken =>
                    {
                        error = null;
                        consent = true;
                        return null;
                    },
                    tokenError =>
                    {
                        error = tokenError;
                        consent = false;
                        return null;
                    });
            }
            catch (DataAdapterException ex)
            {
                token = null;
                consent = false;
                error = ex.Error;
            }

            needsConsent = consent;
            return error;
        }
    }
}
