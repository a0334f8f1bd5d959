using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elteno.Dxp.Framework.Login.OAuth2 {
    /// <summary>
    /// The response from a ListAuthenticationMethods request.
    /// Login service responses are camelCase, but the provider list has it's own object convention.
    /// </summary>
    internal sealed class ListProvidersResponse {
        /// <summary>
        /// The list of identity providers configured on the server.
        /// </summary>
        [JsonProperty("servers")]
        internal List<Provider> Providers { get; }

        /// <summary>
        /// Get-only properties cannot be set by the serializer, so this constructor is the only way
        /// the list gets filled; its parameter names map to "servers" through the attribute. A
        /// reply without "servers" leaves Providers null.
        /// </summary>
        [JsonConstructor]
        public ListProvidersResponse([JsonProperty("servers")] List<Provider> providers) {
            Providers = providers;
        }

        /// <summary>
        /// An identity provider for server side OAuth2 sign-on.
        /// </summary>
        internal sealed class Provider {
            /// <summary>
            /// The display title of the provider.
            /// </summary>
            [JsonProperty("display_name")]
            internal string DisplayName { get; }

            /// <summary>
            /// The server issuer URI. Used to select the provider on sign-in.
            /// </summary>
            [JsonProperty("issuer")]
            internal string Issuer { get; }

            /// <summary>
            /// Same pattern: each JSON key binds to a constructor parameter, since the properties
            /// have no setters. A missing key yields a null string.
            /// </summary>
            [JsonConstructor]
            public Provider([JsonProperty("display_name")] string displayName, [JsonProperty("issuer")] string issuer) {
                DisplayName = displayName;
                Issuer = issuer;
            }
        }
    }
}
