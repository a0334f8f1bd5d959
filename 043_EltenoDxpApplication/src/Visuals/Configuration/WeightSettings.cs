/*
 * Carries a weight setting for a visualization type, together with min and max values, as a JSON
 * data object.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Weight", "WeightSettings")]
    internal class WeightSettings : IJsonable
    {
        /// <summary>
        /// min and max are always written, and weight only when given. new WeightSettings(type, 1,
        /// 10) therefore has no weight key, and nothing checks that weight lies in that range.
        /// </summary>
        public WeightSettings(VisualizationType visualizationType, int min, int max, int? weight = null)
        {
            VisualizationType = visualizationType;
            Min = min;
            Max = max;
            Weight = weight;
        }

        [JsonProperty("weight", NullValueHandling = NullValueHandling.Ignore)]
        public int? Weight { get; set; }

        [JsonProperty("visualizationType")]
        public VisualizationType VisualizationType { get; set; }

        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static WeightSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<WeightSettings>(json);
        }
    }
}
