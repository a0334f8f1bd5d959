using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Information that a client needs in order to authenticate a user through a redirect or a regular web request.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class TokenWebAuthenticationInfo
    {
        /// <summary>
        /// The address that a client uses for user authentication.
        /// </summary>
        public string AuthenticationAddress { get; }

        /// <summary>
        /// The code verifier (RFC 7636).
        /// </summary>
        public string CodeVerifier { get; }

        /// <summary>
        /// A random (unguessable) value that is sent as part of the request.
        /// </summary>
        public string State { get; }

        /// <summary>
        /// Stores the values unchecked. Any of the three may be null.
        /// </summary>
        internal TokenWebAuthenticationInfo(string authenticationAddress, string codeVerifier, string state)
        {
            AuthenticationAddress = authenticationAddress;
            CodeVerifier = codeVerifier;
            State = state;
        }
    }
}
