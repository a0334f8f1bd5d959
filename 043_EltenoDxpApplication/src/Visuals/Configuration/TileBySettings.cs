/*
 * Stores one optional expression as a plain string and moves it to and from JSON. ToJson writes it
 * under "expression" when it is set, for example {"expression":"x"}, and writes {} when it is
 * null.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/TileBy", "TileBySettings")]
    internal class TileBySettings : IJsonable
    {
        public TileBySettings(
            string expression = null)
        {
            Expression = expression;
        }

        [JsonProperty("expression", NullValueHandling=NullValueHandling.Ignore)]
        public string Expression { get; set; }


        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of TileBySettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of TileBySettings.</returns>
        public static TileBySettings FromJson(string json)
        {
            // Json.NET builds the instance through the constructor, binding "expression" to its
            // parameter. An absent key leaves Expression null.
            return JsonConvert.DeserializeObject<TileBySettings>(json);
        }
    }
}
