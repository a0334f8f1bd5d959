/*
 * Wraps one optional column-header visibility choice for a graphical table, read from and written
 * to JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/GraphicalTableHeader", "GraphicalTableHeaderSettings")]
    internal class GraphicalTableHeaderSettings : Internal.IJsonable
    {
        public GraphicalTableHeaderSettings(ColumnHeaderVisibility? visibility = null)
        {
            this.Visibility = visibility;
        }

        /// <summary>
        /// When unset, the visibility key is left out entirely, so new
        /// GraphicalTableHeaderSettings().ToJson() yields {}.
        /// </summary>
        [JsonProperty("visibility", NullValueHandling = NullValueHandling.Ignore)]
        public ColumnHeaderVisibility? Visibility { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static GraphicalTableHeaderSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<GraphicalTableHeaderSettings>(json);
        }
    }
}
