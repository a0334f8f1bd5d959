/*
 * Describes the zoom options card for map layers. It extends ZoomCheckboxes with the available map
 * layers and the currently chosen ones, each a ZoomMapLayer with a title, merge key, icon and
 * optional visibility and auto-zoom flags. The constructor passes the three checkbox flags to the
 * base, and ToJson writes base and derived properties together.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Zoom", "ZoomCardSettings")]
    internal class ZoomCardSettings : ZoomCheckboxes, IJsonable
    {
        public ZoomCardSettings(
            ZoomMapLayer[] availableMapLayers,
            ZoomMapLayer[] currentMapLayers,
            bool? showZoom = null,
            bool? requireCtrlToZoom = null,
            bool? autoZoomActive = null) : base(showZoom, requireCtrlToZoom, autoZoomActive)
        {
            AvailableMapLayers = availableMapLayers;
            CurrentMapLayers = currentMapLayers;
        }

        /// <summary>
        /// Both layer arrays are written even when null.
        /// </summary>
        [JsonProperty("availableMapLayers")]
        public ZoomMapLayer[] AvailableMapLayers { get; set; }

        [JsonProperty("currentMapLayers")]
        public ZoomMapLayer[] CurrentMapLayers { get; set; }

        /// <summary>
        /// Declared again here, hiding the base ToJson. Because SerializeObject uses the runtime
        /// type, both methods produce the same text for this object, but FromJson below is needed
        /// to get a ZoomCardSettings back.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ZoomCardSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ZoomCardSettings>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Zoom", "ZoomMapLayer")]
    internal class ZoomMapLayer : IJsonable
    {
        public ZoomMapLayer(string title, string mergeKey, IconIdentifier icon, bool? isVisible = null, bool? autoZoomOnLayer = null)
        {
            Title = title;
            MergeKey = mergeKey;
            Icon = icon;
            IsVisible = isVisible;
            AutoZoomOnLayer = autoZoomOnLayer;
        }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("icon")]
        public IconIdentifier Icon { get; set; }

        /// <summary>
        /// isVisible and autoZoomOnLayer are the only optional layer fields, and they are dropped
        /// when null.
        /// </summary>
        [JsonProperty("isVisible", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsVisible { get; set; }

        [JsonProperty("autoZoomOnLayer", NullValueHandling = NullValueHandling.Ignore)]
        public bool? AutoZoomOnLayer { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ZoomMapLayer FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ZoomMapLayer>(json);
        }
    }
}
