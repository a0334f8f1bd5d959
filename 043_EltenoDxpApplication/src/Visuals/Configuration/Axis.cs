/*
 * Describes one chart axis as a JSON-serializable settings object. AxisSettings carries the axis
 * and visual identifiers, the axis kind, scale lists, and optional docking, per-scale and
 * label-rendering settings. ConfiguredScalesContainer groups IndividualConfiguredScale entries
 * under one merge key. Both classes round-trip through Newtonsoft.Json with default settings:
 * ToJson writes the public properties under their JsonProperty names, and FromJson rebuilds an
 * instance from such text. Properties marked NullValueHandling.Ignore drop out of the JSON when
 * null, while the rest are written even when null, so readers must accept null for those keys.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Defines settings for an axis. 
    /// This includes individual scale settings and axis docking settings.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "AxisSettings")]
    internal class AxisSettings : IJsonable
    {
        /// <summary>
        /// The class has no parameterless constructor, so Json.NET builds instances in FromJson
        /// through this constructor. It matches each parameter to the JSON property of the same
        /// name, case-insensitively, and sets any properties not covered afterwards through their
        /// setters. The six trailing parameters default to null, which keeps them out of the
        /// serialized output.
        /// </summary>
        public AxisSettings(IgnoreObjectValueType<Guid> axisId, IgnoreObjectValueType<Guid> visualId, IgnoreObject<string> visualizationType, IgnoreObjectValueType<bool> isTransposed, IgnoreObject<IExpression> expression,
                            XYZAxisType axisType, IgnoreObject<ScaleTypesList> scaleTypes, ConfiguredScale[] defaultScales, ConfiguredScalesContainer[] configuredScalesContainer,
                            ScaleAxisType? scaleAxisType = null, string[] changedScaleMergeKeys = null, AxisOperation? operation = null,
                            IndividualScaleSettings individualScaleSettings = null, ScaleDockSettings scaleDockSettings = null, LabelRenderingSettings labelRendering = null)
        {
            AxisId = axisId;
            VisualId = visualId;
            VisualizationType = visualizationType;
            IsTransposed = isTransposed;
            Expression = expression;
            AxisType = axisType;
            ScaleTypes = scaleTypes;
            DefaultScales = defaultScales;
            ConfiguredScalesContainer = configuredScalesContainer;
            ScaleAxisType = scaleAxisType;
            ChangedScaleMergeKeys = changedScaleMergeKeys;
            Operation = operation;
            IndividualScaleSettings = individualScaleSettings;
            ScaleDockSettings = scaleDockSettings;
            LabelRendering = labelRendering;
        }

        /// <summary>
        /// Important: An ID is not the same thing as a display name. The ID is often non-human readable and could be a long string, like "cf59ed08-7f2c-49dd-a062-0ba41f7819f3". 
        /// You shouldn't really show it to users, and even if you did, there isn't much to be gained from doing it.
        /// </summary>
        [JsonProperty("axisId")]
        public IgnoreObjectValueType<Guid> AxisId { get; set; }

        [JsonProperty("visualId")]
        public IgnoreObjectValueType<Guid> VisualId { get; set; }

        [JsonProperty("visualizationType")]
        public IgnoreObject<string> VisualizationType { get; set; }

        [JsonProperty("isTransposed")]
        public IgnoreObjectValueType<bool> IsTransposed { get; set; }

        [JsonProperty("expression")]
        public IgnoreObject<IExpression> Expression { get; set; }

        [JsonProperty("axisType")]
        public XYZAxisType AxisType { get; set; }

        [JsonProperty("scaleTypes")]
        public IgnoreObject<ScaleTypesList> ScaleTypes { get; set; }

        /// <summary>
        /// Not null-ignored, so a null array is written as "defaultScales":null, while an empty
        /// array is written as [].
        /// </summary>
        [JsonProperty("defaultScales")]
        public ConfiguredScale[] DefaultScales { get; set; }

        [JsonProperty("configuredScalesContainer")]
        public ConfiguredScalesContainer[] ConfiguredScalesContainer { get; set; }

        /// <summary>
        /// Nullable enum: when unset the key is absent from the JSON, and on FromJson a missing key
        /// leaves it null.
        /// </summary>
        [JsonProperty("scaleAxisType", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleAxisType? ScaleAxisType { get; set; }

        [JsonProperty("changedScaleMergeKeys", NullValueHandling = NullValueHandling.Ignore)]
        public string[] ChangedScaleMergeKeys { get; set; }

        /// <summary>
        /// Represents a possible change in axis settings.
        /// </summary>
        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public AxisOperation? Operation { get; set; }

        [JsonProperty("individualScaleSettings", NullValueHandling = NullValueHandling.Ignore)]
        public IndividualScaleSettings IndividualScaleSettings { get; set; }

        [JsonProperty("scaleDockSettings", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleDockSettings ScaleDockSettings { get; set; }

        [JsonProperty("labelRendering", NullValueHandling = NullValueHandling.Ignore)]
        public LabelRenderingSettings LabelRendering { get; set; }

        /// <summary>
        /// Uses Json.NET defaults, so no indentation is added and properties appear in declaration
        /// order, not constructor order.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns null for the JSON text null; a null argument makes Json.NET throw
        /// ArgumentNullException.
        /// </summary>
        public static AxisSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<AxisSettings>(json);
        }
    }

    /// <summary>
    /// Pairs one merge key with its scales; AxisSettings holds an array of these in its
    /// ConfiguredScalesContainer property.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ConfiguredScalesContainer")]
    internal class ConfiguredScalesContainer : IJsonable
    {
        public ConfiguredScalesContainer(string mergeKey, IndividualConfiguredScale[] configuredScales)
        {
            MergeKey = mergeKey;
            ConfiguredScales = configuredScales;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        /// <summary>
        /// Not null-ignored, so a missing array serializes as "configuredScales":null.
        /// </summary>
        [JsonProperty("configuredScales")]
        public IndividualConfiguredScale[] ConfiguredScales { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ConfiguredScalesContainer FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ConfiguredScalesContainer>(json);
        }
    }

}
