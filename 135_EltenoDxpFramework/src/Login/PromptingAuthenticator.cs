/*
 * Base authenticator for one identity type T that adds credentials to outgoing requests and
 * re-authenticates the user through a prompt. ConfigureWebRequest checks that the principal's
 * identity is a T and hands it to the subclass overload. TryReAuthenticate checks the scheme and
 * login info, then runs on the application thread under a lock on the identity. There it skips the
 * work if another caller already re-authenticated, and otherwise asks the subclass to prompt while
 * a document view is in use. Subclasses call TryReAuthenticateAndSave from their prompt to re-run
 * authentication on the same principal and write the refreshed identity to disk.
 */
using System;
using System.Reflection;
using System.Security.Authentication;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// Authenticator that can prompt for credentials.
    /// </summary>
    internal abstract class PromptingAuthenticator<T> : Authenticator where T : EltenoIdentity
    {
        /// <summary>
        /// Static fields in a generic class are per closed type, so each T gets its own logger
        /// instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(PromptingAuthenticator<T>));

        /// <summary>
        /// Constructor.
        /// </summary>
        protected PromptingAuthenticator(ServerInformation serverInformation)
            : base(serverInformation)
        {
        }

        /// <summary>
        /// Configure the web request to use the proper authentication method.
        /// </summary>
        internal sealed override void ConfigureWebRequest(EltenoHttpRequest request, EltenoPrincipal principal)
        {
            // Both arguments are checked before principal.Identity is dereferenced below.
            Robustness.ValidateArgumentNotNull(nameof(request), request);
            Robustness.ValidateArgumentNotNull(nameof(principal), principal);

            // Add credentials
            if (principal.Identity is not T identity)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"No authentication added to request (wrong type {nameof(T)}) for: {principal.Identity}");
                }

                // A principal with an identity of another type gets no credentials; the request is
                // left unchanged and no error is raised.
                return;
            }

            // Whether to log is decided by the HTTP trace switch rather than the debug check used
            // above.
            if (EltenoHttpClient.HttpTraceEnabled(Log))
            {
                Log.DebugFormat($"Adding authentication for: {principal.Identity}");
            }

            // Dispatches to the abstract overload with the already-cast identity, so subclasses
            // only ever receive a non-null T.
            ConfigureWebRequest(request, identity);
        }

        /// <summary>
        /// Returns true only when this call, or a concurrent one, re-authenticated the principal;
        /// every failure, cancellation or exception is logged and becomes false.
        /// userAuthenticationTimeBeforeRequest is the identity's authentication time captured
        /// before the failing request, and null turns off the concurrent-retry shortcut.
        /// </summary>
        internal sealed override bool TryReAuthenticate(EltenoPrincipal principal, DateTime? userAuthenticationTimeBeforeRequest, IServiceProvider promptingServiceProvider)
        {
            try
            {
                Log.Info($"Trying to re-authenticate {principal} using '{ServerInformation.Authenticator}'...");

                Robustness.ValidateArgumentNotNull(nameof(principal), principal);

                // The server's configured scheme must match this authenticator's identity type
                // before any services are looked up.
                if (!IsCorrectAuthenticationScheme(ServerInformation.Authentication))
                {
                    Log.Warn($"Cannot re-authenticate, authentication '{ServerInformation.Authentication}' cannot be used with '{nameof(T)}'.");
                    return false;
                }

                // Fails if the identity is not a T, or if the connectivity service or its login
                // info is missing; both out values are used inside the callback below.
                if (!TryGetLoginInfo(principal, promptingServiceProvider, out LoginInfo currentLoginInfo, out T currentIdentity))
                {
                    return false;
                }

                // Prompting has to happen through the application thread, so without it the
                // attempt ends before any UI work.
                var applicationThread = promptingServiceProvider.GetService<ApplicationThread>();
                if (applicationThread == null)
                {
                    Log.Warn("Cannot re-authenticate, the application thread is not accessible.");
                    return false;
                }

                // Set inside the callback and returned after Invoke; it stays false on every early
                // return and on cancellation.
                bool success = false;
                applicationThread.Invoke(new ApplicationInvocation(() =>
                {
                    // Serializes re-authentication attempts that pass through here for the same
                    // identity object, so a later caller can see an earlier caller's result.
                    lock (principal.Identity)
                    {
                        // Example: a request is sent while AuthenticationTime is t1 and then
                        // fails; if another caller meanwhile re-authenticated and set it to t2,
                        // the times differ and this call reports success without prompting again.
                        if (userAuthenticationTimeBeforeRequest != null
                            && userAuthenticationTimeBeforeRequest != principal.EltenoIdentity.AuthenticationTime)
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.DebugFormat($"No reauthenticate since reauthentication done by other thread ({userAuthenticationTimeBeforeRequest} -> {principal.EltenoIdentity.AuthenticationTime}).");
                            }

                            success = true;
                            return;
                        }

                        var documentViewManager = promptingServiceProvider.GetService<DocumentViewManager>();

                        // The prompt needs a document view as its context; if none is returned,
                        // success stays false.
                        DocumentView documentView = documentViewManager.GetRawDefaultDocumentView();
                        if (documentView == null)
                        {
                            Log.Warn("Cannot re-authenticate, could not get document view.");
                            return;
                        }

                        try
                        {
                            // The view stays in use for the whole prompt, and the using block ends
                            // that use even when the prompt throws.
                            using (DocumentView.BeginUse(documentView))
                            {
                                var promptService = promptingServiceProvider.GetService<PromptService>();
                                // This pattern fails both for a missing service and for one that
                                // currently disallows prompting.
                                if (promptService is not { IsPromptingAllowed: true })
                                {
                                    Log.Warn("Cannot re-authenticate, the prompt service cannot be used." + promptService);
                                    return;
                                }

                                // The subclass shows its prompt and performs the actual reconnect,
                                // and its result becomes the overall result.
                                success = TryReAuthenticateUsingPrompt(
                                    promptingServiceProvider,
                                    promptService,
                                    ServerInformation,
                                    currentLoginInfo,
                                    principal,
                                    currentIdentity);
                            }
                        }
                        catch (CanceledException)
                        {
                            // Cancellation thrown directly by the prompt is expected, so it is
                            // logged at info level and success stays false.
                            Log.Info("User canceled re-authentication.");
                        }
                        catch (TargetInvocationException e)
                        {
                            // Cancellation can also arrive wrapped in a TargetInvocationException;
                            // unwrapping separates it from real failures, which are logged as
                            // warnings.
                            if (ExceptionHelper.Unwrap(e) is CanceledException)
                            {
                                Log.Info("User canceled re-authenticate.");
                            }
                            else
                            {
                                Log.Warn("Unable to re-authenticate the user.", e);
                            }
                        }
                    }
                }));
                return success;
            }
            catch (CanceledException e)
            {
                // Exceptions that escape the checks or the callback end up here; each kind is only
                // logged, at its own level, and the method falls through to false.
                Log.Info("Could not re-authenticate, user canceled.", e);
            }
            catch (AuthenticationException e)
            {
                Log.Warn("Could not re-authenticate: " + e.Message, e);
            }
            catch (Exception e)
            {
                Log.Warn("Could not re-authenticate.", e);
            }

            return false;
        }

        /// <summary>
        /// Gathers what a re-authentication needs: the identity cast to T and the current LoginInfo
        /// from ConnectivityService. On every false return loginInfo is null, while currentIdentity
        /// is non-null once the type check has passed.
        /// </summary>
        protected static bool TryGetLoginInfo(EltenoPrincipal principal, IServiceProvider promptingServiceProvider, out LoginInfo loginInfo, out T currentIdentity)
        {
            Robustness.ValidateArgumentNotNull(nameof(principal), principal);

            loginInfo = null;
            // The as-cast yields null both for a missing identity and for one of another type, so
            // a single check covers both.
            currentIdentity = principal.Identity as T;
            if (currentIdentity == null)
            {
                Log.Warn($"Cannot re-authenticate, current identity is null or not of correct type {nameof(T)}: {principal?.Identity}");
                return false;
            }

            if (promptingServiceProvider == null)
            {
                Log.Warn("Cannot re-authenticate, the service provider is null.");
                return false;
            }

            var connectivityService = promptingServiceProvider.GetService<ConnectivityService>();
            if (connectivityService == null)
            {
                Log.Warn("Cannot re-authenticate, ConnectivityService is null.");
                return false;
            }

            loginInfo = connectivityService.LoginInfo;
            if (loginInfo == null)
            {
                Log.Warn("Cannot re-authenticate, current LoginInfo is null.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Re-runs authentication on the existing principal and, if the same user comes back,
        /// persists the refreshed identity. Returns false with a user-facing error on a user
        /// mismatch or on any exception; error is null only on success.
        /// </summary>
        protected static bool TryReAuthenticateAndSave(ServerInformation serverInformation, LoginInfo currentLoginInfo, EltenoPrincipal principal, string oldUsername, out string error)
        {
            try
            {
                Log.DebugFormat("Trying to re-connect to the Elteno Server for user '{0}'.", principal.Identity.Name);

                // The identity is marked unauthorized before Authenticate runs on it; the factory
                // lambda returns the same principal, so the result is meant to update it in place.
                principal.EltenoIdentity.SetUnAuthorized();
                EltenoPrincipal newPrincipal = serverInformation.Authenticator.Authenticate(principal.EltenoIdentity, (identity) => principal, false);

                // Checks that Authenticate returned the very principal object that was passed in.
                Robustness.Validate(principal == newPrincipal, $"Re-authenticate, new principal {newPrincipal} must equal old principal {principal}.");

                // A different user name is rejected and nothing is saved; the comparison ignores
                // case, so "alice" and "ALICE" count as the same user.
                if (!string.Equals(principal.Identity.Name, oldUsername, StringComparison.OrdinalIgnoreCase))
                {
                    error = Resources.Reconnect_Error_MustBeSameUser;
                    return false;
                }

                // Stores new token locally for next session
                currentLoginInfo.Identity = principal.EltenoIdentity;
                // Saved only after the user check passes, so a switched user never overwrites the
                // stored login.
                LoginInfoCollection.UpdateLoginInformationToDisk(currentLoginInfo);
                error = null;
                return true;
            }
            catch (EltenoHttpClientException e)
            {
                // A 401 maps to the incorrect-credentials text; a missing status becomes the
                // default enum value through GetValueOrDefault, so it is treated as not 401 and
                // gets the exception's user message or a generic one.
                if (e.HttpStatus.GetValueOrDefault() == System.Net.HttpStatusCode.Unauthorized)
                {
                    Log.Debug("Failed to re-connect to the Elteno Server, unauthorized", e);

                    error = Resources.Reconnect_Error_IncorrectCredentials;
                }
                else
                {
                    Log.Debug("An error occured when trying to re-connect to the Elteno Server", e);
                    error = e.GetuserMessageOrDefault(Resources.Reconnect_Error_AnErrorOccured);
                }
            }
            catch (AuthenticationException e)
            {
                Log.Debug("An error occurred when trying to re-connect to the Elteno Server", e);
                // Authentication failures fall back to the cannot-login text instead of the
                // generic reconnect text.
                error = e.GetuserMessageOrDefault(Resources.OAuth2_Authentication_CannotLogin);
            }
            catch (Exception e)
            {
                Log.Debug("An error occurred when trying to re-connect to the Elteno Server", e);
                error = e.GetuserMessageOrDefault(Resources.Reconnect_Error_AnErrorOccured);
            }

            return false;
        }

        /// <summary>
        /// Configure the web request.
        /// </summary>
        /// <param name="request">The web request to configure.</param>
        /// <param name="identity">Identity to configure.</param>
        protected abstract void ConfigureWebRequest(EltenoHttpRequest request, T identity);

        /// <summary>
        /// Subclasses show their prompt and re-authenticate here; it is called on the application
        /// thread, with the identity locked and a document view in use, and returning true reports
        /// success.
        /// </summary>
        protected abstract bool TryReAuthenticateUsingPrompt(
            IServiceProvider serviceProvider, PromptService promptService, ServerInformation serverInformation, LoginInfo currentLoginInfo, EltenoPrincipal principal, T identityFromPrincipal);

        /// <summary>
        /// Checks if the <paramref name="authenticationScheme"/> is supported.
        /// </summary>
        /// <param name="authenticationScheme">The <see cref="AuthenticationScheme"/> to check if is supported.</param>
        protected abstract bool IsCorrectAuthenticationScheme(AuthenticationScheme authenticationScheme);
    }
}
