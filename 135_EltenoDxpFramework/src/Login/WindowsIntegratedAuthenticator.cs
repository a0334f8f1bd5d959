/*
 * Specializes the prompting authenticator for Windows integrated identities. Requests carry either
 * the logged-on user's default credentials or a name and password. Re-authentication either
 * retries without asking or shows a credentials prompt whose callback stores the typed password
 * and reconnects.
 */
using System;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// Authenticator used for Windows Integrated authentication.
    /// </summary>
    internal class WindowsIntegratedAuthenticator : PromptingAuthenticator<WindowsIntegratedIdentity>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WindowsIntegratedAuthenticator));

        public WindowsIntegratedAuthenticator(ServerInformation serverInformation)
            : base(serverInformation)
        {
        }

        protected override void ConfigureWebRequest(EltenoHttpRequest request, WindowsIntegratedIdentity identity)
        {
            // GenerateCredentials returns the default network credentials when
            // UseDefaultWindowsIdentity is set, and otherwise builds a credential from the
            // identity's name and password.
            request.AddWindowsAuthentication(identity.GenerateCredentials(), identity.UseDefaultWindowsIdentity, identity.Name);
        }

        protected override bool IsCorrectAuthenticationScheme(AuthenticationScheme authenticationScheme)
        {
            return authenticationScheme == AuthenticationScheme.IntegratedWindowsAuthentication;
        }

        protected override bool TryReAuthenticateUsingPrompt(
            IServiceProvider serviceProvider, PromptService promptService, ServerInformation serverInformation, LoginInfo currentLoginInfo, EltenoPrincipal principal, WindowsIntegratedIdentity identityFromPrincipal)
        {
            // A default-identity user on a server that forbids typed credentials has nothing to
            // enter, so the reconnect is tried directly without a prompt and its error text is
            // discarded.
            if (identityFromPrincipal.UseDefaultWindowsIdentity
                    && !ServerInformation.IsUserProvidedCredentialsAllowed)
            {
                return TryReAuthenticateAndSave(serverInformation, currentLoginInfo, principal, identityFromPrincipal.Name, out string unused);
            }

            var windowsIntegratedModel = new EltenoServerCredentialsPromptModel((string userName, string password, out string error)
                =>
            {
                // The typed password is written onto the live identity before reconnecting, so it
                // stays there even if the attempt fails; the callback's userName argument is not
                // used.
                identityFromPrincipal.Password = password;
                return TryReAuthenticateAndSave(serverInformation, currentLoginInfo, principal, identityFromPrincipal.Name, out error);
            }
                , serverInformation, EltenoPrincipal.CurrentEltenoPrincipalName);

            var promptResult = promptService.Prompt(windowsIntegratedModel);

            if (promptResult == PromptResult.Cancel)
            {
                Log.Info("User cancelled the prompt for password, so no longer authorized on the Elteno Server.");
                return false;
            }

            // Any prompt result other than Cancel is reported as success.
            return true;
        }
    }
}
