/*
 * Carries one optional color string to and from JSON. The string is stored and written exactly as
 * given, with no parsing or checking of its format. A null color is left out of the output, giving
 * {}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/PolygonBorderColor", "PolygonBorderColorSettings")]
    internal class PolygonBorderColorSettings : IJsonable
    {
        public PolygonBorderColorSettings(
            string color = null)
        {
            Color = color;
        }

        [JsonProperty("color", NullValueHandling=NullValueHandling.Ignore)]
        public string Color { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of PolygonBorderColorSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of PolygonBorderColorSettings.</returns>
        public static PolygonBorderColorSettings FromJson(string json)
        {
            // Json.NET calls the constructor and feeds the "color" key into its color parameter.
            // An absent key leaves Color null, so the object round-trips to {} again.
            return JsonConvert.DeserializeObject<PolygonBorderColorSettings>(json);
        }
    }
}
