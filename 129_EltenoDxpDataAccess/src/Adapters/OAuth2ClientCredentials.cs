using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// The client id and client secret that an OAuth2 client is registered with.
    /// </summary>
    [DataAccessApi]
    public sealed class OAuth2ClientCredentials
    {
        /// <summary>
        /// Creates the credentials of the client <paramref name="clientId"/>.
        /// </summary>
        public OAuth2ClientCredentials(string clientId, string clientSecret)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        /// <summary>
        /// Gets the client id.
        /// </summary>
        public string ClientId { get; }

        /// <summary>
        /// Gets the client secret.
        /// </summary>
        public string ClientSecret { get; }
    }
}
