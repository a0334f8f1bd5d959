using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.Services;
using log4net;

namespace Elteno.Dxp.Data.Access.Authentication
{
    /// <summary>
    /// Helper that simplifies token authentication for data adapters.
    /// </summary>
    internal class TokenAuthenticationHelper
    {
        /// <summary>
        /// Initiates authentication and requests a valid token. The returned token is stored and must be passed to the data adapter for retrieval, so that the stored token is used during to the subsequent data retrieval operation.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="issuer">The preferred issuer, or <c>null</c> if no preferred issuer exists.</param>
        /// <param name="allowChangeIssuer">Determines whether or not the issuer may be changed in the dialog.</param>
        /// <param name="errorDialogTitle">Title for: the action that failed.</param>
        /// <param name="settingsFactory">Function creating appropriate settings given the supplied issuer.</param>
        /// <param name="invokePromptingOperation">Call-back to invoke UI prompting operations.</param>
        /// <param name="finished">Call-back to invoke after authentication is finished.</param>
        public static void Authenticate(IServiceProvider serviceProvider, Uri issuer, bool allowChangeIssuer, string errorDialogTitle, CreateTokenAuthenticationSettings settingsFactory, Action<AddDataPromptingOperation> invokePromptingOperation, AuthenticationFinishedHandler finished)
        {
            void _InvokeAndFinish(AdapterToken token)
            {
                finished.Invoke(token);
            }

            (var integratedTokenError, var integratedToken) = TryGetIntegratedToken(serviceProvider, settingsFactory, issuer);

            // An integrated provider exists but none of its tokens validated, so there is no
            // sign-in fallback; the user only sees the error.
            if (integratedTokenError != null)
            {
                DataAdapterError error = integratedTokenError;
    
                // The help topic falls back to a fixed id when the error supplies none.
                var errorModel = new ErrorDialogPromptModel(errorDialogTitle, error.GetShortDisplayMessage(), error.GetErrorDetails(), null, new DataAdapterException(error), ErrorDialogPromptModel.Severity.Error, helpKeyword: error.GetHelpTopicId() ?? "450008");
                invokePromptingOperation.Invoke(new AddDataPromptingOperation(PromptForCredentials));

                IEnumerable<PromptRequest> PromptForCredentials()
                {
                    // The error dialog is shown as a prompt step; once the caller resumes the
                    // enumerator after it, finish is called with null, so callers must treat a
                    // null token as failure.
                    var request = new PromptRequest(errorModel);
                    yield return request;

                    // Runs only when the caller resumes the enumerator past the yield; if
                    // enumeration stops early, finish is never called.
                    _InvokeAndFinish(null);
                }
            }
            else if (integratedToken != null)
            {
                _InvokeAndFinish(integratedToken);
            }
            else
            {
                // Reached only when no integrated provider is connected, so sign-in goes through
                // the configured cloud providers.
                Authenticate();
            }

            void Authenticate()
            {
                var model = new TibcoCloudSignInPromptModel(new DataAdapterExecutionContext(serviceProvider), GetConfiguredCloudProviders(serviceProvider), iss => settingsFactory(iss), ValidateToken, issuer, allowChangeIssuer);
                
                // When the model does not require a prompt, a valid stored token for the selected
                // issuer is reused; a null selected issuer lets TryGetCurrentToken pick the single
                // configured provider.
                if (!model.IsRequired)
                {
                    if (TryGetCurrentToken(serviceProvider, settingsFactory, model.SelectedProvider?.Issuer, out var token))
                    {
                        _InvokeAndFinish(token);
                        return;
                    }
                }
                // Also reached when a prompt was not required but no valid stored token was found.
                invokePromptingOperation.Invoke(new AddDataPromptingOperation(PromptForCredentials));

                IEnumerable<PromptRequest> PromptForCredentials()
                {
                    Logger.Debug("Starting to prompt for token.");
                    var request = new PromptRequest(model);
                    yield return request;
                    // On any result other than Ok, finish is never called and nothing is stored.
                    if (request.PromptResult == PromptResult.Ok)
                    {
                        // The cast assumes the model's credentials are an AdapterToken when the
                        // prompt ends with Ok.
                        var token = (AdapterToken)model.Credentials;
                        // Store for future re-use.
                        serviceProvider.RequireService<TokenAuthenticationService>().StoreValidToken(model.CreateAuthenticationSettings(), token);
                        // Store first so a later TryGetCurrentToken for the same settings can find
                        // this token.
                        _InvokeAndFinish(token);
                    }
                }
            }
        }

        /// <summary>
        /// Try to resolve a current stored token.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="settingsFactory">Function creating appropriate settings given the supplied issuer.</param>
        /// <param name="issuer">The token issuer, or <c>null</c> if it should be automatically resolved.</param>
        /// <param name="token">The resolved adapter token.</param>
        /// <returns>True if there is a valid stored token; <c>false</c> otherwise.</returns>
        /// <remarks>
        /// Automatic resolution of issuer will result in the following issuer being used, in preferential order:
        /// 1. The single configured issuer.
        /// </remarks>
        public static bool TryGetCurrentToken(IServiceProvider serviceProvider, CreateTokenAuthenticationSettings settingsFactory, Uri issuer, out AdapterToken token)
        {
            Logger.Debug("Trying to get integrated token.");
            (var integratedTokenError, var integratedToken) = TryGetIntegratedToken(serviceProvider, settingsFactory, issuer);
            // An error here means integrated mode is active but unusable; stored tokens are
            // deliberately not consulted in that case.
            if (integratedTokenError != null)
            {
                token = null;
                return false;
            }
            
            if (integratedToken != null)
            {
                token = integratedToken;
                return true;
            }

            Logger.Debug("Not running in integrated mode. Trying to get non-integrated token instead.");                
            // The issuer is inferred only when exactly one provider is configured; zero or several
            // configured providers give no token.
            if (issuer == null)
            {
                var cloudProviders = GetConfiguredCloudProviders(serviceProvider);
                if (cloudProviders.Count == 1)
                {
                    issuer = cloudProviders[0].Issuer;
                    Logger.DebugFormat("Defaulting to issuer '{0}'.", issuer);                        
                }
                else
                {
                    Logger.Debug("No issuer.");
                    token = null;
                    return false;
                }
            }
            var authSettings = settingsFactory(issuer);
            return TryGetCurrentToken(serviceProvider, authSettings, out token);
        }

        /// <summary>
        /// Try to get an integrated token.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="settingsFactory">Function creating appropriate settings given the supplied issuer.</param>
        /// <param name="selectedIssuer">Optional issuer selected by user.</param>
        private static (DataAdapterError IntegratedTokenError, AdapterToken IntegratedToken) TryGetIntegratedToken(IServiceProvider serviceProvider, CreateTokenAuthenticationSettings settingsFactory, Uri selectedIssuer)
        {
            // With no integrated provider the result is (null, null), meaning "not in integrated
            // mode" rather than failure.
            var integratedProvider = GetIntegratedCloudProvider(serviceProvider);
            if (integratedProvider == null) 
            {
                return (null, null);
            }
            
            Logger.DebugFormat("Using integrated issuer '{0}'.", integratedProvider.Issuer);

            // Settings use the selected issuer when given, but candidate tokens are filtered by
            // the integrated issuer, so a different selected issuer makes every candidate fail the
            // issuer check.
            var settings = settingsFactory(selectedIssuer ?? integratedProvider.Issuer);
            var tokens = serviceProvider.RequireService<TokenAuthenticationService>().GetIntegratedTokens(t => t.Issuer == integratedProvider.Issuer);
            // Starts as "credentials not available" so an empty token list still yields an error;
            // otherwise the error of the last rejected token is returned.
            DataAdapterError failure = new DataAdapterCredentialsNotAvailableError();
            foreach (var token in tokens)
            {
                failure = ValidateToken(settings, token);
                if (failure == null) 
                {
                    // The first token that validates wins; the remaining tokens are not checked.
                    return (null, token);
                }
            }

            // Exactly one of the two values is non-null when an integrated provider exists.
            return (failure, null);
        }

        /// <summary>
        /// Returns the integrated cloud provider if it is available.
        /// </summary>
        private static OAuth2IdentityProviderDisplayInfo GetIntegratedCloudProvider(IServiceProvider serviceProvider)
        {
            var cloudTenantRegistry = serviceProvider.RequireService<CloudTenantRegistry>();
            if (cloudTenantRegistry.IsConnected)
            {
                // The display name is empty because this provider is only used for its issuer.
                return new OAuth2IdentityProviderDisplayInfo(KnownCloudTenants.SubscriberCloud(cloudTenantRegistry)(), string.Empty);
            }
            return null;
        }

        /// <summary>
        /// Returns the configured cloud providers.
        /// </summary>
        private static IReadOnlyList<OAuth2IdentityProviderDisplayInfo> GetConfiguredCloudProviders(IServiceProvider serviceProvider)
        {
            // Copied into a list so callers get a stable Count and indexer.
            return serviceProvider.RequireService<OAuth2IdentityProviderRegistry>().CloudProviders
                .Select(idp => new OAuth2IdentityProviderDisplayInfo(idp.Issuer, idp.DisplayName)).ToList();
        }

        /// <summary>
        /// Try to resolve a current stored token.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="authSettings">Authentication settings indicating which issuer and scope to use.</param>
        /// <param name="token">The resolved adapter token.</param>
        /// <returns>True if there is a valid stored token; <c>false</c> otherwise.</returns>
        private static bool TryGetCurrentToken(IServiceProvider serviceProvider, TokenAuthenticationSettings authSettings, out AdapterToken token)
        {
            var tokenAuthenticationService = serviceProvider.RequireService<ITokenAuthenticationService>();

            // A missing token and a lookup error both become null; the error is only logged, so
            // callers cannot tell them apart.
            token = tokenAuthenticationService.GetCurrentToken(authSettings)
                .Unwrap(
                    currentToken => currentToken, 
                    () => null, 
                    error =>
                    {
                        error?.Log(Logger, "Failed to get current token.");
                        return null;
                    });

            if (token == null)
            {
                return false;
            }

            // A stored token is still checked, since it may come from another issuer or lack the
            // required scope.
            DataAdapterMethodError failure = ValidateToken(authSettings, token);
            failure?.Log(Logger, "Token validation failed.");
                     
            return failure == null;
        }

        /// <summary>
        /// Returns null when the token is usable; otherwise a known runtime error describing the
        /// first failed check, in the order missing, issuer, scope.
        /// </summary>
        internal static DataAdapterMethodError ValidateToken(TokenAuthenticationSettings authSettings, AdapterToken token)
        {
            if (token == null)
            {
                Logger.Debug("No available token.");
                var displayNameAndErrorText = new[]
                {
                    new LocalizedKeyValuePair(Resources.TibcoCloudSignIn_AuthorizationErrorLabel, Resources.TibcoCloudSignIn_MissingToken),
                };
                return DataAdapterMethodError.CreateKnownRuntimeError(Resources.TibcoCloudSignIn_AuthorizationError, displayNameAndErrorText);
            }

            // Issuers are compared by reference-aware Uri equality, so only equal Uri values
            // match.
            if (token.Issuer != authSettings.Issuer)
            {
                Logger.Debug("The issuer of the current token does not match the expected issuer.");
                var displayNameAndErrorText = new[]
                {
                    new LocalizedKeyValuePair(Resources.TibcoCloudSignIn_AuthorizationErrorLabel, Resources.TibcoCloudSignIn_IssuerMismatch),
                };
                return DataAdapterMethodError.CreateKnownRuntimeError(Resources.TibcoCloudSignIn_AuthorizationError, displayNameAndErrorText);
            }

            // The token's scope must include every requested scope; extra scopes are allowed.
            if (!token.Scope.Includes(authSettings.Scope))
            {
                Logger.DebugFormat("The current token lacks one or more scopes. Expected scope: '{0}', was: '{1}'.", authSettings.Scope, token.Scope);
                var displayNameAndErrorText = new[]
                {
                    new LocalizedKeyValuePair(Resources.TibcoCloudSignIn_AuthorizationErrorLabel, Resources.TibcoCloudSignIn_MissingScopes),
                };
                return DataAdapterMethodError.CreateKnownRuntimeError(Resources.TibcoCloudSignIn_AuthorizationError, displayNameAndErrorText);
            }

            return null;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(TokenAuthenticationHelper));

        /// <summary>
        /// Receives null when authentication ends with an error dialog.
        /// </summary>
        internal delegate void AuthenticationFinishedHandler(AdapterToken token);

        /// <summary>
        /// Builds issuer-specific settings; it is called with the issuer the token is checked
        /// against.
        /// </summary>
        internal delegate TokenAuthenticationSettings CreateTokenAuthenticationSettings(Uri issuer);
    }
}
