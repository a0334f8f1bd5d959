/*
 * Holds an expression as one string, as a list of parts, or as both. Each is optional and left out
 * of the JSON when null, so new IExpression().ToJson() yields "{}".
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "IExpression")]
    internal class IExpression : IJsonable
    {
        public IExpression(string expression = null, ExpressionPart[] parts = null)
        {
            Expression = expression;
            Parts = parts;
        }

        [JsonProperty("expression", NullValueHandling = NullValueHandling.Ignore)]
        public string Expression { get; set; }

        /// <summary>
        /// Each part carries its own merge key, expression and scale dock.
        /// </summary>
        [JsonProperty("parts", NullValueHandling = NullValueHandling.Ignore)]
        public ExpressionPart[] Parts { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static IExpression FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IExpression>(json);
        }
    }
}
