/*
 * Serializable breakpoint entry for color-by settings, keyed by MergeKey. It carries a color, an
 * expression, a validity flag, a numeric value with its formatted text, and an operation. Json.NET
 * handles both directions: null optional members are left out of the output, while mergeKey is
 * always written.
 */
using Newtonsoft.Json;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
    [TypeScriptDto("Visuals/Configuration/Properties/Coloring/ColorBy", "ColorBreakpoint")]
    internal class ColorBreakpoint : IJsonable
    {
        /// <summary>
        /// Only mergeKey is required. Every other argument defaults to null, which also keeps that
        /// member out of the JSON.
        /// </summary>
        public ColorBreakpoint(
            string mergeKey,
            string color = null,
            string expression = null,
            bool? isValid = null,
            double? value = null,
            string formattedValue = null,
            ColorByOperation? operation = null
        )
        {
            MergeKey = mergeKey;
            Color = color;
            Expression = expression;
            IsValid = isValid;
            Value = value;
            FormattedValue = formattedValue;
            Operation = operation;
        }

        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        [JsonProperty("expression", NullValueHandling = NullValueHandling.Ignore)]
        public string Expression { get; set; }

        [JsonProperty("isValid", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsValid { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public double? Value { get; set; }

        [JsonProperty("formattedValue", NullValueHandling = NullValueHandling.Ignore)]
        public string FormattedValue { get; set; }

        /// <summary>
        /// This property has no NullValueHandling, so a null MergeKey is still written as
        /// "mergeKey": null.
        /// </summary>
        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }


        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public ColorByOperation? Operation { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// With no parameterless constructor, Json.NET builds the object through the constructor
        /// above, matching JSON names such as "mergeKey" to its parameters. A key missing from the
        /// JSON arrives as null.
        /// </summary>
        public static ColorBreakpoint FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ColorBreakpoint>(json);
        }
    }
}
