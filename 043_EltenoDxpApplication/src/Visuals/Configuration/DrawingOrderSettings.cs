/*
 * Carries an optional drawing-order expression and a reversal flag for a visual, serialized to and
 * from JSON through Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/DrawingOrder", "DrawingOrderSettings")]
    internal class DrawingOrderSettings : Internal.IJsonable
    {
        /// <summary>
        /// Each argument left null is dropped from the JSON, e.g. new
        /// DrawingOrderSettings(isReversed: true).ToJson() gives {"isReversed":true} with no
        /// expression key.
        /// </summary>
        public DrawingOrderSettings(string expression = null, bool? isReversed = null)
        {
            this.Expression = expression;
            this.IsReversed = isReversed;
        }

        [JsonProperty("expression", NullValueHandling = NullValueHandling.Ignore)]
        public string Expression { get; set; }

        [JsonProperty("isReversed", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsReversed { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static DrawingOrderSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DrawingOrderSettings>(json);
        }
    }
}
