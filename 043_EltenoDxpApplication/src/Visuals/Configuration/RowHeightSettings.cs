using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Row height settings with bounds. Nothing checks that MinHeight is at most MaxHeight, or that
    /// Height lies within them.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/RowHeight", "RowHeightSettings")]
    internal class RowHeightSettings : IJsonable
    {
        /// <summary>
        /// Used by deserialization; if "minHeight" or "maxHeight" is missing, that bound becomes 0.
        /// </summary>
        public RowHeightSettings(
            int minHeight,
            int maxHeight,
            int? height = default)
        {
            MinHeight = minHeight;
            MaxHeight = maxHeight;
            // Height may be null, meaning no chosen height; it is then left out of the JSON while
            // both bounds are still written.
            Height = height;
        }

        /// <summary>
        /// Gets or sets height.
        /// </summary>
        [JsonProperty("height", NullValueHandling=NullValueHandling.Ignore)]
        public int? Height { get; set; }

        /// <summary>
        /// Gets or sets min height.
        /// </summary>
        [JsonProperty("minHeight")]
        public int MinHeight { get; set; }

        /// <summary>
        /// Gets or sets max height.
        /// </summary>
        [JsonProperty("maxHeight")]
        public int MaxHeight { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of RowHeightSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of RowHeightSettings.</returns>
        public static RowHeightSettings FromJson(string json)
        {
            // Returns null for the JSON literal null.
            return JsonConvert.DeserializeObject<RowHeightSettings>(json);
        }
    }
}
