using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Well-known OAuth2 scopes.
    /// </summary>
    [DataAccessApi]
    public static class OAuth2Scopes
    {
        /// <summary>
        /// The OpenID Connect scope.
        /// </summary>
        public static readonly OAuth2Scope OpenId = OAuth2Scope.Create("openid");

        /// <summary>
        /// The OpenID Connect scope for the user's profile claims.
        /// </summary>
        public static readonly OAuth2Scope Profile = OAuth2Scope.Create("profile");

        /// <summary>
        /// The OpenID Connect scope that asks for a refresh token.
        /// </summary>
        public static readonly OAuth2Scope OfflineAccess = OAuth2Scope.Create("offline_access");

        /// <summary>
        /// The scope of the cloud data streams service.
        /// </summary>
        public static readonly OAuth2Scope TCDS = OAuth2Scope.Create("tcds");
    }
}
