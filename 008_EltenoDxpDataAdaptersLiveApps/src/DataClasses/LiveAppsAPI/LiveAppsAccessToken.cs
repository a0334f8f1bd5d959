using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.LiveApps.DataClasses.LiveAppsAPI
{
    /// <summary>
    /// The token that the authentication service grants.
    /// </summary>
    internal sealed class LiveAppsAccessToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
