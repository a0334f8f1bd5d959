using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.LiveApps.DataClasses.LiveAppsAPI
{
    /// <summary>
    /// The error that the authentication and login services answer with.
    /// </summary>
    internal sealed class LiveAppsConnectionError
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
