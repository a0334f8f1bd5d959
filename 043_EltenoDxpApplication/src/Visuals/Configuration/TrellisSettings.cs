/*
 * Models trellis layout options as a tree of JSON data objects. TrellisSettings holds the trellis
 * mode, panel settings, rows-and-columns settings and an optional operation. PanelSettings nests
 * two IntSpinnerSettings for the row and column limits plus a TraySettings, and
 * RowsColumnsSettings holds three TraySettings for row, column and page. Every class serializes
 * itself with Json.NET, and a parent writes its nested children inline, so one ToJson call on
 * TrellisSettings produces the whole tree; optional members left null are dropped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/TrellisBy", "TrellisSettings")]
    internal class TrellisSettings : IJsonable
    {
        public TrellisSettings(TrellisMode trellisType, PanelSettings panelSettings, RowsColumnsSettings rowsColumnsSettings, TrellisOperations? operation = null)
        {
            TrellisType = trellisType;
            PanelSettings = panelSettings;
            RowsColumnsSettings = rowsColumnsSettings;
            Operation = operation;
        }

        /// <summary>
        /// Written as the TrellisMode member name through StringEnumConverter; Operation below
        /// carries no such converter.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("trellisType")]
        public TrellisMode TrellisType { get; set; }

        /// <summary>
        /// Written as null, not dropped, when no panel settings are given, because this property
        /// has no NullValueHandling.
        /// </summary>
        [JsonProperty("panelSettings")]
        public PanelSettings PanelSettings { get; set; }

        [JsonProperty("rowsColumnsSettings")]
        public RowsColumnsSettings RowsColumnsSettings { get; set; }

        /// <summary>
        /// Null by default, and then omitted from the JSON.
        /// </summary>
        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public TrellisOperations? Operation { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static TrellisSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<TrellisSettings>(json);
        }
    }

    /// <summary>
    /// A bounded integer input: min and max are always written, and value only when set. For
    /// example, new IntSpinnerSettings(1, 10).ToJson() gives {"min":1,"max":10}. Nothing here keeps
    /// value between min and max, or min below max.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/TrellisBy", "IntSpinnerSettings")]
    internal class IntSpinnerSettings : IJsonable
    {
        public IntSpinnerSettings(int min, int max, int? value = null)
        {
            Min = min;
            Max = max;
            Value = value;
        }

        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public int? Value { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static IntSpinnerSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IntSpinnerSettings>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/TrellisBy", "PanelSettings")]
    internal class PanelSettings : IJsonable
    {
        /// <summary>
        /// Only isManualLayoutChecked is optional; the two spinners and the panel tray are written
        /// even when null.
        /// </summary>
        public PanelSettings(
            IntSpinnerSettings maxNumOfRows,
            IntSpinnerSettings maxNumOfColumns,
            TraySettings panel,
            bool? isManualLayoutChecked = null)
        {
            MaxNumOfRows = maxNumOfRows;
            MaxNumOfColumns = maxNumOfColumns;
            Panel = panel;
            IsManualLayoutChecked = isManualLayoutChecked;
        }

        [JsonProperty("isManualLayoutChecked", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsManualLayoutChecked { get; set; }

        [JsonProperty("maxNumOfRows")]
        public IntSpinnerSettings MaxNumOfRows { get; set; }

        [JsonProperty("maxNumOfColumns")]
        public IntSpinnerSettings MaxNumOfColumns { get; set; }

        [JsonProperty("panel")]
        public TraySettings Panel { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Also rebuilds the nested spinners and tray from their JSON objects, because Json.NET
        /// follows the declared property types.
        /// </summary>
        public static PanelSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<PanelSettings>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/TrellisBy", "RowsColumnsSettings")]
    internal class RowsColumnsSettings : IJsonable
    {
        /// <summary>
        /// All three trays are required arguments, and their keys are always written, even when a
        /// tray is null.
        /// </summary>
        public RowsColumnsSettings(TraySettings row, TraySettings column, TraySettings page)
        {
            Row = row;
            Column = column;
            Page = page;
        }

        [JsonProperty("row")]
        public TraySettings Row { get; set; }

        [JsonProperty("column")]
        public TraySettings Column { get; set; }

        [JsonProperty("page")]
        public TraySettings Page { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static RowsColumnsSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<RowsColumnsSettings>(json);
        }
    }

    [TypeScriptDto("Visuals/Configuration/Properties/TrellisBy", "TraySettings")]
    internal class TraySettings : IJsonable
    {
        /// <summary>
        /// Every argument is optional, so new TraySettings() serializes to "{}". Set fields appear
        /// only when non-null; for example, new TraySettings(isEmpty: true) gives {"isEmpty":true}.
        /// </summary>
        public TraySettings
        (
            string expression = null,
            bool? isEmpty = null,
            bool? isCogwheelEnabled = null,
            string errorMessage = null
        )
        {
            Expression = expression;
            IsEmpty = isEmpty;
            IsCogwheelEnabled = isCogwheelEnabled;
            ErrorMessage = errorMessage;
        }

        [JsonProperty("expression", NullValueHandling = NullValueHandling.Ignore)]
        public string Expression { get; set; }

        [JsonProperty("isEmpty", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsEmpty { get; set; }

        [JsonProperty("isCogwheelEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsCogwheelEnabled { get; set; }

        /// <summary>
        /// Omitted when null, like the other tray fields, so a tray with no error carries no
        /// errorMessage key.
        /// </summary>
        [JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static TraySettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<TraySettings>(json);
        }
    }
}
