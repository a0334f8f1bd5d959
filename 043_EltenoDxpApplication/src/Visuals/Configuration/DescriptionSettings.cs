/*
 * Holds a visual's description text and visibility flag and maps them to and from JSON with
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Description", "DescriptionSettings")]
    internal class DescriptionSettings : Internal.IJsonable
    {
        public DescriptionSettings(string value = null, bool? visible = null)
        {
            this.Value = value;
            this.Visible = visible;
        }

        /// <summary>
        /// Both keys are omitted when null, so new DescriptionSettings().ToJson() gives {} and new
        /// DescriptionSettings("Sales") gives {"value":"Sales"}.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }

        [JsonProperty("visible", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Visible { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static DescriptionSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DescriptionSettings>(json);
        }

    }
}
