/*
 * Bundles five optional chart options, four flags and a ScaleOption value, and converts them to
 * and from JSON. Every member is nullable and every key is dropped when null, so a caller can send
 * only the options it sets. For example, new SparklineSettings(isVisible: true).ToJson() gives
 * {"isVisible":true}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Sparkline", "SparklineSettings")]
    internal class SparklineSettings : IJsonable
    {
        /// <summary>
        /// Parameter names match the JSON keys, including includeOrgin as spelled. This is what
        /// lets Json.NET bind them when FromJson builds an instance through this constructor.
        /// </summary>
        public SparklineSettings(
            bool? isVisible = default,
            bool? showScale = default,
            bool? includeOrgin = default,
            ScaleOption? scaleOption = default,
            bool? missingAxis = default)
        {
            IsVisible = isVisible;
            ShowScale = showScale;
            IncludeOrgin = includeOrgin;
            ScaleOption = scaleOption;
            MissingAxis = missingAxis;
        }

        [JsonProperty("isVisible", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsVisible { get; set; }

        [JsonProperty("showScale", NullValueHandling=NullValueHandling.Ignore)]
        public bool? ShowScale { get; set; }

        [JsonProperty("includeOrgin", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IncludeOrgin { get; set; }

        [JsonProperty("scaleOption", NullValueHandling=NullValueHandling.Ignore)]
        public ScaleOption? ScaleOption { get; set; }

        [JsonProperty("missingAxis", NullValueHandling=NullValueHandling.Ignore)]
        public bool? MissingAxis { get; set; }
        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of SparklineSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of SparklineSettings.</returns>
        public static SparklineSettings FromJson(string json)
        {
            // Keys that are missing or null leave the matching property null. A later ToJson then
            // omits those same keys again, so a partial object keeps its set of keys through a
            // round trip.
            return JsonConvert.DeserializeObject<SparklineSettings>(json);
        }
    }
}
