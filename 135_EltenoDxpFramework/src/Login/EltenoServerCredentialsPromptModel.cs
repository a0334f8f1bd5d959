/*
 * Holds what a credentials prompt binds to: the target server, a fixed user name, an editable
 * password and the callback that checks entered credentials against the server.
 */
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.Login
{
    internal class EltenoServerCredentialsPromptModel
    {
        public EltenoServerCredentialsPromptModel(ValidateEltenoServerCredentials validateCredentials, ServerInformation serverInformation, string initialUserName)
        {
            ValidateCredentials = validateCredentials;
            Server = serverInformation;
            Username = initialUserName;
            // Password entry is enabled only when the server allows user-provided credentials, and
            // this is read once at construction.
            IsPasswordEnabled = Server.IsUserProvidedCredentialsAllowed;
        }

        public ServerInformation Server { get; }

        public string Username { get; }

        public string Password { get; set; }

        public bool IsPasswordEnabled { get; }

        public ValidateEltenoServerCredentials ValidateCredentials { get; }
    }
}
