/*
 * Holds the single "oidc-host" value read from a JSON response, bound by Newtonsoft.Json through
 * the constructor.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class TibcoOAuth2EndpointResponse
    {
        public TibcoOAuth2EndpointResponse(
            [JsonProperty("oidc-host")] string oAuth2Host)
        {
            OAuth2Host = oAuth2Host;
        }

        public string OAuth2Host { get; }
    }
}
