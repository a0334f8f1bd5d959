/*
 * Holds one optional expression string and moves it to and from JSON through Json.NET. ToJson
 * writes it under the key "expression" and leaves that key out when the value is null, so new
 * MarkerBySettings().ToJson() gives {}, and FromJson reads the same shape back.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/MarkerBy", "MarkerBySettings")]
    internal class MarkerBySettings : IJsonable
    {
        public MarkerBySettings(
            string expression = null)
        {
            Expression = expression;
        }

        [JsonProperty("expression", NullValueHandling=NullValueHandling.Ignore)]
        public string Expression { get; set; }


        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of MarkerBySettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of MarkerBySettings.</returns>
        public static MarkerBySettings FromJson(string json)
        {
            // With no parameterless constructor, Json.NET builds the instance through the
            // constructor, binding the "expression" key to the parameter of the same name.
            return JsonConvert.DeserializeObject<MarkerBySettings>(json);
        }
    }
}
