/*
 * Models gridline options as a GridlineSettings list of Gridline entries. Each entry is keyed by a
 * GridlineType merge key and carries a transposed marker plus optional checked and disabled flags.
 * Both classes round-trip through Newtonsoft.Json, and GridlineSettings writes its entries inline
 * as the items array.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Gridlines", "Gridline")]
    internal class Gridline : Internal.IJsonable
    {
        public Gridline(GridlineType mergeKey, IgnoreObjectValueType<bool> isTransposed, bool? isChecked = null, bool? isDisabled = null)
        {
            this.MergeKey = mergeKey;
            this.IsTransposed = isTransposed;
            this.IsChecked = isChecked;
            this.IsDisabled = isDisabled;
        }

        [JsonProperty("mergeKey")]
        public GridlineType MergeKey { get; set; }

        [JsonProperty("isChecked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsChecked { get; set; }

        /// <summary>
        /// Has no NullValueHandling, so a null here is written as "isTransposed":null instead of
        /// being left out, unlike isChecked and isDisabled.
        /// </summary>
        [JsonProperty("isTransposed")]
        public IgnoreObjectValueType<bool> IsTransposed { get; set; }

        [JsonProperty("isDisabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsDisabled { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static Gridline FromJson(string json)
        {
            return JsonConvert.DeserializeObject<Gridline>(json);
        }
    }

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Gridlines", "GridlineSettings")]
    internal class GridlineSettings : Internal.IJsonable
    {
        public GridlineSettings(Gridline[] items)
        {
            this.Items = items;
        }

        /// <summary>
        /// Always written: a null array becomes "items":null and an empty one becomes [].
        /// </summary>
        [JsonProperty("items")]
        public Gridline[] Items { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static GridlineSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<GridlineSettings>(json);
        }
    }
}
