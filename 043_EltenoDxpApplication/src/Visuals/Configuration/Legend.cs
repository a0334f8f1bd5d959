/*
 * Describes a legend. LegendSettings holds visibility, an optional position and value limit, and
 * two item arrays, one of AvailableLegendItem and one of VisibleLegendItem. VisibleLegendItem
 * extends an available item with a constant sync marker and an optional ExtraConfiguration of
 * display flags. All four classes round-trip through Newtonsoft.Json, so the JsonProperty names
 * form the wire format, and members marked NullValueHandling.Ignore disappear from the output when
 * null.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Legend", "LegendSettings")]
    internal class LegendSettings : Internal.IJsonable
    {
        /// <summary>
        /// isVisible and both arrays are required and always written, with null arrays written as
        /// null; position and maxNumberOfValues default to null and are then left out.
        /// </summary>
        public LegendSettings(bool isVisible, AvailableLegendItem[] availableLegendItems, VisibleLegendItem[] visibleLegendItems, LegendPosition? position = null, int? maxNumberOfValues = null)
        {
            this.IsVisible = isVisible;
            this.AvailableLegendItems = availableLegendItems;
            this.VisibleLegendItems = visibleLegendItems;
            this.Position = position;
            this.MaxNumberOfValues = maxNumberOfValues;
        }

        [JsonProperty("position", NullValueHandling = NullValueHandling.Ignore)]
        public LegendPosition? Position { get; set; }

        /// <summary>
        /// Nullable int, so leaving it unset omits the key, which differs from passing 0, written
        /// as "maxNumberOfValues":0.
        /// </summary>
        [JsonProperty("maxNumberOfValues", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxNumberOfValues { get; set; }

        [JsonProperty("isVisible")]
        public bool IsVisible { get; set; }

        [JsonProperty("availableLegendItems")]
        public AvailableLegendItem[] AvailableLegendItems { get; set; }

        [JsonProperty("visibleLegendItems")]
        public VisibleLegendItem[] VisibleLegendItems { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static LegendSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LegendSettings>(json);
        }
    }

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Legend", "AvailableLegendItem")]
    internal class AvailableLegendItem : Internal.IJsonable
    {
        public AvailableLegendItem(string title, string mergeKey, bool? isVisible = null)
        {
            this.Title = title;
            this.MergeKey = mergeKey;
            this.IsVisible = isVisible;
        }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("isVisible", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsVisible { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static AvailableLegendItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<AvailableLegendItem>(json);
        }
    }

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Legend", "VisibleLegendItem")]
    internal class VisibleLegendItem : AvailableLegendItem, Internal.IJsonable
    {
        /// <summary>
        /// Hands title, mergeKey and isVisible to the AvailableLegendItem constructor before
        /// storing extraConfiguration. The parameter order differs from the base constructor, with
        /// extraConfiguration ahead of isVisible.
        /// </summary>
        public VisibleLegendItem(string title, string mergeKey, ExtraConfiguration extraConfiguration = null, bool? isVisible = null)
        : base(title, mergeKey, isVisible)
        {
            this.ExtraConfiguration = extraConfiguration;
        }

        /// <summary>
        /// A get-only constant, written as the string "true" on every visible item and ignored on
        /// read, since it has no setter.
        /// </summary>
        [JsonProperty("shouldSyncWhenItemMissing")]
        public string ShouldSyncWhenItemMissing => "true";

        [JsonProperty("extraConfiguration", NullValueHandling = NullValueHandling.Ignore)]
        public ExtraConfiguration ExtraConfiguration { get; set; }

        /// <summary>
        /// Because the class re-lists Internal.IJsonable, interface calls land on this hiding
        /// method; the JSON covers the base fields plus shouldSyncWhenItemMissing and
        /// extraConfiguration.
        /// </summary>
        public new string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Use this rather than AvailableLegendItem.FromJson to get a VisibleLegendItem; the base
        /// version would discard extraConfiguration.
        /// </summary>
        public new static VisibleLegendItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<VisibleLegendItem>(json);
        }
    }

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Legend", "ExtraConfiguration")]
    internal class ExtraConfiguration : Internal.IJsonable
    {
        public ExtraConfiguration(bool? showTitle = null, bool? showAxisSelector = null, bool? showValuesHorizontally = null)
        {
            this.ShowTitle = showTitle;
            this.ShowAxisSelector = showAxisSelector;
            this.ShowValuesHorizontally = showValuesHorizontally;
        }

        /// <summary>
        /// All three flags are optional, so new ExtraConfiguration(showTitle: true).ToJson() gives
        /// {"showTitle":true}.
        /// </summary>
        [JsonProperty("showTitle", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ShowTitle { get; set; }

        [JsonProperty("showAxisSelector", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ShowAxisSelector { get; set; }

        [JsonProperty("showValuesHorizontally", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ShowValuesHorizontally { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static ExtraConfiguration FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ExtraConfiguration>(json);
        }
    }
}
