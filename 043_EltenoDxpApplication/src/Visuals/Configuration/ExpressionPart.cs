/*
 * Pairs a merge key with an expression string and the scale side it belongs to, as a JSON data
 * object that Json.NET writes and reads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ExpressionPart")]
    internal class ExpressionPart : IJsonable
    {
        public ExpressionPart(string mergeKey, string expression, ScaleDock scaleDock)
        {
            MergeKey = mergeKey;
            Expression = expression;
            ScaleDock = scaleDock;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("expression")]
        public string Expression { get; set; }

        /// <summary>
        /// StringEnumConverter writes scaleDock as the enum member's name instead of its numeric
        /// value. The property is not nullable, so the key is always present.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("scaleDock")]
        public ScaleDock ScaleDock { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ExpressionPart FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ExpressionPart>(json);
        }
    }
}
