/*
 * Holds one expression string for JSON exchange, under the key "expression", using default
 * Newtonsoft settings; FromJson rebuilds the object through the one-argument constructor.
 */
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

namespace Elteno.Dxp.Visuals.WhereClauseExpression {
    [TypeScriptDto("Visuals/WhereClauseExpression", "DialogData")]
    internal class DialogData : IJsonable {

        public DialogData(string expression) {
            Expression = expression;
        }

        [JsonProperty("expression")]
        public string Expression { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// When the "expression" key is absent, Expression comes back null.
        /// </summary>
        public static DialogData FromJson(string json) {
            return JsonConvert.DeserializeObject<DialogData>(json);
        }

    }
}
