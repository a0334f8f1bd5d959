/*
 * Describes a spacing as a required minimum and maximum plus an optional current value, converted
 * to and from JSON. The two bounds are always written, even when zero, while the current spacing
 * is written only when set. The constructor stores the three values as given, without comparing
 * them.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/RowSpacing", "RowSpacingSettings")]
    internal class RowSpacingSettings : IJsonable
    {
        public RowSpacingSettings(
            int minSpacing,
            int maxSpacing,
            int? spacing = default)
        {
            MinSpacing = minSpacing;
            MaxSpacing = maxSpacing;
            Spacing = spacing;
        }

        /// <summary>
        /// Declared first, so it leads the output: new RowSpacingSettings(2, 10, 4).ToJson() gives
        /// {"spacing":4,"minSpacing":2,"maxSpacing":10}. Without the 4, the spacing key disappears.
        /// </summary>
        [JsonProperty("spacing", NullValueHandling=NullValueHandling.Ignore)]
        public int? Spacing { get; set; }

        [JsonProperty("minSpacing")]
        public int MinSpacing { get; set; }

        [JsonProperty("maxSpacing")]
        public int MaxSpacing { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of RowSpacingSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of RowSpacingSettings.</returns>
        public static RowSpacingSettings FromJson(string json)
        {
            // The bounds are non-nullable ints, so a JSON object without minSpacing or maxSpacing
            // reaches the constructor with 0 for that bound.
            return JsonConvert.DeserializeObject<RowSpacingSettings>(json);
        }
    }
}
