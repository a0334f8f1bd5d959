/*
 * Describes an icon size as a required minimum and maximum with an optional current value,
 * serialized to and from JSON via Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/IconSize", "IconSizeSettings")]
    internal class IconSizeSettings : Internal.IJsonable
    {
        /// <summary>
        /// Stores the three numbers as given, and nothing here compares Value with the bounds;
        /// MinValue and MaxValue are always written, Value only when set.
        /// </summary>
        public IconSizeSettings(double minValue, double maxValue, double? value = null)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.Value = value;
        }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public double? Value { get; set; }

        [JsonProperty("minValue")]
        public double MinValue { get; set; }

        [JsonProperty("maxValue")]
        public double MaxValue { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static IconSizeSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IconSizeSettings>(json);
        }
    }
}
