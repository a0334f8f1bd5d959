/*
 * Carries the data for a column selector dropdown: a web view Guid and the selected column, given
 * as a name plus an integer index. ColumnSelectorInitArgs nests a ColumnSpecification under
 * "selectedColumn", and ColumnFromMarkedSettings embeds this whole object in turn.
 */
using System;
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

namespace Elteno.Dxp.Web.Data {
    [TypeScriptDto("Controls/ColumnSelectorDropdown", "ColumnSelectorInitArgs")]
    internal class ColumnSelectorInitArgs : IJsonable {

        public ColumnSelectorInitArgs(Guid webViewId, ColumnSpecification selectedColumn) {
            WebViewId = webViewId;
            SelectedColumn = selectedColumn;
        }

        /// <summary>
        /// Serialized as a hyphenated Guid string; a missing key reads back as Guid.Empty.
        /// </summary>
        [JsonProperty("webViewId")]
        public Guid WebViewId { get; set; }

        /// <summary>
        /// When this is null, it is written as "selectedColumn": null rather than omitted.
        /// </summary>
        [JsonProperty("selectedColumn")]
        public ColumnSpecification SelectedColumn { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static ColumnSelectorInitArgs FromJson(string json) {
            return JsonConvert.DeserializeObject<ColumnSelectorInitArgs>(json);
        }

    }
    [TypeScriptDto("Controls/ColumnSelectorDropdown", "ColumnSpecification")]
    internal class ColumnSpecification : IJsonable {

        public ColumnSpecification(string name, int index) {
            Name = name;
            Index = index;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// This is an int, unlike the double indexes used in the export dialog classes. A missing
        /// "index" reads back as 0, which cannot be told apart from the first position.
        /// </summary>
        [JsonProperty("index")]
        public int Index { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static ColumnSpecification FromJson(string json) {
            return JsonConvert.DeserializeObject<ColumnSpecification>(json);
        }

    }
}
