/*
 * Keeps an optional line color string for a visual and maps it to and from JSON through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/LineColor", "LineColorSettings")]
    internal class LineColorSettings : Internal.IJsonable
    {
        public LineColorSettings(string color = null)
        {
            this.Color = color;
        }

        /// <summary>
        /// Stored and written as given, with no format check here; null omits the color key.
        /// </summary>
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static LineColorSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LineColorSettings>(json);
        }
    }
}
