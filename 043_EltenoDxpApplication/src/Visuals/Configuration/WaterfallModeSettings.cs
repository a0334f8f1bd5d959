/*
 * Holds an optional waterfall mode and an optional flag saying whether the color axis is
 * categorical, for JSON exchange with Json.NET.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/WaterfallMode", "WaterfallModeSettings")]
    internal class WaterfallModeSettings : IJsonable
    {
        public WaterfallModeSettings(WaterfallModeType? mode = null, bool? colorAxisIsCategorical = null)
        {
            Mode = mode;
            ColorAxisIsCategorical = colorAxisIsCategorical;
        }

        /// <summary>
        /// Both members are nullable and dropped when null, so the default constructor gives "{}".
        /// mode has no StringEnumConverter attribute here.
        /// </summary>
        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        public WaterfallModeType? Mode { get; set; }

        [JsonProperty("colorAxisIsCategorical", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ColorAxisIsCategorical { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static WaterfallModeSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<WaterfallModeSettings>(json);
        }
    }
}
