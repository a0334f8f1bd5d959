/*
 * Describes the data for an export-to-file dialog as JSON. DialogData sends lists of
 * visualizations and data tables, the starting indexes, the current table with its markings, and
 * two file-format lists. ChangedTableResult carries only a replacement DataTable. Arguments
 * carries the user's choices and omits whatever is left null. Counts and indexes are doubles
 * throughout. This DialogData lives in a different namespace from the expression DialogData and
 * shares only its name.
 */
using System;
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

namespace Elteno.Dxp.Web.ExportDataToFileControl {
    [TypeScriptDto("ExportDataToFileControl", "DialogData")]
    internal class DialogData : IJsonable {

        /// <summary>
        /// Nine positional values. The three double indexes sit between array arguments, so passing
        /// them in the wrong order still compiles.
        /// </summary>
        public DialogData(Visualization[] visualizations, double visualizationInitialIndex, GenericElement[] dataTables, double dataTableInitialIndex, double dataMarkingInitialIndex, DataTable currentDataTable, DropdownItem[] fileFormatsAll, DropdownItem[] fileFormatsText, bool isDataCanvasVisible) {
            Visualizations = visualizations;
            VisualizationInitialIndex = visualizationInitialIndex;
            DataTables = dataTables;
            DataTableInitialIndex = dataTableInitialIndex;
            DataMarkingInitialIndex = dataMarkingInitialIndex;
            CurrentDataTable = currentDataTable;
            FileFormatsAll = fileFormatsAll;
            FileFormatsText = fileFormatsText;
            IsDataCanvasVisible = isDataCanvasVisible;
        }

        [JsonProperty("visualizations")]
        public Visualization[] Visualizations { get; set; }

        /// <summary>
        /// As a double, an index of 2 is written by Newtonsoft as 2.0, not 2. Readers of the JSON
        /// get a number either way.
        /// </summary>
        [JsonProperty("visualizationInitialIndex")]
        public double VisualizationInitialIndex { get; set; }

        [JsonProperty("dataTables")]
        public GenericElement[] DataTables { get; set; }

        [JsonProperty("dataTableInitialIndex")]
        public double DataTableInitialIndex { get; set; }

        [JsonProperty("dataMarkingInitialIndex")]
        public double DataMarkingInitialIndex { get; set; }

        /// <summary>
        /// DataTable here resolves to the class later in this namespace, not System.Data.DataTable,
        /// because only System is imported.
        /// </summary>
        [JsonProperty("currentDataTable")]
        public DataTable CurrentDataTable { get; set; }

        /// <summary>
        /// FileFormatsAll and FileFormatsText are separate arrays supplied by the caller. Nothing
        /// in this class derives either one from the other.
        /// </summary>
        [JsonProperty("fileFormatsAll")]
        public DropdownItem[] FileFormatsAll { get; set; }

        [JsonProperty("fileFormatsText")]
        public DropdownItem[] FileFormatsText { get; set; }

        [JsonProperty("isDataCanvasVisible")]
        public bool IsDataCanvasVisible { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static DialogData FromJson(string json) {
            return JsonConvert.DeserializeObject<DialogData>(json);
        }

    }
    /// <summary>
    /// Wraps a single DataTable under "currentDataTable", the same key DialogData uses. A reader
    /// can therefore handle both the same way.
    /// </summary>
    [TypeScriptDto("ExportDataToFileControl", "ChangedTableResult")]
    internal class ChangedTableResult : IJsonable {

        public ChangedTableResult(DataTable currentDataTable) {
            CurrentDataTable = currentDataTable;
        }

        [JsonProperty("currentDataTable")]
        public DataTable CurrentDataTable { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static ChangedTableResult FromJson(string json) {
            return JsonConvert.DeserializeObject<ChangedTableResult>(json);
        }

    }
    [TypeScriptDto("ExportDataToFileControl", "DropdownItem")]
    internal class DropdownItem : IJsonable {

        public DropdownItem(string text) {
            Text = text;
        }

        [JsonProperty("text")]
        public string Text { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static DropdownItem FromJson(string json) {
            return JsonConvert.DeserializeObject<DropdownItem>(json);
        }

    }
    /// <summary>
    /// A text plus a double index. DialogData uses it for the data table list.
    /// </summary>
    [TypeScriptDto("ExportDataToFileControl", "GenericElement")]
    internal class GenericElement : IJsonable {

        public GenericElement(string text, double index) {
            Text = text;
            Index = index;
        }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("index")]
        public double Index { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static GenericElement FromJson(string json) {
            return JsonConvert.DeserializeObject<GenericElement>(json);
        }

    }
    /// <summary>
    /// Combines a table's display text and index with its total and filtered row counts, the name
    /// of the active filtering, and its markings. The markings nest as an array of Marking objects.
    /// </summary>
    [TypeScriptDto("ExportDataToFileControl", "DataTable")]
    internal class DataTable : IJsonable {

        public DataTable(string text, double index, double rowCount, string activeFilteringName, double filteredRowsCount, Marking[] markings) {
            Text = text;
            Index = index;
            RowCount = rowCount;
            ActiveFilteringName = activeFilteringName;
            FilteredRowsCount = filteredRowsCount;
            Markings = markings;
        }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("index")]
        public double Index { get; set; }

        [JsonProperty("rowCount")]
        public double RowCount { get; set; }

        [JsonProperty("activeFilteringName")]
        public string ActiveFilteringName { get; set; }

        /// <summary>
        /// Kept as a double, like RowCount. For example, 1500 rows are written as 1500.0.
        /// </summary>
        [JsonProperty("filteredRowsCount")]
        public double FilteredRowsCount { get; set; }

        [JsonProperty("markings")]
        public Marking[] Markings { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static DataTable FromJson(string json) {
            return JsonConvert.DeserializeObject<DataTable>(json);
        }

    }
    [TypeScriptDto("ExportDataToFileControl", "Visualization")]
    internal class Visualization : IJsonable {

        /// <summary>
        /// Six positional values: the Guid comes first, then the text and index, then three bools.
        /// The bools are easy to swap unnoticed.
        /// </summary>
        public Visualization(Guid id, string text, double index, bool hasMarkedRows, bool isAllItemsAvailable, bool isAllFileFormatsAvailable) {
            Id = id;
            Text = text;
            Index = index;
            HasMarkedRows = hasMarkedRows;
            IsAllItemsAvailable = isAllItemsAvailable;
            IsAllFileFormatsAvailable = isAllFileFormatsAvailable;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("index")]
        public double Index { get; set; }

        [JsonProperty("hasMarkedRows")]
        public bool HasMarkedRows { get; set; }

        [JsonProperty("isAllItemsAvailable")]
        public bool IsAllItemsAvailable { get; set; }

        [JsonProperty("isAllFileFormatsAvailable")]
        public bool IsAllFileFormatsAvailable { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static Visualization FromJson(string json) {
            return JsonConvert.DeserializeObject<Visualization>(json);
        }

    }
    [TypeScriptDto("ExportDataToFileControl", "Marking")]
    internal class Marking : IJsonable {

        /// <summary>
        /// Color and BorderColor are plain strings copied into the JSON as given; this class does
        /// not check or parse them.
        /// </summary>
        public Marking(string text, double index, string color, string borderColor, double markedRows) {
            Text = text;
            Index = index;
            Color = color;
            BorderColor = borderColor;
            MarkedRows = markedRows;
        }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("index")]
        public double Index { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("borderColor")]
        public string BorderColor { get; set; }

        /// <summary>
        /// A double count, so 3 marked rows serialize as 3.0.
        /// </summary>
        [JsonProperty("markedRows")]
        public double MarkedRows { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static Marking FromJson(string json) {
            return JsonConvert.DeserializeObject<Marking>(json);
        }

    }
    /// <summary>
    /// Records the user's export choices. Every property is nullable, and each JsonProperty sets
    /// NullValueHandling.Ignore, so an unset field is left out of the JSON entirely rather than
    /// written as null.
    /// </summary>
    [TypeScriptDto("ExportDataToFileControl", "Arguments")]
    internal class Arguments : IJsonable {

        /// <summary>
        /// Every parameter defaults to null, so callers can name only what they set. For example,
        /// new Arguments(fileFormat: "csv").ToJson() gives {"fileFormat":"csv"}.
        /// </summary>
        public Arguments(bool? exportDataFromTable = null, string selectedTableName = null, string selectedVisualizationName = null, Guid? selectedVisualizationId = null, string dataSelection = null, bool? exportMarkedItemsForVisualization = null, string fileFormat = null) {
            ExportDataFromTable = exportDataFromTable;
            SelectedTableName = selectedTableName;
            SelectedVisualizationName = selectedVisualizationName;
            SelectedVisualizationId = selectedVisualizationId;
            DataSelection = dataSelection;
            ExportMarkedItemsForVisualization = exportMarkedItemsForVisualization;
            FileFormat = fileFormat;
        }

        /// <summary>
        /// Only null is dropped; false is still written. new Arguments(exportDataFromTable: false)
        /// produces {"exportDataFromTable":false}.
        /// </summary>
        [JsonProperty("exportDataFromTable", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ExportDataFromTable { get; set; }

        [JsonProperty("selectedTableName", NullValueHandling = NullValueHandling.Ignore)]
        public string SelectedTableName { get; set; }

        [JsonProperty("selectedVisualizationName", NullValueHandling = NullValueHandling.Ignore)]
        public string SelectedVisualizationName { get; set; }

        /// <summary>
        /// When set, the Guid is written as a hyphenated string. When null, the key is omitted.
        /// </summary>
        [JsonProperty("selectedVisualizationId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SelectedVisualizationId { get; set; }

        [JsonProperty("dataSelection", NullValueHandling = NullValueHandling.Ignore)]
        public string DataSelection { get; set; }

        [JsonProperty("exportMarkedItemsForVisualization", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ExportMarkedItemsForVisualization { get; set; }

        [JsonProperty("fileFormat", NullValueHandling = NullValueHandling.Ignore)]
        public string FileFormat { get; set; }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Keys missing from the JSON come back null, so a reader can tell "not given" apart from
        /// false.
        /// </summary>
        public static Arguments FromJson(string json) {
            return JsonConvert.DeserializeObject<Arguments>(json);
        }

    }
}
