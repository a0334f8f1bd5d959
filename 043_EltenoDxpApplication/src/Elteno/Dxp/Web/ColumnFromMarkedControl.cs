/*
 * Carries the settings for a column-from-marked control as one JSON object. It lists the available
 * tables and markings, the current choice held in ColumnFromMarkedSelectedSettings, a sample
 * string, the arguments for a column selector, and whether the control was opened from a modal.
 * Serializing the outer object writes both nested objects inline under their own keys. FromJson
 * builds each level through its constructor.
 */
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

namespace Elteno.Dxp.Web {
    [TypeScriptDto("ColumnFromMarked/ColumnFromMarkedControl", "ColumnFromMarkedSettings")]
    internal class ColumnFromMarkedSettings : IJsonable {

        /// <summary>
        /// All six values are positional. Both tables and markings are string arrays, so passing
        /// them in swapped order still compiles and is not caught.
        /// </summary>
        public ColumnFromMarkedSettings(string[] tables, string[] markings, ColumnFromMarkedSelectedSettings selectedSettings, string sample, Data.ColumnSelectorInitArgs columnSelectorInitArgs, bool isFromModal) {
            Tables = tables;
            Markings = markings;
            SelectedSettings = selectedSettings;
            Sample = sample;
            ColumnSelectorInitArgs = columnSelectorInitArgs;
            IsFromModal = isFromModal;
        }

        [JsonProperty("tables")]
        public string[] Tables { get; set; }

        [JsonProperty("markings")]
        public string[] Markings { get; set; }

        /// <summary>
        /// Written as a nested object. When this is null, the key is still written, with the value
        /// null.
        /// </summary>
        [JsonProperty("selectedSettings")]
        public ColumnFromMarkedSelectedSettings SelectedSettings { get; set; }

        [JsonProperty("sample")]
        public string Sample { get; set; }

        /// <summary>
        /// Refers to the type in Elteno.Dxp.Web.Data; the short Data prefix resolves because this
        /// file sits in the Elteno.Dxp.Web namespace.
        /// </summary>
        [JsonProperty("columnSelectorInitArgs")]
        public Data.ColumnSelectorInitArgs ColumnSelectorInitArgs { get; set; }

        [JsonProperty("isFromModal")]
        public bool IsFromModal { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Newtonsoft builds the nested SelectedSettings and ColumnSelectorInitArgs objects through
        /// their own constructors. Missing keys become null, or false for IsFromModal.
        /// </summary>
        public static ColumnFromMarkedSettings FromJson(string json) {
            return JsonConvert.DeserializeObject<ColumnFromMarkedSettings>(json);
        }

    }
    [TypeScriptDto("ColumnFromMarked/ColumnFromMarkedControl", "ColumnFromMarkedSelectedSettings")]
    internal class ColumnFromMarkedSelectedSettings : IJsonable {

        /// <summary>
        /// The three string parameters share one type, so their order (table, marking, expression)
        /// is enforced only by position.
        /// </summary>
        public ColumnFromMarkedSelectedSettings(string tableName, string markingName, string expression, bool isDefaultExpression) {
            TableName = tableName;
            MarkingName = markingName;
            Expression = expression;
            IsDefaultExpression = isDefaultExpression;
        }

        [JsonProperty("tableName")]
        public string TableName { get; set; }

        [JsonProperty("markingName")]
        public string MarkingName { get; set; }

        [JsonProperty("expression")]
        public string Expression { get; set; }

        /// <summary>
        /// The flag travels separately from Expression. Nothing here derives one from the other.
        /// </summary>
        [JsonProperty("isDefaultExpression")]
        public bool IsDefaultExpression { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static ColumnFromMarkedSelectedSettings FromJson(string json) {
            return JsonConvert.DeserializeObject<ColumnFromMarkedSelectedSettings>(json);
        }

    }
}
