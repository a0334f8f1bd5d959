using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.LiveApps.DataClasses.LiveAppsAPI
{
    /// <summary>
    /// A sandbox of a Live Apps organisation.
    /// </summary>
    internal sealed class LiveAppsSandboxInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the sandbox type, such as "Production".
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
