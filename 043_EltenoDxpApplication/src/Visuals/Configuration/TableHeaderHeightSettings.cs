using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Table header height settings with bounds; there is no check that MinHeight is at most
    /// MaxHeight, or that Height lies within them.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/TableHeaderHeight", "TableHeaderHeightSettings")]
    internal class TableHeaderHeightSettings : IJsonable
    {
        /// <summary>
        /// If "minHeight" or "maxHeight" is missing from the JSON, that bound becomes 0.
        /// </summary>
        public TableHeaderHeightSettings(
            int minHeight,
            int maxHeight,
            int? height = default)
        {
            MinHeight = minHeight;
            MaxHeight = maxHeight;
            // A null Height means no chosen height; it is then left out of the JSON while both
            // bounds are still written.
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
        /// Converts the specified JSON to an instance of TableHeaderHeightSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of TableHeaderHeightSettings.</returns>
        public static TableHeaderHeightSettings FromJson(string json)
        {
            // Returns null for the JSON literal null.
            return JsonConvert.DeserializeObject<TableHeaderHeightSettings>(json);
        }
    }
}
