using Elteno.Dxp.Internal;
using Newtonsoft.Json;
using Elteno.Dxp.Application.Visuals.Configuration;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Output CellValue Settings
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/CellValue", "CellValueSettings")]
    internal class CellValueSettings : IJsonable
    {
        /// <summary>
        /// Creates an instance of CellValue
        /// </summary>
        /// <param name="expression"></param>
        public CellValueSettings(string expression = null)
        {
            // Null means no expression, and the key is then left out. An empty string is still
            // written as "expression": "".
            Expression = expression;
        }

        /// <summary>
        /// The expression text
        /// </summary>
        [JsonProperty("expression", NullValueHandling = NullValueHandling.Ignore)]
        public string Expression { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // A null Expression gives {}. The expression text is escaped as an ordinary JSON
            // string.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static CellValueSettings FromJson(string json)
        {
            // A missing "expression" key gives null, so the web side cannot tell an absent
            // expression from an unset one.
            return JsonConvert.DeserializeObject<CellValueSettings>(json);
        }
    }
}
