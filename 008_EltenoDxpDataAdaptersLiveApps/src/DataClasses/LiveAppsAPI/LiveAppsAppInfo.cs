using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.LiveApps.DataClasses.LiveAppsAPI
{
    /// <summary>
    /// A Live Apps application, one record of the case types list.
    /// </summary>
    internal sealed class LiveAppsAppInfo
    {
        [JsonProperty("applicationId")]
        public string ApplicationId { get; set; }
    }
}
