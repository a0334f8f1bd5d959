using System;
using System.Collections.Generic;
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

        /// <summary>
        /// Gets or sets the token the Elteno Server keeps for the user, as its token endpoints
        /// (get by id, add a consented resource) return it.
        /// </summary>
        [JsonProperty("token")]
        public AuthenticationToken Token { get; set; }

        /// <summary>
        /// A token kept by the Elteno Server: who issued it, for what scope and resources, and
        /// until when it is valid.
        /// </summary>
        internal sealed class AuthenticationToken
        {
            /// <summary>
            /// Gets or sets the protocol of the token, e.g. "OAuth2".
            /// </summary>
            [JsonProperty("protocol")]
            public string Protocol { get; set; }

            /// <summary>
            /// Gets or sets the issuer, an absolute URI.
            /// </summary>
            [JsonProperty("issuer")]
            public string Issuer { get; set; }

            /// <summary>
            /// Gets or sets the server's id of the token.
            /// </summary>
            [JsonProperty("id")]
            public string Id { get; set; }

            /// <summary>
            /// Gets or sets the access token.
            /// </summary>
            [JsonProperty("token")]
            public string Token { get; set; }

            /// <summary>
            /// Gets or sets the scope of the token, space separated.
            /// </summary>
            [JsonProperty("scope")]
            public string Scope { get; set; }

            /// <summary>
            /// Gets or sets the resources the token is for.
            /// </summary>
            [JsonProperty("resources")]
            public List<string> Resources { get; set; } = new List<string>();

            /// <summary>
            /// Gets or sets the resources the user has consented to.
            /// </summary>
            [JsonProperty("consentedResources")]
            public HashSet<string> ConsentedResources { get; set; } = new HashSet<string>();

            /// <summary>
            /// Gets or sets when the token stops being valid (UTC), if known.
            /// </summary>
            [JsonProperty("validUntilUtc")]
            public DateTime? ValidUntilUtc { get; set; }
        }
    }
}
