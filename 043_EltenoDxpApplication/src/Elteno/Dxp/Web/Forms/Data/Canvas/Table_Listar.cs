/*
 * Defines the JSON payloads of a tables overview: InitialState wraps an ITableListSettings
 * together with search text and selected row ids. ITableListSettings nests arrays of ITableColumn,
 * ITableRow and ITableAction plus an optional sort setting. Columns may carry an ILink and actions
 * an IConfirmationDialogSettings, and both are left out of the output when null. StatusBarSettings
 * holds three counts, and TableOverviewSettings holds a tab index and four Guids. Each class
 * writes itself with Json.NET under its JsonProperty names and reads itself back through its
 * static FromJson.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Web.Forms.Data.Canvas {
	/// <summary>
	/// This column adds IsNumeric and an optional Link to what the EditProperties ITableColumn has;
	/// inside this namespace the bare name resolves here, so ITableListSettings uses this version.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "ITableColumn")]
	internal class ITableColumn : IJsonable {

		/// <summary>
		/// Json.NET deserializes through this constructor, matching keys to parameter names
		/// regardless of case; a missing isNumeric becomes false and the optional arguments become
		/// null.
		/// </summary>
		public ITableColumn(
			String heading,
			Boolean isNumeric,
			String tooltip = default(string),
			ILink link = default(ILink),
			int? width = default(int?),
			int? flexGrow = default(int?)
		) {
			this.Heading = heading;
			this.IsNumeric = isNumeric;
			this.Tooltip = tooltip;
			this.Link = link;
			this.Width = width;
			this.FlexGrow = flexGrow;
		}

		[JsonProperty("heading")]
		public String Heading { get; set; }

		[JsonProperty("tooltip", NullValueHandling = NullValueHandling.Ignore)]
		public String Tooltip { get; set; }

		[JsonProperty("isNumeric")]
		public Boolean IsNumeric { get; set; }

		/// <summary>
		/// A null link drops the key entirely, while a set link nests as an object holding command
		/// and toolipFormatString.
		/// </summary>
		[JsonProperty("link", NullValueHandling = NullValueHandling.Ignore)]
		public ILink Link { get; set; }

		[JsonProperty("width", NullValueHandling = NullValueHandling.Ignore)]
		public int? Width { get; set; }

		[JsonProperty("flexGrow", NullValueHandling = NullValueHandling.Ignore)]
		public int? FlexGrow { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static ITableColumn FromJson(string json) {
			return JsonConvert.DeserializeObject<ITableColumn>(json);
		}
	}

	/// <summary>
	/// Both fields are always written, null or not, and the JSON key is spelled toolipFormatString,
	/// so a client must use that exact name.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "ILink")]
	internal class ILink : IJsonable {

		/// <summary>
		/// The parameter name matches that JSON key, which is what lets Json.NET bind it during
		/// deserialization.
		/// </summary>
		public ILink(
			String command,
			String toolipFormatString
		) {
			this.Command = command;
			this.ToolipFormatString = toolipFormatString;
		}

		[JsonProperty("command")]
		public String Command { get; set; }

		[JsonProperty("toolipFormatString")]
		public String ToolipFormatString { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static ILink FromJson(string json) {
			return JsonConvert.DeserializeObject<ILink>(json);
		}
	}

	[TypeScriptDto("DataCanvas/DataTablesOverview", "ITableRow")]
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
	/// This action adds a Command string and an optional confirmation dialog; a null dialog leaves
	/// no confirmationDialog key, so the key appears only on actions that carry a dialog.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "ITableAction")]
	internal class ITableAction : IJsonable {

		public ITableAction(
			String text,
			String tooltip,
			Boolean enabled,
			String command,
			IConfirmationDialogSettings confirmationDialog = default(IConfirmationDialogSettings)
		) {
			this.Text = text;
			this.Tooltip = tooltip;
			this.Enabled = enabled;
			this.Command = command;
			this.ConfirmationDialog = confirmationDialog;
		}

		[JsonProperty("text")]
		public String Text { get; set; }

		[JsonProperty("tooltip")]
		public String Tooltip { get; set; }

		[JsonProperty("enabled")]
		public Boolean Enabled { get; set; }

		[JsonProperty("command")]
		public String Command { get; set; }

		[JsonProperty("confirmationDialog", NullValueHandling = NullValueHandling.Ignore)]
		public IConfirmationDialogSettings ConfirmationDialog { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static ITableAction FromJson(string json) {
			return JsonConvert.DeserializeObject<ITableAction>(json);
		}
	}

	/// <summary>
	/// Title and text are always written, so a dialog with a null title still serializes as
	/// {"title":null,"text":...}.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "IConfirmationDialogSettings")]
	internal class IConfirmationDialogSettings : IJsonable {

		public IConfirmationDialogSettings(
			String title,
			String text
		) {
			this.Title = title;
			this.Text = text;
		}

		[JsonProperty("title")]
		public String Title { get; set; }

		[JsonProperty("text")]
		public String Text { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static IConfirmationDialogSettings FromJson(string json) {
			return JsonConvert.DeserializeObject<IConfirmationDialogSettings>(json);
		}
	}

	/// <summary>
	/// Only sortOrderSettings is optional here; columns, rows and actions are written as null when
	/// unset rather than being omitted.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "ITableListSettings")]
	internal class ITableListSettings : IJsonable {

		public ITableListSettings(
			ITableColumn[] columns,
			ITableRow[] rows,
			ITableAction[] actions,
			SortOrderSettings sortOrderSettings = default(SortOrderSettings)
		) {
			this.Columns = columns;
			this.Rows = rows;
			this.Actions = actions;
			this.SortOrderSettings = sortOrderSettings;
		}

		[JsonProperty("columns")]
		public ITableColumn[] Columns { get; set; }

		[JsonProperty("rows")]
		public ITableRow[] Rows { get; set; }

		[JsonProperty("actions")]
		public ITableAction[] Actions { get; set; }

		[JsonProperty("sortOrderSettings", NullValueHandling = NullValueHandling.Ignore)]
		public SortOrderSettings SortOrderSettings { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static ITableListSettings FromJson(string json) {
			return JsonConvert.DeserializeObject<ITableListSettings>(json);
		}
	}

	/// <summary>
	/// A single Guid is wrapped in an object, so its JSON is {"id":"..."} rather than a bare
	/// string.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "IDataTableIdentifier")]
	internal class IDataTableIdentifier : IJsonable {

		public IDataTableIdentifier(
			Guid id
		) {
			this.Id = id;
		}

		[JsonProperty("id")]
		public Guid Id { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static IDataTableIdentifier FromJson(string json) {
			return JsonConvert.DeserializeObject<IDataTableIdentifier>(json);
		}
	}

	/// <summary>
	/// SearchText and SelectedItems are always written, and the selected items are strings, the
	/// same type as ITableRow.Id.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "InitialState")]
	internal class InitialState : IJsonable {

		public InitialState(
			ITableListSettings tableList,
			String searchText,
			String[] selectedItems
		) {
			this.TableList = tableList;
			this.SearchText = searchText;
			this.SelectedItems = selectedItems;
		}

		[JsonProperty("tableList")]
		public ITableListSettings TableList { get; set; }

		[JsonProperty("searchText")]
		public String SearchText { get; set; }

		[JsonProperty("selectedItems")]
		public String[] SelectedItems { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// This throws on malformed JSON or a null argument, and the literal null returns null.
		/// </summary>
		public static InitialState FromJson(string json) {
			return JsonConvert.DeserializeObject<InitialState>(json);
		}
	}

	/// <summary>
	/// These are three ints with no range check, and any of them missing from incoming JSON
	/// deserializes to 0.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "StatusBarSettings")]
	internal class StatusBarSettings : IJsonable {

		public StatusBarSettings(
			int tableCount,
			int tablePropCount,
			int columnPropCount
		) {
			this.TableCount = tableCount;
			this.TablePropCount = tablePropCount;
			this.ColumnPropCount = columnPropCount;
		}

		[JsonProperty("tableCount")]
		public int TableCount { get; set; }

		[JsonProperty("tablePropCount")]
		public int TablePropCount { get; set; }

		[JsonProperty("columnPropCount")]
		public int ColumnPropCount { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static StatusBarSettings FromJson(string json) {
			return JsonConvert.DeserializeObject<StatusBarSettings>(json);
		}
	}

	/// <summary>
	/// SelectedTab is an int with no bounds enforced here; the four Guids are written in hyphenated
	/// text form and take their default value when missing.
	/// </summary>
	[TypeScriptDto("DataCanvas/DataTablesOverview", "TableOverviewSettings")]
	internal class TableOverviewSettings : IJsonable {

		public TableOverviewSettings(
			int selectedTab,
			Guid tablesId,
			Guid tablePropsId,
			Guid columnPropsId,
			Guid statusBarId
		) {
			this.SelectedTab = selectedTab;
			this.TablesId = tablesId;
			this.TablePropsId = tablePropsId;
			this.ColumnPropsId = columnPropsId;
			this.StatusBarId = statusBarId;
		}

		[JsonProperty("selectedTab")]
		public int SelectedTab { get; set; }

		[JsonProperty("tablesId")]
		public Guid TablesId { get; set; }

		[JsonProperty("tablePropsId")]
		public Guid TablePropsId { get; set; }

		[JsonProperty("columnPropsId")]
		public Guid ColumnPropsId { get; set; }

		[JsonProperty("statusBarId")]
		public Guid StatusBarId { get; set; }

		public String ToJson() {
			return JsonConvert.SerializeObject(this);
		}

		public static TableOverviewSettings FromJson(string json) {
			return JsonConvert.DeserializeObject<TableOverviewSettings>(json);
		}
	}
}
