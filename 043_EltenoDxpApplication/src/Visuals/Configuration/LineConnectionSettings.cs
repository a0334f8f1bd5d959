/*
 * Describes how connecting lines are drawn: required minimum and maximum widths plus optional
 * background, marker-color, color, width, default-width and arrow settings. The object round-trips
 * through Newtonsoft.Json, writing the two bounds always and each optional member only when set.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/LineConnection", "LineConnectionSettings")]
    internal class LineConnectionSettings : Internal.IJsonable
    {
        /// <summary>
        /// Only the two width bounds are positional; the six trailing arguments default to null.
        /// For example, new LineConnectionSettings(1, 10, width: 3) writes minimumWidth,
        /// maximumWidth and width only.
        /// </summary>
        public LineConnectionSettings(int minimumWidth, int maximumWidth, bool? isBackground = null, bool? useMarkerColor = null, string color = null, int? width = null, int? defaultWidth = null, bool? showArrows = null)
        {
            this.MinimumWidth = minimumWidth;
            this.MaximumWidth = maximumWidth;
            this.IsBackground = isBackground;
            this.UseMarkerColor = useMarkerColor;
            this.Color = color;
            this.Width = width;
            this.DefaultWidth = defaultWidth;
            this.ShowArrows = showArrows;
        }

        [JsonProperty("isBackground", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsBackground { get; set; }

        [JsonProperty("useMarkerColor", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UseMarkerColor { get; set; }

        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        /// <summary>
        /// Neither Width nor DefaultWidth is compared with MinimumWidth or MaximumWidth in this
        /// class; each is stored and written as given.
        /// </summary>
        [JsonProperty("width", NullValueHandling = NullValueHandling.Ignore)]
        public int? Width { get; set; }

        [JsonProperty("defaultWidth", NullValueHandling = NullValueHandling.Ignore)]
        public int? DefaultWidth { get; set; }

        [JsonProperty("minimumWidth")]
        public int MinimumWidth { get; set; }

        [JsonProperty("maximumWidth")]
        public int MaximumWidth { get; set; }

        [JsonProperty("showArrows", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ShowArrows { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static LineConnectionSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LineConnectionSettings>(json);
        }
    }
}
