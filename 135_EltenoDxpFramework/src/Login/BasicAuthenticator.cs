/*
 * Adds Basic authentication for the Elteno Server: a stored user name and password are added to
 * each outgoing request as a UTF-8 Basic header. When re-authentication is needed, the user is
 * prompted for credentials. The three overrides fill in the request, accept only the Basic scheme,
 * and run the credentials prompt. The prompt model calls back into the local TryLogin function,
 * which puts the typed password on the principal's identity and then asks the base class to
 * re-authenticate and save.
 */
using System;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// Basic authentication.
    /// </summary>
    internal class BasicAuthenticator : PromptingAuthenticator<SerializableIdentity>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BasicAuthenticator));

        public BasicAuthenticator(ServerInformation serverInformation)
            : base(serverInformation)
        {
        }

        protected override void ConfigureWebRequest(EltenoHttpRequest request,
            SerializableIdentity identity)
        {
            // If either part is missing, no header is added and only an info message is logged, so
            // the request is left without credentials.
            if (string.IsNullOrEmpty(identity.Name) || string.IsNullOrEmpty(identity.Password))
            {
                Log.Info("No user name/password in user credentials.");
            }
            else
            {
                request.AddUtf8BasicAuthentication(identity.Name, identity.Password);
            }
        }

        protected override bool IsCorrectAuthenticationScheme(AuthenticationScheme authenticationScheme)
        {
            return (authenticationScheme == AuthenticationScheme.Basic);
        }

        protected override bool TryReAuthenticateUsingPrompt(IServiceProvider serviceProvider,
            PromptService promptService,
            ServerInformation serverInformation,
            LoginInfo currentLoginInfo,
            EltenoPrincipal principal,
            SerializableIdentity identityFromPrincipal)
        {
            var model = new EltenoServerCredentialsPromptModel(TryLogin, serverInformation,
                EltenoPrincipal.CurrentEltenoPrincipalName);

            // Any result other than Cancel counts as success here; whether the login worked is
            // decided by the TryLogin calls the model makes.
            if (promptService.Prompt(model) == PromptResult.Cancel)
            {
                Log.Info("User cancelled the prompt for password, so no longer authorized on the Elteno Server.");
                return false;
            }
            return true;

            // The typed password is stored on identityFromPrincipal before re-authenticating, and
            // the name passed on is the identity's own Name; the error text from the base method
            // flows back to the prompt model.
            bool TryLogin(string userName, string password, out string error)
            {
                identityFromPrincipal.Password = password;
                var logged = TryReAuthenticateAndSave(serverInformation, currentLoginInfo, principal, identityFromPrincipal.Name, out error);
                return logged;
            }
        }
    }
}
