/*
 * Holds three optional zoom flags (show zoom, require Ctrl to zoom, auto zoom) as a JSON data
 * object. It is the base of ZoomCardSettings, whose JSON therefore carries these keys too.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Zoom", "ZoomCheckboxes")]
    internal class ZoomCheckboxes : IJsonable
    {
        /// <summary>
        /// Every flag defaults to null and is then omitted, so a flag the caller never sets is
        /// absent rather than false. For example, new ZoomCheckboxes(showZoom: true) gives
        /// {"showZoom":true}.
        /// </summary>
        public ZoomCheckboxes(bool? showZoom = null, bool? requireCtrlToZoom = null, bool? autoZoomActive = null)
        {
            ShowZoom = showZoom;
            RequireCtrlToZoom = requireCtrlToZoom;
            AutoZoomActive = autoZoomActive;
        }

        [JsonProperty("showZoom", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ShowZoom { get; set; }

        [JsonProperty("requireCtrlToZoom", NullValueHandling = NullValueHandling.Ignore)]
        public bool? RequireCtrlToZoom { get; set; }

        [JsonProperty("autoZoomActive", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AutoZoomActive { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ZoomCheckboxes FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ZoomCheckboxes>(json);
        }
    }
}
