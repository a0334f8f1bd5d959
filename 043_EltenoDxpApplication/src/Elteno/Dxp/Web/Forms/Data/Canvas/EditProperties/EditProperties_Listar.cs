/*
 * Defines JSON payloads built around InitialState, which wraps a Settings object plus two
 * selection arrays and three search strings. Settings in turn nests arrays of ITableColumn,
 * ITableRow, ITableAction and IColumn, and an optional SortOrderSettings. Each class writes itself
 * with Json.NET under the names fixed by its JsonProperty attributes and reads itself back through
 * a static FromJson, so both directions use the same lower-camel keys. The classes hold no logic
 * or shared state beyond the values they carry.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Web.Forms.Data.Canvas.EditProperties {
	/// <summary>
	/// This class lives in the EditProperties namespace, so Settings below binds to it rather than
	/// to the Canvas ITableColumn, which has isNumeric and link.
	/// </summary>
	[TypeScriptDto("DataCanvas/EditProperties", "ITableColumn")]
	internal class ITableColumn : IJsonable {

		/// <summary>
		/// With no parameterless constructor, Json.NET deserializes through this one, matching each
		/// JSON key to the parameter of the same name regardless of case; an omitted tooltip, width
		/// or flexGrow arrives as null.
		/// </summary>
		public ITableColumn(
			String heading,
			String tooltip = default(string),
			int? width = default(int?),
			int? flexGrow = default(int?)
		) {
			this.Heading = heading;
			this.Tooltip = tooltip;
			this.Width = width;
			this.FlexGrow = flexGrow;
		}

		/// <summary>
		/// Heading is always written, even as null, unlike the three optional fields below.
		/// </summary>
		[JsonProperty("heading")]
		public String Heading { get; set; }

		[JsonProperty("tooltip", NullValueHandling = NullValueHandling.Ignore)]
		public String Tooltip { get; set; }

		/// <summary>
		/// Null values are dropped, so a column with width 120 and no tooltip or flexGrow writes
		/// {"heading":"Name","width":120}.
		/// </summary>
		[JsonProperty("width", NullValueHandling = NullValueHandling.Ignore)]
		public int? Width { get; set; }

		[JsonProperty("flexGrow", NullValueHandling = NullValueHandling.Ignore)]
		public int? FlexGrow { get; set; }

		/// <summary>
		/// No settings object is passed, so the output is shaped only by the attributes on this
		/// class.
		/// </summary>
		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// This throws on malformed JSON, and the literal null yields a null reference rather than
		/// an empty column.
		/// </summary>
		public static ITableColumn FromJson(string json) {
			return JsonConvert.DeserializeObject<ITableColumn>(json);
		}
	}

	/// <summary>
	/// Id is a string here, not a Guid, and FormattedCells is written as null when unset because no
	/// null handling is set on it.
	/// </summary>
	[TypeScriptDto("DataCanvas/EditProperties", "ITableRow")]
	internal class ITableRow : IJsonable {

		public ITableRow(
			String id,
			String[] formattedCells
		) {
			this.Id = id;
			this.FormattedCells = formattedCells;
		}

		[JsonProperty("id")]
		public String Id { get; set; }

		[JsonProperty("formattedCells")]
		public String[] FormattedCells { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static ITableRow FromJson(string json) {
			return JsonConvert.DeserializeObject<ITableRow>(json);
		}
	}

	/// <summary>
	/// This action has no command or confirmation dialog, unlike the overview's ITableAction, and
	/// all three of its fields are always written.
	/// </summary>
	[TypeScriptDto("DataCanvas/EditProperties", "ITableAction")]
	internal class ITableAction : IJsonable {

		public ITableAction(
			String text,
			String tooltip,
			Boolean enabled
		) {
			this.Text = text;
			this.Tooltip = tooltip;
			this.Enabled = enabled;
		}

		[JsonProperty("text")]
		public String Text { get; set; }

		[JsonProperty("tooltip")]
		public String Tooltip { get; set; }

		[JsonProperty("enabled")]
		public Boolean Enabled { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static ITableAction FromJson(string json) {
			return JsonConvert.DeserializeObject<ITableAction>(json);
		}
	}

	/// <summary>
	/// Row ids are held as strings, the same type as ITableRow.Id; a null array serializes as
	/// "selectedRows":null.
	/// </summary>
	[TypeScriptDto("DataCanvas/EditProperties", "RowSelection")]
	internal class RowSelection : IJsonable {

		public RowSelection(
			String[] selectedRows
		) {
			this.SelectedRows = selectedRows;
		}

		[JsonProperty("selectedRows")]
		public String[] SelectedRows { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static RowSelection FromJson(string json) {
			return JsonConvert.DeserializeObject<RowSelection>(json);
		}
	}

	/// <summary>
	/// SortByField is a plain int with no range check, so any value round-trips, and a missing
	/// field deserializes to 0.
	/// </summary>
	[TypeScriptDto("DataCanvas/EditProperties", "SortOrderSettings")]
	internal class SortOrderSettings : IJsonable {

		public SortOrderSettings(
			int sortByField,
			SortOrder order
		) {
			this.SortByField = sortByField;
			this.Order = order;
		}

		[JsonProperty("sortByField")]
		public int SortByField { get; set; }

		[JsonProperty("order")]
		public SortOrder Order { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static SortOrderSettings FromJson(string json) {
			return JsonConvert.DeserializeObject<SortOrderSettings>(json);
		}
	}

	/// <summary>
	/// This column is identified by a Guid, written in Json.NET's hyphenated text form, while table
	/// rows use string ids.
	/// </summary>
	[TypeScriptDto("DataCanvas/EditProperties", "IColumn")]
	internal class IColumn : IJsonable {

		public IColumn(
			Guid id,
			String name
		) {
			this.Id = id;
			this.Name = name;
		}

		[JsonProperty("id")]
		public Guid Id { get; set; }

		[JsonProperty("name")]
		public String Name { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static IColumn FromJson(string json) {
			return JsonConvert.DeserializeObject<IColumn>(json);
		}
	}

	/// <summary>
	/// The three booleans and DataTableId are value types, so JSON that lacks them deserializes to
	/// their default values instead of failing; only sortOrderSettings and columnName are left out
	/// of the output when null.
	/// </summary>
	[TypeScriptDto("DataCanvas/EditProperties", "Settings")]
	internal class Settings : IJsonable {

		public Settings(
			Boolean editModeEnabled,
			Boolean finalTableNodeSelected,
			Boolean columnMode,
			ITableColumn[] columns,
			ITableRow[] rows,
			ITableAction[] actions,
			IColumn[] dropDownColumns,
			Guid dataTableId,
			SortOrderSettings sortOrderSettings = default(SortOrderSettings),
			String columnName = default(string)
		) {
			this.EditModeEnabled = editModeEnabled;
			this.FinalTableNodeSelected = finalTableNodeSelected;
			this.ColumnMode = columnMode;
			this.Columns = columns;
			this.Rows = rows;
			this.Actions = actions;
			this.DropDownColumns = dropDownColumns;
			this.DataTableId = dataTableId;
			this.SortOrderSettings = sortOrderSettings;
			this.ColumnName = columnName;
		}

		[JsonProperty("editModeEnabled")]
		public Boolean EditModeEnabled { get; set; }

		[JsonProperty("finalTableNodeSelected")]
		public Boolean FinalTableNodeSelected { get; set; }

		[JsonProperty("columnMode")]
		public Boolean ColumnMode { get; set; }

		[JsonProperty("columns")]
		public ITableColumn[] Columns { get; set; }

		[JsonProperty("rows")]
		public ITableRow[] Rows { get; set; }

		[JsonProperty("actions")]
		public ITableAction[] Actions { get; set; }

		[JsonProperty("dropDownColumns")]
		public IColumn[] DropDownColumns { get; set; }

		/// <summary>
		/// When null, the whole nested object is omitted rather than written as null.
		/// </summary>
		[JsonProperty("sortOrderSettings", NullValueHandling = NullValueHandling.Ignore)]
		public SortOrderSettings SortOrderSettings { get; set; }

		[JsonProperty("dataTableId")]
		public Guid DataTableId { get; set; }

		[JsonProperty("columnName", NullValueHandling = NullValueHandling.Ignore)]
		public String ColumnName { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static Settings FromJson(string json) {
			return JsonConvert.DeserializeObject<Settings>(json);
		}
	}

	/// <summary>
	/// None of these members use null handling, so every null string or array is written out
	/// explicitly as null.
	/// </summary>
	[TypeScriptDto("DataCanvas/EditProperties", "InitialState")]
	internal class InitialState : IJsonable {

		public InitialState(
			Settings settings,
			String[] selectedColumnItems,
			String[] selectedTableItems,
			String columnsSearchString,
			String columnPropertySearchString,
			String tablePropertySearchString
		) {
			this.Settings = settings;
			this.SelectedColumnItems = selectedColumnItems;
			this.SelectedTableItems = selectedTableItems;
			this.ColumnsSearchString = columnsSearchString;
			this.ColumnPropertySearchString = columnPropertySearchString;
			this.TablePropertySearchString = tablePropertySearchString;
		}

		[JsonProperty("settings")]
		public Settings Settings { get; set; }

		[JsonProperty("selectedColumnItems")]
		public String[] SelectedColumnItems { get; set; }

		[JsonProperty("selectedTableItems")]
		public String[] SelectedTableItems { get; set; }

		[JsonProperty("columnsSearchString")]
		public String ColumnsSearchString { get; set; }

		[JsonProperty("columnPropertySearchString")]
		public String ColumnPropertySearchString { get; set; }

		[JsonProperty("tablePropertySearchString")]
		public String TablePropertySearchString { get; set; }

		/// <summary>
		/// The nested Settings and all of its arrays are serialized in the same call, each child
		/// following its own attributes.
		/// </summary>
		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static InitialState FromJson(string json) {
			return JsonConvert.DeserializeObject<InitialState>(json);
		}
	}
}
