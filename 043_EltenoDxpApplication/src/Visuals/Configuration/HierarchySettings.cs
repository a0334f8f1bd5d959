/*
 * Holds an optional hierarchy expression for a visual and moves it to and from JSON with
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Hierarchy", "HierarchySettings")]
    internal class HierarchySettings : Internal.IJsonable
    {
        public HierarchySettings(string expression = null)
        {
            this.Expression = expression;
        }

        /// <summary>
        /// A null expression drops the key, so the default instance serializes to {}.
        /// </summary>
        [JsonProperty("expression", NullValueHandling = NullValueHandling.Ignore)]
        public string Expression { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static HierarchySettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<HierarchySettings>(json);
        }
    }
}
