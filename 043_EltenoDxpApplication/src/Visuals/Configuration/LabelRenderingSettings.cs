/*
 * Holds a list of label rendering items plus an optional disabled flag, and converts to and from
 * JSON with Json.NET.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "LabelRenderingSettings")]
    internal class LabelRenderingSettings : IJsonable
    {
        public LabelRenderingSettings(LabelRenderingItem[] items, bool? isDisabled = null)
        {
            Items = items;
            IsDisabled = isDisabled;
        }

        /// <summary>
        /// Always written, even when null, because unlike isDisabled it has no
        /// NullValueHandling.Ignore; a null array therefore appears as "items":null.
        /// </summary>
        [JsonProperty("items")]
        public LabelRenderingItem[] Items { get; set; }

        [JsonProperty("isDisabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsDisabled { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static LabelRenderingSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LabelRenderingSettings>(json);
        }
    }
}
