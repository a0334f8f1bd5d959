/*
 * Pairs a visualization type string with an optional numeric value and converts both to and from
 * JSON. Value is dropped from the output when null, but visualizationType has no null handling
 * set, so it is always written, as null if unset.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/MarkerSize", "MarkerSizeSettings")]
    internal class MarkerSizeSettings : IJsonable
    {
        public MarkerSizeSettings(
            string visualizationType,
            double? value = default)
        {
            VisualizationType = visualizationType;
            Value = value;
        }

        /// <summary>
        /// Declared before VisualizationType, so Json.NET writes it first: new
        /// MarkerSizeSettings("a", 2.5).ToJson() yields {"value":2.5,"visualizationType":"a"}, and
        /// without the value just {"visualizationType":"a"}.
        /// </summary>
        [JsonProperty("value", NullValueHandling=NullValueHandling.Ignore)]
        public double? Value { get; set; }

        [JsonProperty("visualizationType")]
        public string VisualizationType { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of MarkerSizeSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of MarkerSizeSettings.</returns>
        public static MarkerSizeSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<MarkerSizeSettings>(json);
        }
    }
}
