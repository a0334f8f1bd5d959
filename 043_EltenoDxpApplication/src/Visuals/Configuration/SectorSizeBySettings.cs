/*
 * Holds one optional expression and converts it to and from JSON with Json.NET. The expression is
 * kept as a plain string. ToJson writes it under "expression" and leaves the key out when the
 * value is null.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/SectorSizeBy", "SectorSizeBySettings")]
    internal class SectorSizeBySettings : IJsonable
    {
        public SectorSizeBySettings(
            string expression = null)
        {
            Expression = expression;
        }

        [JsonProperty("expression", NullValueHandling=NullValueHandling.Ignore)]
        public string Expression { get; set; }


        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of SectorSizeBySettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of SectorSizeBySettings.</returns>
        public static SectorSizeBySettings FromJson(string json)
        {
            // Json.NET binds the "expression" key to the constructor's parameter of that name. A
            // JSON object without that key therefore yields an instance whose Expression is null.
            return JsonConvert.DeserializeObject<SectorSizeBySettings>(json);
        }
    }
}
