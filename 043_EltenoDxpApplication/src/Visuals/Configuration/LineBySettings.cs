/*
 * Holds an optional line-by expression and converts it to and from JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/LineBy", "LineBySettings")]
    internal class LineBySettings : Internal.IJsonable
    {
        public LineBySettings(string expression = null)
        {
            this.Expression = expression;
        }

        /// <summary>
        /// When null, the key is left out, so new LineBySettings().ToJson() gives {}.
        /// </summary>
        [JsonProperty("expression", NullValueHandling = NullValueHandling.Ignore)]
        public string Expression { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static LineBySettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LineBySettings>(json);
        }
    }
}
