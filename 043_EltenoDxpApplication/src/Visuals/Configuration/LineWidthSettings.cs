using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Settings for a line width slider. The constructor does not check that MinWidth is at most
    /// MaxWidth, or that Width lies between them.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/LineWidth", "LineWidthSettings")]
    internal class LineWidthSettings : IJsonable
    {
        /// <summary>
        /// Newtonsoft.Json uses this single public constructor when deserializing, matching
        /// parameters to JSON names regardless of case.
        /// </summary>
        public LineWidthSettings(
            int minWidth,
            int maxWidth,
            int? width = default)
        {
            MinWidth = minWidth;
            MaxWidth = maxWidth;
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
        /// Converts the specified JSON to an instance of LineWidthSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of LineWidthSettings.</returns>
        public static LineWidthSettings FromJson(string json)
        {
            // If "minWidth" or "maxWidth" is missing from the JSON, the int parameter receives 0,
            // not an error.
            return JsonConvert.DeserializeObject<LineWidthSettings>(json);
        }
    }
}
