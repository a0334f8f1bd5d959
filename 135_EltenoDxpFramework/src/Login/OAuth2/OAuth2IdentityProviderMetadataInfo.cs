using Newtonsoft.Json;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
    /// <summary>
    /// Metadata of an identity provider that supports OpenId Connect (OIDC).
    /// </summary>
    internal sealed class OAuth2IdentityProviderMetadataInfo
    {
        /// <summary>
        /// Constructs an instance, specifically to be used by the Json.net serializer.
        /// </summary>
        [JsonConstructor]
        public OAuth2IdentityProviderMetadataInfo(string documentPath, string authorizationEndpoint, string tokenEndpoint)
        {
            // All three values are optional and may be null; no check ties the endpoints to the
            // discovery path.
            this.DocumentPath = documentPath;
            this.AuthorizationEndpoint = authorizationEndpoint;
            this.TokenEndpoint = tokenEndpoint;
        }

        /// <summary>
        /// Gets the optional discovery path of the OIDC metadata document.
        /// </summary>
        public string DocumentPath { get; }

        /// <summary>
        /// Gets the optional authorization endpoint URL.
        /// </summary>
        public string AuthorizationEndpoint { get; }

        /// <summary>
        /// Gets the optional token endpoint URL.
        /// </summary>
        public string TokenEndpoint { get; }

        /// <summary>
        /// Converts this instance to a string suitable for human diagnostics.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Null members print as empty text between the labels.
            return $"document path: {DocumentPath}, authorization endpoint: {AuthorizationEndpoint}, token endpoint: {TokenEndpoint}";
        }
    }
}
