/*
 * Holds an optional LineByOption choice for step-by-step lines and serializes it to and from JSON
 * via Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/LineStepByStep", "LineStepByStepSettings")]
    internal class LineStepByStepSettings : Internal.IJsonable
    {
        public LineStepByStepSettings(LineByOption? lineByOption = null)
        {
            this.LineByOption = lineByOption;
        }

        /// <summary>
        /// Omitted from the output when null, so new LineStepByStepSettings().ToJson() yields {}
        /// and reading {} back leaves the option unset.
        /// </summary>
        [JsonProperty("lineByOption", NullValueHandling = NullValueHandling.Ignore)]
        public LineByOption? LineByOption { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static LineStepByStepSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LineStepByStepSettings>(json);
        }
    }
}
