/*
 * Combines an optional rotation expression with an optional clockwise flag for JSON exchange. Each
 * is left out of ToJson output when null, so either can be sent alone. For example, new
 * RotateBySettings(rotateClockwise: false) gives {"rotateClockwise":false}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/RotateBy", "RotateBySettings")]
    internal class RotateBySettings : IJsonable
    {
        public RotateBySettings(
            string expression = null,
            bool? rotateClockwise = null)
        {
            Expression = expression;
            RotateClockwise = rotateClockwise;
        }

        [JsonProperty("expression", NullValueHandling=NullValueHandling.Ignore)]
        public string Expression { get; set; }

        /// <summary>
        /// Nullable so that an explicit false, which is still written, stays distinct from unset,
        /// which is dropped.
        /// </summary>
        [JsonProperty("rotateClockwise", NullValueHandling=NullValueHandling.Ignore)]
        public bool? RotateClockwise { get; set; }


        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of RotateBySettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of RotateBySettings.</returns>
        public static RotateBySettings FromJson(string json)
        {
            // Both keys bind to the matching constructor parameters, and any that are missing stay
            // null.
            return JsonConvert.DeserializeObject<RotateBySettings>(json);
        }
    }
}
