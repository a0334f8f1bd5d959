/*
 * Describes a configured axis scale as a JSON data object. It extends the scale identity (merge
 * key, display name, color, indeterminate flag) with a formatting key, scale settings, label
 * visibility, position, range and formatting. IndividualConfiguredScale adds a fixed
 * shouldSyncWhenItemMissing flag and its own FromJson, so callers get the derived type back. Both
 * types serialize through Json.NET, and optional parts left null are dropped from the output.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ConfiguredScale")]
    internal class ConfiguredScale : ScaleIdentifier, IJsonable
    {
        /// <summary>
        /// The four identity arguments go straight to the ScaleIdentifier constructor and the other
        /// six are stored here. The optional ones default to null, so they vanish from the JSON
        /// unless given.
        /// </summary>
        public ConfiguredScale(
            AxisFormattingKey formattingKey,
            IScaleSettings scaleSettings,
            string mergeKey,
            string displayName,
            LabelVisibilitySettings labelVisibility = null,
            ScalePositionState scalePosition = null,
            ScaleRangeSettings scaleRange = null,
            AxisFormattingSettings formatting = null,
            string color = null,
            bool? isIndeterminate = null
        ) : base(mergeKey, displayName, color, isIndeterminate)
        {
            FormattingKey = formattingKey;
            ScaleSettings = scaleSettings;
            LabelVisibility = labelVisibility;
            ScalePosition = scalePosition;
            ScaleRange = scaleRange;
            Formatting = formatting;
        }

        [JsonProperty("formattingKey")]
        public AxisFormattingKey FormattingKey { get; set; }

        [JsonProperty("labelVisibility", NullValueHandling = NullValueHandling.Ignore)]
        public LabelVisibilitySettings LabelVisibility { get; set; }

        /// <summary>
        /// This property has no NullValueHandling, so a null scaleSettings is still written, as
        /// "scaleSettings":null, unlike the optional sections around it.
        /// </summary>
        [JsonProperty("scaleSettings")]
        public IScaleSettings ScaleSettings { get; set; }

        [JsonProperty("scalePosition", NullValueHandling = NullValueHandling.Ignore)]
        public ScalePositionState ScalePosition { get; set; }

        [JsonProperty("scaleRange", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleRangeSettings ScaleRange { get; set; }

        [JsonProperty("formatting", NullValueHandling = NullValueHandling.Ignore)]
        public AxisFormattingSettings Formatting { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ConfiguredScale FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ConfiguredScale>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "IndividualConfiguredScale")]
    internal class IndividualConfiguredScale : ConfiguredScale, IJsonable
    {
        public IndividualConfiguredScale(
            AxisFormattingKey formattingKey,
            IScaleSettings scaleSettings,
            string mergeKey,
            string displayName,
            LabelVisibilitySettings labelVisibility = null,
            ScalePositionState scalePosition = null,
            ScaleRangeSettings scaleRange = null,
            AxisFormattingSettings formatting = null,
            string color = null,
            bool? isIndeterminate = null
        ) : base(
            formattingKey,
            scaleSettings,
            mergeKey,
            displayName,
            labelVisibility,
            scalePosition,
            scaleRange,
            formatting,
            color,
            isIndeterminate
        ){}

        /// <summary>
        /// Get-only and fixed: it always serializes as the string "true", not a JSON boolean, and
        /// whatever a parsed document holds for this key cannot change it.
        /// </summary>
        [JsonProperty("shouldSyncWhenItemMissing")]
        public string ShouldSyncWhenItemMissing => "true";

        public new string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Needed because the inherited static FromJson would build a plain ConfiguredScale; this
        /// one asks Json.NET for the derived type.
        /// </summary>
        public static new IndividualConfiguredScale FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IndividualConfiguredScale>(json);
        }
    }
}
