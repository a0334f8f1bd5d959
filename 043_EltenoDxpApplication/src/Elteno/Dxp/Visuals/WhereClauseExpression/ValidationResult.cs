/*
 * Holds a pass/fail flag and a message as the JSON keys "valid" and "message". FromJson feeds
 * these values back through the two-argument constructor, matching each key to a parameter name.
 */
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

namespace Elteno.Dxp.Visuals.WhereClauseExpression {
    [TypeScriptDto("Visuals/WhereClauseExpression", "ValidationResult")]
    internal class ValidationResult : IJsonable {

        public ValidationResult(bool valid, string message) {
            Valid = valid;
            Message = message;
        }

        [JsonProperty("valid")]
        public bool Valid { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// When "valid" is absent it reads back as false, which looks the same as a failed result.
        /// </summary>
        public static ValidationResult FromJson(string json) {
            return JsonConvert.DeserializeObject<ValidationResult>(json);
        }

    }
}
