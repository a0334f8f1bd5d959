using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
    /// <summary>
    /// The public client registration of an identity provider: the client id and secret, and where
    /// the authorization response is redirected.
    /// </summary>
    internal sealed class OAuth2PublicClientInfo
    {
        /// <summary>
        /// Constructs an instance, specifically to be used by the Json.net serializer.
        /// </summary>
        [JsonConstructor]
        public OAuth2PublicClientInfo(string id, string secret, string redirectUrl, List<int> redirectPorts)
        {
            // Id, secret and redirect URL are optional and may be null; missing ports give an
            // empty list.
            this.Id = id;
            this.Secret = secret;
            this.RedirectUrl = redirectUrl;
            this.RedirectPorts = (IReadOnlyList<int>)redirectPorts ?? new int[0];
        }

        /// <summary>
        /// Gets the optional client id.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the optional client secret.
        /// </summary>
        public string Secret { get; }

        /// <summary>
        /// Gets the optional redirect URL.
        /// </summary>
        public string RedirectUrl { get; }

        /// <summary>
        /// Gets the local ports the redirect may be received on; empty if none are given.
        /// </summary>
        public IReadOnlyList<int> RedirectPorts { get; }

        /// <summary>
        /// Converts this instance to a string suitable for human diagnostics. The secret is not shown.
        /// </summary>
        public override string ToString()
        {
            return $"id: {Id}, secret: {(string.IsNullOrEmpty(Secret) ? "no" : "yes")}, redirect url: {RedirectUrl}, redirect ports: {string.Join(",", RedirectPorts)}";
        }
    }
}
