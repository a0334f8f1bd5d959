/*
 * Defines the JSON messages for the color-by panel, serialized with Newtonsoft.Json and marked for
 * TypeScript DTO generation. ColorByConfiguration.Get fills a ColorBySettings, and Set reads one
 * back. Optional fields are left out of the JSON when null, and Set treats a null field as "leave
 * unchanged". CategoricalColor carries one category's color, its formatted value and a positional
 * merge key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
    /// <summary>
    /// Message sent when changing ColorBySettings
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Coloring/ColorBy", "ColorBySettings")]
    internal class ColorBySettings : IJsonable
    {
        /// <summary>
        /// VisualId is written even when it is null, since it has no NullValueHandling setting.
        /// </summary>
        [JsonProperty("visualId")]
        public IgnoreObjectValueType<Guid> VisualId { get; set; }

        [JsonProperty("isConfigured", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsConfigured { get; set; }

        /// <summary>
        /// StringEnumConverter writes axisMode as its enum name. colorMethod has no converter and
        /// is written as its numeric value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("axisMode", NullValueHandling = NullValueHandling.Ignore)]
        public AxisMode? AxisMode { get; set; }

        [JsonProperty("colorMethod", NullValueHandling = NullValueHandling.Ignore)]
        public ColorMethod? ColorMethod { get; set; }

        /// <summary>
        /// Null means the breakpoints are untouched, while an array lists per-breakpoint operations
        /// keyed by merge key.
        /// </summary>
        [JsonProperty("colors", NullValueHandling = NullValueHandling.Ignore)]
        public ColorBreakpoint[]? Colors { get; set; } = null;

        [JsonProperty("rules", NullValueHandling = NullValueHandling.Ignore)]
        public HighlightRuleSettings[]? Rules { get; set; } = null;

        [JsonProperty("categoricalColors", NullValueHandling = NullValueHandling.Ignore)]
        public CategoricalColor[]? CategoricalColors { get; set; } = null;

        [JsonProperty("axisExpression", NullValueHandling = NullValueHandling.Ignore)]
        public string? AxisExpression { get; set; } = null;

        /// <summary>
        /// Every optional argument defaults to null, so a message can carry only the parts it
        /// changes.
        /// </summary>
        public ColorBySettings(IgnoreObjectValueType<Guid> visualId, bool? isConfigured = null,
            AxisMode? axisMode = null, ColorMethod? colorMethod = null,
            ColorBreakpoint[]? colors = null, HighlightRuleSettings[]? rules = null, CategoricalColor[]? categoricalColors = null,
            string? axisExpression = null)
        {
            VisualId = visualId;
            IsConfigured = isConfigured;
            AxisMode = axisMode;
            ColorMethod = colorMethod;
            Colors = colors;
            Rules = rules;
            CategoricalColors = categoricalColors;
            AxisExpression = axisExpression;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ColorBySettings FromJson(string json)
        {
            // The null-forgiving operator hides the null that DeserializeObject returns for a JSON
            // "null" input.
            return JsonConvert.DeserializeObject<ColorBySettings>(json)!;
        }
    }

    /// <summary>
    /// Message sent when changing CategoricalColor
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Coloring/ColorBy", "CategoricalColor")]
    internal class CategoricalColor : IJsonable
    {
        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("formattedValue")]
        public string FormattedValue { get; set; }

        /// <summary>
        /// GetCategoricalColors fills this with the category's position in key order, stored as a
        /// double.
        /// </summary>
        [JsonProperty("mergeKey")]
        public double MergeKey { get; set; }

        public CategoricalColor(string color, string formattedValue, double mergeKey)
        {
            Color = color;
            FormattedValue = formattedValue;
            MergeKey = mergeKey;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static CategoricalColor FromJson(string json)
        {
            return JsonConvert.DeserializeObject<CategoricalColor>(json)!;
        }
    }
}
