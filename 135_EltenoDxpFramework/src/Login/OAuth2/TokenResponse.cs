using Newtonsoft.Json;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
    /// <summary>
    /// A token response from the Elteno Server's token endpoints, read from its JSON body.
    /// </summary>
    internal sealed class TokenResponse
    {
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the token type, e.g. "Bearer".
        /// </summary>
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Gets or sets the lifetime of the access token in seconds, if given.
        /// </summary>
        [JsonProperty("expires_in")]
        public int? ExpiresIn { get; set; }

        /// <summary>
        /// Gets or sets the scope of the access token.
        /// </summary>
        [JsonProperty("scope")]
        public string Scope { get; set; }
    }
}
