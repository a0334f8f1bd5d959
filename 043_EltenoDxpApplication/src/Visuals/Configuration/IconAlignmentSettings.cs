/*
 * Keeps an optional icon text alignment for a visual and serializes it to and from JSON through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/IconAlignment", "IconAlignmentSettings")]
    internal class IconAlignmentSettings : Internal.IJsonable
    {
        public IconAlignmentSettings(IconTextAlignment? alignment = null)
        {
            this.Alignment = alignment;
        }

        /// <summary>
        /// Left out of the JSON when null, so only an alignment that was actually chosen reaches
        /// the output.
        /// </summary>
        [JsonProperty("alignment", NullValueHandling = NullValueHandling.Ignore)]
        public IconTextAlignment? Alignment { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static IconAlignmentSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IconAlignmentSettings>(json);
        }
    }
}
