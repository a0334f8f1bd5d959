/*
 * Lists zoom sliders for JSON exchange. ZoomSettings wraps an array of ZoomSlider entries, each
 * naming its axis through an AxisType merge key and carrying an optional enabled flag.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/ZoomSlider", "ZoomSlider")]
    internal class ZoomSlider : IJsonable
    {
        public ZoomSlider(AxisType mergeKey, bool? isEnabled = null)
        {
            MergeKey = mergeKey;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Unlike the string merge keys in sibling types, this one is typed AxisType and has no
        /// StringEnumConverter attribute.
        /// </summary>
        [JsonProperty("mergeKey")]
        public AxisType MergeKey { get; set; }

        /// <summary>
        /// Dropped when null, so a slider with no enabled state carries only its merge key.
        /// </summary>
        [JsonProperty("isEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsEnabled { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ZoomSlider FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ZoomSlider>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/ZoomSlider", "ZoomSettings")]
    internal class ZoomSettings : IJsonable
    {
        public ZoomSettings(ZoomSlider[] items)
        {
            Items = items;
        }

        /// <summary>
        /// Written as null, not omitted, when no array is given.
        /// </summary>
        [JsonProperty("items")]
        public ZoomSlider[] Items { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ZoomSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ZoomSettings>(json);
        }
    }
}
