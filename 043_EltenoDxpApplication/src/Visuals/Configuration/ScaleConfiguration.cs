/*
 * Holds the JSON state of an axis scale menu. CheckboxState pairs an enabled flag with an optional
 * checked flag, and IScaleSettings groups three such checkboxes for log, reversed and relative
 * scale. LabelVisibilitySettings combines a label checkbox with a LabelOrientationState and a
 * MaximumNumberLabelsSettings range. Each class round-trips through ToJson and FromJson with
 * Newtonsoft.Json defaults, rebuilding itself through its parameterized constructor. Most members
 * are marked NullValueHandling.Ignore, so unset options vanish from the JSON instead of appearing
 * as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Defines the checked and enable states of different checkboxes.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleConfiguration", "CheckboxState")]
    internal class CheckboxState : IJsonable
    {
        /// <summary>
        /// isEnabled is required and always written, even when null; isChecked is tri-state, and
        /// null leaves its key out.
        /// </summary>
        public CheckboxState(IgnoreObjectValueType<bool> isEnabled, bool? isChecked = null)
        {
            IsEnabled = isEnabled;
            IsChecked = isChecked;
        }

        [JsonProperty("isEnabled")]
        public IgnoreObjectValueType<bool> IsEnabled { get; set; }

        [JsonProperty("isChecked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsChecked { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static CheckboxState FromJson(string json)
        {
            return JsonConvert.DeserializeObject<CheckboxState>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleConfiguration", "IScaleSettings")]
    internal class IScaleSettings : IJsonable
    {
        /// <summary>
        /// All three checkboxes are optional, so new IScaleSettings() serializes to {} and a
        /// missing key reads back as null.
        /// </summary>
        public IScaleSettings(CheckboxState logScale = null, CheckboxState reverseScale = null, CheckboxState useRelativeScale = null)
        {
            LogScale = logScale;
            ReverseScale = reverseScale;
            UseRelativeScale = useRelativeScale;
        }

        [JsonProperty("logScale", NullValueHandling = NullValueHandling.Ignore)]
        public CheckboxState LogScale { get; set; }

        [JsonProperty("reverseScale", NullValueHandling = NullValueHandling.Ignore)]
        public CheckboxState ReverseScale { get; set; }

        [JsonProperty("useRelativeScale", NullValueHandling = NullValueHandling.Ignore)]
        public CheckboxState UseRelativeScale { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static IScaleSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IScaleSettings>(json);
        }
    }

    /// <summary>
    /// Defines whether labels should be displayed and at what orientation.
    /// </summary>
	[TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleConfiguration", "LabelVisibilitySettings")]
    internal class LabelVisibilitySettings : IJsonable
    {
        /// <summary>
        /// Each part is optional and dropped when null. For example, setting only
        /// isLabelCheckboxChecked to true gives {"isLabelCheckboxChecked":true}.
        /// </summary>
        public LabelVisibilitySettings(bool? isLabelCheckboxChecked = null, LabelOrientationState labelOrientation = null, MaximumNumberLabelsSettings maximumNumberLabels = null)
        {
            IsLabelCheckboxChecked = isLabelCheckboxChecked;
            LabelOrientation = labelOrientation;
            MaximumNumberLabels = maximumNumberLabels;
        }

        [JsonProperty("isLabelCheckboxChecked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsLabelCheckboxChecked { get; set; }

        [JsonProperty("labelOrientation", NullValueHandling = NullValueHandling.Ignore)]
        public LabelOrientationState LabelOrientation { get; set; }

        [JsonProperty("maximumNumberLabels", NullValueHandling = NullValueHandling.Ignore)]
        public MaximumNumberLabelsSettings MaximumNumberLabels { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static LabelVisibilitySettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LabelVisibilitySettings>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleConfiguration", "LabelOrientationState")]
    internal class LabelOrientationState : IJsonable
    {
        /// <summary>
        /// Both parameters default to null, so unlike in CheckboxState the enabled flag here can be
        /// left out of the JSON.
        /// </summary>
        public LabelOrientationState(LabelOrientation? orientation = null, IgnoreObjectValueType<bool> isEnabled = null)
        {
            Orientation = orientation;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// StringEnumConverter writes the orientation by its enum member name instead of its number
        /// and accepts the name on reading, so renaming a LabelOrientation member changes the JSON.
        /// </summary>
        [JsonProperty("orientation", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public LabelOrientation? Orientation { get; set; }

        [JsonProperty("isEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public IgnoreObjectValueType<bool> IsEnabled { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static LabelOrientationState FromJson(string json)
        {
            return JsonConvert.DeserializeObject<LabelOrientationState>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleConfiguration", "MaximumNumberLabelsSettings")]
    internal class MaximumNumberLabelsSettings : IJsonable
    {
        /// <summary>
        /// min and max are always written, while isEnabled, isChecked and value drop out when null.
        /// Nothing here checks that min &lt;= value &lt;= max, so new
        /// MaximumNumberLabelsSettings(1, 10, value: 20) keeps 20 as given.
        /// </summary>
        public MaximumNumberLabelsSettings(int min, int max, IgnoreObjectValueType<bool> isEnabled = null, bool? isChecked = null, int? value = null)
        {
            Min = min;
            Max = max;
            IsEnabled = isEnabled;
            IsChecked = isChecked;
            Value = value;
        }

        [JsonProperty("isEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public IgnoreObjectValueType<bool> IsEnabled { get; set; }

        [JsonProperty("isChecked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsChecked { get; set; }

        /// <summary>
        /// An int? rather than an int, so an unset count stays distinguishable from zero.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public int? Value { get; set; }

        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns null for the JSON text null; a missing min or max key comes back as 0, the
        /// default for int.
        /// </summary>
        public static MaximumNumberLabelsSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<MaximumNumberLabelsSettings>(json);
        }
    }

}
