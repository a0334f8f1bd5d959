/*
 * Defines the settings shared by the sort and formatting dialogs. IBaseSettings holds a dialog
 * title, an optional tooltip for a disabled OK button and an optional CopySettings, and both
 * FormattingSettings and SortSettings derive from it. Both classes here read and write their state
 * as JSON through Newtonsoft.Json, and their optional members are left out of the output when
 * null.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.SortFormatBase {
    /// <summary>
    /// Describes a table and column choice by counts and selected indices, with optional names, a
    /// sample and a tooltip. The four strings are omitted from the JSON when null, while the counts
    /// and indices are always written, even when they are 0.
    /// </summary>
    [TypeScriptDto("Data/SortFormatBase", "CopySettings")]
    internal class CopySettings : IJsonable {

        /// <summary>
        /// Indices are stored without being checked against tableCount or columnCount, so a
        /// selectedTableIndex of 3 with a tableCount of 2 reaches the JSON unchanged.
        /// </summary>
        public CopySettings(bool showTableSelector, int tableCount, int selectedTableIndex, int columnCount, int selectedColumnIndex, string selectedTableName = null, string selectedColumnName = null, string sample = null, string copyDisabledTooltip = null) {
            ShowTableSelector = showTableSelector;
            TableCount = tableCount;
            SelectedTableIndex = selectedTableIndex;
            ColumnCount = columnCount;
            SelectedColumnIndex = selectedColumnIndex;
            SelectedTableName = selectedTableName;
            SelectedColumnName = selectedColumnName;
            Sample = sample;
            CopyDisabledTooltip = copyDisabledTooltip;
        }

        [JsonProperty("showTableSelector")]
        public bool ShowTableSelector { get; set; }

        [JsonProperty("tableCount")]
        public int TableCount { get; set; }

        [JsonProperty("selectedTableIndex")]
        public int SelectedTableIndex { get; set; }

        [JsonProperty("selectedTableName", NullValueHandling = NullValueHandling.Ignore)]
        public string SelectedTableName { get; set; }

        [JsonProperty("columnCount")]
        public int ColumnCount { get; set; }

        [JsonProperty("selectedColumnIndex")]
        public int SelectedColumnIndex { get; set; }

        [JsonProperty("selectedColumnName", NullValueHandling = NullValueHandling.Ignore)]
        public string SelectedColumnName { get; set; }

        [JsonProperty("sample", NullValueHandling = NullValueHandling.Ignore)]
        public string Sample { get; set; }

        [JsonProperty("copyDisabledTooltip", NullValueHandling = NullValueHandling.Ignore)]
        public string CopyDisabledTooltip { get; set; }


        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }


        public static CopySettings FromJson(string json) {
            return JsonConvert.DeserializeObject<CopySettings>(json);
        }


    }
    
    /// <summary>
    /// Base class of FormattingSettings and SortSettings, whose constructors pass dialogTitle,
    /// okButtonDisabledTooltip and copySettings through to this one.
    /// </summary>
    [TypeScriptDto("Data/SortFormatBase", "IBaseSettings")]
    internal class IBaseSettings : IJsonable {

    public IBaseSettings(string dialogTitle, string okButtonDisabledTooltip = null, CopySettings copySettings = null) {
        DialogTitle = dialogTitle;
        OkButtonDisabledTooltip = okButtonDisabledTooltip;
        this.CopySettings = copySettings;
    }

    [JsonProperty("dialogTitle")]
    public string DialogTitle { get; set; }

    [JsonProperty("okButtonDisabledTooltip", NullValueHandling = NullValueHandling.Ignore)]
    public string OkButtonDisabledTooltip { get; set; }

    [JsonProperty("copySettings", NullValueHandling = NullValueHandling.Ignore)]
    public CopySettings CopySettings { get; set; }


    /// <summary>
    /// SerializeObject(this) looks at the runtime type, so calling this method on a SortSettings
    /// instance still writes allowStandard and the other derived keys.
    /// </summary>
    public string ToJson() {
        return JsonConvert.SerializeObject(this);
    }


    /// <summary>
    /// Produces only a base instance. Keys belonging to a derived class are skipped, so reading
    /// SortSettings JSON through this method keeps just the three shared fields.
    /// </summary>
    public static IBaseSettings FromJson(string json) {
        return JsonConvert.DeserializeObject<IBaseSettings>(json);
    }


}
}
