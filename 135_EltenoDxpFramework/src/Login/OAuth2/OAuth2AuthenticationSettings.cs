using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>
	/// Settings to use during login.
	/// </summary>
    internal sealed class OAuth2AuthenticationSettings
	{
		/// <summary>
		/// Gets the scope. 
		/// </summary>
        public string Scope { get; }

        /// <summary>
        /// Gets whether the resource is used.
        /// </summary>
        public bool UseResource { get; }

        /// <summary>
        /// Gets the resource (if used).
        /// </summary>
        public string Resource { get; }

		/// <summary>
		/// Gets the client id.
		/// </summary>
        public string ClientId { get; }

		/// <summary>
		/// Gets the client secret (if used).
		/// </summary>
        public string ClientSecret { get; }

		/// <summary>
		/// Gets the authorization endpoint.
		/// </summary>
        public string AuthorizationEndpoint { get; }
		
		/// <summary>
		/// Gets the token endpoint.
		/// </summary>
        public string TokenEndpoint { get; }

        /// <summary>
        /// Gets the name of the supported Token Endpoint authentication mechanism.
        /// </summary>
        public string TokenEndpointAuthMethod { get; }

        /// <summary>
        /// Gets whether to use refresh tokens.
        /// </summary>
        public bool UseRefreshTokens { get; }

        /// <summary>
        /// Gets the redirect URI.
        /// </summary>
        public string RedirectUri { get; }

        /// <summary>
        /// Initializes the authentication settings when using an Authorization Server.
        /// </summary>
        /// <param name="scope">The OAuth2 scope.</param>
        /// <param name="useResource">Whether to use resources.</param>
        /// <param name="resource">The OAuth2 resource.</param>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientSecret">The client secret.</param>
        /// <param name="authorizationEndpoint">The authorization endpoint.</param>
        /// <param name="tokenEndpoint">The token endpoint.</param>
        /// <param name="tokenEndpointAuthMethod">The name of the supported Token Endpoint authentication mechanism.</param>
        /// <param name="redirectUri">The redirect URI.</param>
        /// <param name="useRefreshTokens">Whether to use refresh tokens.</param>
        public OAuth2AuthenticationSettings(string scope, bool useResource, string resource, string clientId, string clientSecret, string authorizationEndpoint, string tokenEndpoint, string tokenEndpointAuthMethod, string redirectUri, bool useRefreshTokens = true)
		{
			// Every value is stored exactly as passed; nothing here checks that endpoints are well
			// formed or that the client id is present.
			this.Scope = scope;
			this.UseResource = useResource;
			// Resource is kept even when UseResource is false, so readers should check UseResource
			// before sending it.
			this.Resource = resource;
			this.ClientId = clientId;
			// ClientSecret may be null for a public client; the settings do not enforce any link
			// between it and the authentication method.
			this.ClientSecret = clientSecret;
			this.AuthorizationEndpoint = authorizationEndpoint;
			this.TokenEndpoint = tokenEndpoint;
			this.TokenEndpointAuthMethod = tokenEndpointAuthMethod;
			this.RedirectUri = redirectUri;
			// Refresh tokens default to enabled unless a caller passes false explicitly.
			this.UseRefreshTokens = useRefreshTokens;
		}
	}
}
