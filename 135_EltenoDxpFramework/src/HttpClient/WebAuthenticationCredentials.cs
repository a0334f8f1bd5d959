using System.Net;

namespace Elteno.Dxp.Framework.HttpClient
{
    /// <summary>
    /// The user name and password to answer an authentication request with, and the
    /// authentication schemes they are given for.
    /// </summary>
    internal sealed class WebAuthenticationCredentials
    {
        public WebAuthenticationCredentials(string username, string password, AuthenticationSchemes authenticationSchemes)
        {
            this.Username = username;
            this.Password = password;
            this.AuthenticationSchemes = authenticationSchemes;
        }

        /// <summary>
        /// Gets the user name; may be null or empty.
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Gets the password; may be null or empty.
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Gets the authentication schemes the credentials are given for.
        /// </summary>
        public AuthenticationSchemes AuthenticationSchemes { get; }
    }
}
