using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Tile width settings with bounds; there is no check that MinWidth is at most MaxWidth, or
    /// that Width lies between them.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/TileWidth", "TileWidthSettings")]
    internal class TileWidthSettings : IJsonable
    {
        /// <summary>
        /// If "minWidth" or "maxWidth" is missing from the JSON, that bound becomes 0.
        /// </summary>
        public TileWidthSettings(
            int minWidth,
            int maxWidth,
            int? width = default)
        {
            MinWidth = minWidth;
            MaxWidth = maxWidth;
            // A null Width is left out of the JSON, while both bounds are always written.
            Width = width;
        }

        /// <summary>
        /// Gets or sets width.
        /// </summary>
        [JsonProperty("width", NullValueHandling=NullValueHandling.Ignore)]
        public int? Width { get; set; }

        /// <summary>
        /// Gets or sets min width.
        /// </summary>
        [JsonProperty("minWidth")]
        public int MinWidth { get; set; }

        /// <summary>
        /// Gets or sets max width.
        /// </summary>
        [JsonProperty("maxWidth")]
        public int MaxWidth { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of TileWidthSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of TileWidthSettings.</returns>
        public static TileWidthSettings FromJson(string json)
        {
            // Returns null for the JSON literal null.
            return JsonConvert.DeserializeObject<TileWidthSettings>(json);
        }
    }
}
