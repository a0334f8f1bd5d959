using Newtonsoft.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Configuration;


namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Defines settings for ScaleRange
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleRange", "ScaleRangeSettings")]
    internal class ScaleRangeSettings : IJsonable
    {
        /// <summary>
        /// All four parts are always written; any that are null are sent as explicit nulls.
        /// </summary>
        public ScaleRangeSettings(ScaleRangeInput min, ScaleRangeInput max, RangeButton rangeButton, CheckboxState includeOrigin)
        {
            Min = min;
            Max = max;
            RangeButton = rangeButton;
            IncludeOrigin = includeOrigin;
        }

        [JsonProperty("min")]
        public ScaleRangeInput Min { get; set; }

        [JsonProperty("max")]
        public ScaleRangeInput Max { get; set; }

        [JsonProperty("rangeButton")]
        public RangeButton RangeButton { get; set; }

        [JsonProperty("includeOrigin")]
        public CheckboxState IncludeOrigin { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ScaleRangeSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ScaleRangeSettings>(json);
        }
    }

    /// <summary>
    /// Defines a button used to apply scale range.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleRange", "RangeButton")]
    internal class RangeButton : IJsonable
    {
        /// <summary>
        /// HasBeenClicked is a plain bool, so it is always written and reads back as false when
        /// missing.
        /// </summary>
        public RangeButton(IgnoreObjectValueType<bool> isEnabled, bool hasBeenClicked)
        {
            IsEnabled = isEnabled;
            HasBeenClicked = hasBeenClicked;
        }

        [JsonProperty("isEnabled")]
        public IgnoreObjectValueType<bool> IsEnabled { get; set; }

        [JsonProperty("hasBeenClicked")]
        public bool HasBeenClicked { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RangeButton FromJson(string json)
        {
            return JsonConvert.DeserializeObject<RangeButton>(json);
        }
    }

    /// <summary>
    /// Configures a scale range input. This is used as a convenience class to bind the scales description property to.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleRange", "ScaleRangeInput")]
    internal class ScaleRangeInput : IJsonable
    {
        /// <summary>
        /// Only IsEnabled is required; the text and validation error are dropped from the JSON when
        /// null.
        /// </summary>
        public ScaleRangeInput(IgnoreObjectValueType<bool> isEnabled, string text = null, string validationError = null)
        {
            IsEnabled = isEnabled;
            Text = text;
            ValidationError = validationError;
        }

        /// <summary>
        /// Text for the ScaleRangeInput
        /// </summary>
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        /// <summary>
        /// Whether the ScaleRangeInput is enabled or disabled
        /// </summary>
        [JsonProperty("isEnabled")]
        public IgnoreObjectValueType<bool> IsEnabled { get; set; }

        /// <summary>
        /// The validation error for the property. It will be null or empty if there is no error.
        /// </summary>
        [JsonProperty("validationError", NullValueHandling = NullValueHandling.Ignore)]
        public string ValidationError { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ScaleRangeInput FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ScaleRangeInput>(json);
        }
    }


}
