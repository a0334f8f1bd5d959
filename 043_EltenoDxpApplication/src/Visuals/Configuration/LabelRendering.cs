/*
 * Models a label-rendering menu as nested JSON objects. A LabelRenderingItem holds
 * LabelRenderingDropdownItem entries; each entry carries a LabelSize slider range and an
 * ImageFromUrlDialogSettings, which in turn lists AllowedUrl entries. Calling ToJson on the outer
 * item writes the whole tree in one pass, and FromJson rebuilds the nested objects through their
 * constructors, since none of these classes has a parameterless one. Properties without
 * NullValueHandling.Ignore, such as the dropdown array, the slider and the dialog settings, are
 * written as null when unset rather than omitted.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Configuration;


namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/LabelRendering", "LabelRenderingItem")]
    internal class LabelRenderingItem : IJsonable
    {
        /// <summary>
        /// Nothing here checks that value matches the value or merge key of any dropdown entry.
        /// </summary>
        public LabelRenderingItem(string mergeKey, string value, LabelRenderingDropdownItem[] dropDownItems)
        {
            MergeKey = mergeKey;
            Value = value;
            DropDownItems = dropDownItems;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Written as "dropDownItems":null when null; an empty array gives [].
        /// </summary>
        [JsonProperty("dropDownItems")]
        public LabelRenderingDropdownItem[] DropDownItems { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static LabelRenderingItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LabelRenderingItem>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/LabelRendering", "ImageFromUrlDialogSettings")]
    internal class ImageFromUrlDialogSettings : IJsonable
    {
        /// <summary>
        /// selectedColumn and allowedUrls are positional parameters but may still be null. url and
        /// isOkBtnVisible are omitted from the JSON when null.
        /// </summary>
        public ImageFromUrlDialogSettings(string selectedColumn, AllowedUrl[] allowedUrls, string url = null, bool? isOkBtnVisible = null)
        {
            SelectedColumn = selectedColumn;
            AllowedUrls = allowedUrls;
            Url = url;
            IsOkBtnVisible = isOkBtnVisible;
        }

        [JsonProperty("selectedColumn")]
        public string SelectedColumn { get; set; }

        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }

        /// <summary>
        /// Not null-ignored, so a null list is written as "allowedUrls":null.
        /// </summary>
        [JsonProperty("allowedUrls")]
        public AllowedUrl[] AllowedUrls { get; set; }

        [JsonProperty("isOkBtnVisible", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsOkBtnVisible { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ImageFromUrlDialogSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ImageFromUrlDialogSettings>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/LabelRendering", "AllowedUrl")]
    internal class AllowedUrl : IJsonable
    {
        /// <summary>
        /// value is optional; a null value leaves only "mergeKey" in the JSON.
        /// </summary>
        public AllowedUrl(string mergeKey, string value = null)
        {
            MergeKey = mergeKey;
            Value = value;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AllowedUrl FromJson(string json)
        {
            return JsonConvert.DeserializeObject<AllowedUrl>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/LabelRendering", "LabelSize")]
    internal class LabelSize : IJsonable
    {
        /// <summary>
        /// Nothing checks that min &lt;= value &lt;= max or that min &lt;= max. For example, new
        /// LabelSize(8, 24) serializes as {"min":8.0,"max":24.0} with no value key, and new
        /// LabelSize(8, 24, 30) keeps 30 as given.
        /// </summary>
        public LabelSize(double min, double max, double? value = null)
        {
            Min = min;
            Max = max;
            Value = value;
        }

        [JsonProperty("min")]
        public double Min { get; set; }

        [JsonProperty("max")]
        public double Max { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public double? Value { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static LabelSize FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LabelSize>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/LabelRendering", "LabelRenderingDropdownItem")]
    internal class LabelRenderingDropdownItem : IJsonable
    {
        /// <summary>
        /// isImageFromUrl is a plain bool, so it is always written, false included; only isChecked
        /// is optional and dropped when null.
        /// </summary>
        public LabelRenderingDropdownItem(string mergeKey, string value, LabelSize labelSizeSlider, ImageFromUrlDialogSettings dialogSettings,
                                          bool isImageFromUrl, bool? isChecked = null)
        {
            MergeKey = mergeKey;
            Value = value;
            LabelSizeSlider = labelSizeSlider;
            DialogSettings = dialogSettings;
            IsImageFromUrl = isImageFromUrl;
            IsChecked = isChecked;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("isChecked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsChecked { get; set; }

        /// <summary>
        /// labelSizeSlider and dialogSettings are written as null when unset, so readers see both
        /// keys on every dropdown item.
        /// </summary>
        [JsonProperty("labelSizeSlider")]
        public LabelSize LabelSizeSlider { get; set; }

        [JsonProperty("dialogSettings")]
        public ImageFromUrlDialogSettings DialogSettings { get; set; }

        [JsonProperty("isImageFromUrl")]
        public bool IsImageFromUrl { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static LabelRenderingDropdownItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LabelRenderingDropdownItem>(json);
        }
    }

}
