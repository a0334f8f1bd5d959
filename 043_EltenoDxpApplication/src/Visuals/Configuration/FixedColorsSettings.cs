/*
 * Holds two optional color strings, a default color and a color for empty values, as a JSON
 * settings object. Either one is left out of the JSON when null, so new FixedColorsSettings()
 * serializes to {} and FromJson restores absent keys as null.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Defines fixed colors that will override any category colors.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Coloring/FixedColors", "FixedColorsSettings")]
    internal class FixedColorsSettings : IJsonable
    {
        public FixedColorsSettings(string defaultColor = null, string emptyColor = null)
        {
            DefaultColor = defaultColor;
            EmptyColor = emptyColor;
        }

        /// <summary>
        /// Stored exactly as given; nothing here checks the format of the color string.
        /// </summary>
        [JsonProperty("defaultColor", NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultColor { get; set; }

        [JsonProperty("emptyColor", NullValueHandling = NullValueHandling.Ignore)]
        public string EmptyColor { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static FixedColorsSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<FixedColorsSettings>(json);
        }
    }

}
