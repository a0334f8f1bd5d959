/*
 * Attaches OAuth2 access tokens to outgoing requests and renews the signed-in user's OAuth2 tokens
 * when the server asks for re-authentication. Renewal first tries the stored refresh token without
 * any UI, and only if that fails runs an interactive browser login on the application thread under
 * a progress dialog; a username/password variant serves callers that already hold credentials.
 * Every renewal path first resolves the current LoginInfo and OAuth2 identity through
 * GetLoginInfo, then updates that identity object's tokens and persists the new refresh token to
 * disk. The browser and password paths reject a login that resolves to a different user name than
 * the one already signed in.
 */
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// An Authenticator that handles authentication using the OAuth2
    /// implicit flow, using the Elteno Authentication Service.
    /// </summary>
    [FriendVisible(true)]
    internal class EltenoOAuth2Authenticator : Authenticator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EltenoOAuth2Authenticator));

        public EltenoOAuth2Authenticator(ServerInformation serverInformation) : base(serverInformation)
        {
        }

        /// <inheritdoc />
        internal override void ConfigureWebRequest(EltenoHttpRequest request, EltenoPrincipal principal)
        {
            // Only OAuth2 identities carry a token to send; any other identity leaves the request
            // unauthenticated and is noted at debug level.
            if (principal.Identity is EltenoOAuth2Identity oAuth2Identity)
            {
                // The trace check keeps the interpolated message from being built when tracing is
                // off.
                if (TraceLogger.IsTraceEnabled(Log))
                    TraceLogger.TraceFormat(Log, $"Adding authentication for: {oAuth2Identity}");

                // The access token (AuthorizationToken) is attached, never the refresh token.
                request.AddOAuth2Authentication(oAuth2Identity.AuthorizationToken);
            }
            else
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"No authentication added to request for: {principal.Identity}");
                }
            }
        }

        /// <inheritdoc />
        internal override bool TryReAuthenticate(EltenoPrincipal principal, DateTime? userAuthenticationTimeBeforeRequest, IServiceProvider promptingServiceProvider)
        {
            // Re-authentication is attempted only for OAuth2 servers; any other scheme is left
            // for the caller to handle.
            if (ServerInformation.Authentication != AuthenticationScheme.EltenoOAuth2)
            {
                return false;
            }

            return TryReAuthenticateUsingBrowser(ServerInformation, promptingServiceProvider);
        }

        /// <summary>
        /// Try to re-authenticate the current user using the default login browser.
        /// </summary>
        /// <param name="serverInformation">The server info.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>True if re-authentication worked, false otherwise.</returns>
        [FriendVisible(true)]
        internal static bool TryReAuthenticateUsingBrowser(ServerInformation serverInformation, IServiceProvider serviceProvider)
        {
            try
            {
                Log.Info("Trying to re-authenticate using OAuth2...");
                // Fails early when there is no service provider, ConnectivityService or LoginInfo,
                // or when the current identity is not OAuth2. The two out values are captured by
                // the delegate below and are the objects that get updated.
                if (!GetLoginInfo(serviceProvider, out var currentLoginInfo, out var currentIdentity))
                {
                    return false;
                }

                // The silent refresh-token attempt comes first, so no prompt or browser appears
                // when a valid refresh token exists.
                if (TryReAuthenticateUsingRefreshToken(serverInformation, serviceProvider))
                {
                    return true;
                }

                // Prompting and the browser login have to run through the application thread, so
                // without it interactive renewal cannot proceed.
                var uiThread = serviceProvider.GetService<ApplicationThread>();
                if (uiThread == null)
                {
                    Log.Warn("Cannot re-authenticate, the application thread is not accessible.");
                    return false;
                }

                // Set only at the very end of the invoked delegate and returned after Invoke;
                // every early return or caught exception inside the delegate leaves it false.
                var success = false;
                uiThread.Invoke(new ApplicationInvocation(() =>
                {
                    // The default document view is put into use for the duration of the prompt and
                    // progress work.
                    var view = serviceProvider.GetService<DocumentViewManager>().GetRawDefaultDocumentView();
                    try
                    {
                        using (DocumentView.BeginUse(view))
                        {
                            var promptService = serviceProvider.GetService<PromptService>();
                            // When prompting is not allowed, the method ends with false instead of
                            // opening a dialog.
                            if (promptService == null || !promptService.IsPromptingAllowed)
                            {
                                Log.Warn("Cannot re-authenticate, the prompt service cannot be used." + promptService?.ToString());
                                return;
                            }

                            serviceProvider.GetService<ProgressService>().ExecuteWithProgress(serviceProvider.GetService<CobrandingService>().ProductName, OAuth2AuthenticationFlow.ProgressMessage, () =>
                            {
                                // The token from the current progress is handed to the browser
                                // flow; the using scope disposes it when this step ends.
                                using (ProgressService.CreateCurrentProgressCancellationToken(out var cancellationToken))
                                {
                                    // The user confirms before the browser is opened; choosing
                                    // Cancel ends the attempt with the old tokens left untouched.
                                    var promptResult = promptService.Prompt(new OAuth2PromptModel());
                                    if (promptResult == PromptResult.Cancel)
                                    {
                                        Log.Debug(
                                            "Cannot re-authenticate, user canceled the launch of the login browser.");
                                        return;
                                    }

                                    // The remember-me choice of the existing login is carried over
                                    // to the new flow.
                                    var oAuth2AuthenticationFlow = new OAuth2AuthenticationFlow(serverInformation, currentLoginInfo.UserAllowsRememberMe);

                                    oAuth2AuthenticationFlow.AuthenticateUsingBrowser(
                                        serviceProvider.GetService<CobrandingService>(), cancellationToken,
                                        out var newAuthToken, out var newRefreshToken);

                                    // The new tokens are checked by authenticating a throwaway
                                    // identity with the placeholder name "none". The name of the
                                    // resulting principal is compared case-insensitively with the
                                    // current one. For example, "Alice" against "alice" passes,
                                    // while "bob" shows a message and returns before any token is
                                    // replaced. The principal is disposed once compared.
                                    using (var reauthPrincipal = serverInformation.Authenticator.Authenticate(new EltenoOAuth2Identity("none", null, newAuthToken, newRefreshToken)))
                                    {
                                        if (!string.Equals(reauthPrincipal?.Identity.Name, currentIdentity.Name, StringComparison.OrdinalIgnoreCase))
                                        {
                                            promptService.Prompt(
                                                new MessageBoxPromptModel(Resources
                                                        .OAuth2_Authentication_ReauthenticateMustBeSameUser,
                                                    Resources.OAuth2_Authentication_CannotLogin,
                                                    MessageBoxPromptModel.MessageBoxButtons.OK));
                                            return;
                                        }
                                    }

                                    // The existing identity object is updated in place, so the
                                    // current principal carries the new token on later requests.
                                    currentIdentity.AuthorizationToken = newAuthToken;

                                    currentIdentity.RefreshToken = newRefreshToken;

                                    // Only the refresh token is written to the stored login
                                    // information; the callback applies it to the persisted
                                    // identity.
                                    LoginInfoCollection.UpdateLoginInformationToDisk(currentLoginInfo,
                                        (EltenoOAuth2Identity id) => { id.RefreshToken = newRefreshToken; });

                                    success = true;
                                }
                            });
                        }
                    }
                    catch (CanceledException)
                    {
                        Log.Info("User canceled re-authentication.");
                    }
                    catch (TargetInvocationException ex)
                    {
                        if (ExceptionHelper.Unwrap(ex) is CanceledException)
                        {
                            Log.Info("User canceled re-authenticate.");
                        }
                        else
                        {
                            Log.Warn("Unable to re-authenticate the user.", ex);
                        }
                    }
                }));
                return success;
            }
            catch (CanceledException ce)
            {
                // The outer handlers turn any failure in this method into a false return and a log
                // entry.
                Log.Info("Failed to re-authenticate, user canceled.", ce);
            }
            catch (AuthenticationException ae)
            {
                Log.Warn("Failed to re-authenticate: " + ae.Message, ae);
            }
            catch (Exception e)
            {
                Log.Warn("Failed to re-authenticate", e);
            }

            return false;
        }

        /// <summary>
        /// Try to re-authenticate using only the refresh token.
        /// </summary>
        /// <param name="serverInformation">The server info.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>True if re-authentication worked, false otherwise.</returns>
        internal static bool TryReAuthenticateUsingRefreshToken(ServerInformation serverInformation, IServiceProvider serviceProvider)
        {
            Log.Info("Trying to re-authenticate using OAuth2 refresh token...");
            // Passing true makes the fetched access token replace the current identity's token.
            return TryGetNewAuthTokenUsingCurrentRefreshToken(serverInformation, serviceProvider, true, out _);
        }

        /// <summary>
        /// Fetches a fresh access token for the caller while leaving the identity's current access
        /// token in place; the refresh token is still replaced and persisted.
        /// </summary>
        internal static bool TryGetNewAuthTokenForExternalUsage(ServerInformation serverInformation, IServiceProvider serviceProvider, out string authToken)
        {
            Log.Info("Trying to get a new OAuth2 auth token for external usage...");
            return TryGetNewAuthTokenUsingCurrentRefreshToken(serverInformation, serviceProvider, false, out authToken);
        }

        /// <summary>
        /// Shared refresh-token logic; updateCurrentAuthToken decides whether the new access token
        /// is also stored on the current identity.
        /// </summary>
        private static bool TryGetNewAuthTokenUsingCurrentRefreshToken(ServerInformation serverInformation, IServiceProvider serviceProvider, bool updateCurrentAuthToken, out string authToken)
        {
            authToken = null;
            if (!GetLoginInfo(serviceProvider, out var currentLoginInfo, out var currentIdentity))
            {
                return false;
            }

            // A missing or empty refresh token returns false without contacting the server.
            if (string.IsNullOrEmpty(currentIdentity.RefreshToken))
            {
                Log.Debug("Could not renew auth and refresh token, since no refresh token to renew with.");
                return false;
            }

            var oAuth2AuthenticationFlow = new OAuth2AuthenticationFlow(serverInformation, currentLoginInfo.UserAllowsRememberMe);
            // A failed refresh returns false, and the returned exception is not used further.
            if (!oAuth2AuthenticationFlow.TryAuthenticateUsingRefreshToken(currentIdentity.RefreshToken, out authToken, out var newRefreshToken, out var ex))
            {
                return false;
            }

            if(updateCurrentAuthToken)
                currentIdentity.AuthorizationToken = authToken;

            // The refresh token is replaced and saved in both modes.
            currentIdentity.RefreshToken = newRefreshToken;

            LoginInfoCollection.UpdateLoginInformationToDisk(currentLoginInfo,
                (EltenoOAuth2Identity id) => { id.RefreshToken = newRefreshToken; });

            return true;
        }

        /// <summary>
        /// On failure, errors holds a user-facing message; on success it is null.
        /// </summary>
        internal static bool TryReAuthenticateUsingPassword(ServerInformation serverInformation, IServiceProvider serviceProvider, string userName, string password, out string errors)
        {
            try
            {
                Log.Info("Trying to re-authenticate using OAuth2 password...");
                if (!GetLoginInfo(serviceProvider, out var currentLoginInfo, out var currentIdentity))
                {
                    errors = Resources.OAuth2_Authentication_CannotLogin;
                    return false;
                }

                var oAuth2AuthenticationFlow = new OAuth2AuthenticationFlow(serverInformation, currentLoginInfo.UserAllowsRememberMe);
                // This call throws on a rejected login, which the handlers below map to a false
                // return and an error message.
                oAuth2AuthenticationFlow.AuthenticateUsingUsernamePassword(userName, password, out var newAuthToken, out var newRefreshToken);

                // Unlike the browser path, the throwaway identity carries the supplied user name.
                // The same case-insensitive match against the current user is applied.
                using (var reauthPrincipal = serverInformation.Authenticator.Authenticate(new EltenoOAuth2Identity(userName, null, newAuthToken, newRefreshToken)))
                {
                    if (!string.Equals(reauthPrincipal?.Identity.Name, currentIdentity.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        errors = Resources.OAuth2_Authentication_ReauthenticateMustBeSameUser;
                        return false;
                    }
                }

                currentIdentity.AuthorizationToken = newAuthToken;

                currentIdentity.RefreshToken = newRefreshToken;

                LoginInfoCollection.UpdateLoginInformationToDisk(currentLoginInfo,
                    (EltenoOAuth2Identity id) => { id.RefreshToken = newRefreshToken; });

                errors = null;
                return true;
            }
            catch (AuthenticationException ae)
            {
                Log.Warn("Failed to re-authenticate, authentication failed: " + ae.Message, ae);
                // The message prefers the exception's own user message and falls back to the
                // generic cannot-login text.
                errors = ExceptionHelper.GetuserMessageOrDefault(ae, Resources.OAuth2_Authentication_CannotLogin);
            }
            catch (Exception e)
            {
                Log.Warn("Failed to re-authenticate", e);
                errors = ExceptionHelper.GetuserMessageOrDefault(e, Resources.OAuth2_Authentication_CannotLogin);
            }

            return false;
        }

        private static bool GetLoginInfo(IServiceProvider serviceProvider, out LoginInfo currentLoginInfo, out EltenoOAuth2Identity oAuth2Identity)
        {
            // Both outputs are reset first, so every false return leaves them null.
            currentLoginInfo = null;
            oAuth2Identity = null;
            if (serviceProvider == null)
            {
                Log.Warn("Cannot re-authenticate, the service provider is null.");
                return false;
            }

            var connectivityService = serviceProvider.GetService<ConnectivityService>();
            if (connectivityService == null)
            {
                Log.Warn("Cannot re-authenticate, ConnectivityService is null.");
                return false;
            }

            currentLoginInfo = connectivityService.LoginInfo;
            if (currentLoginInfo == null)
            {
                Log.Warn("Cannot re-authenticate, LoginInfo is null.");
                return false;
            }

            // The current principal may be absent; either case, or a non-OAuth2 identity, ends in
            // false.
            oAuth2Identity = EltenoPrincipal.Current?.Identity as EltenoOAuth2Identity;
            if (oAuth2Identity == null)
            {
                Log.Warn("Cannot re-authenticate, current identity is not of correct type: " + EltenoPrincipal.Current?.Identity);
                return false;
            }

            return true;
        }
    }
}
