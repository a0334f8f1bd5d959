/*
 * Edits the key columns and key values that pick out the row whose value the Replace Specific
 * Value transformation replaces. The state is three parallel lists: column signatures, parsed
 * values, and rejected input text, all sharing one index per key column. Client commands reach
 * Modify, which changes the lists and calls DoUpdate. GetSettingsCore turns the lists into JSON
 * rows with validation flags, error messages and up to three sample values read from the input
 * view. Read serves candidate columns filtered by a search expression, and UpdatePromptModel
 * passes the lists to the transformation's Replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms;

namespace Elteno.Dxp.Web.Forms.Data {
/// <summary>
/// The prompt control for the Replace Specific Value transformation
/// </summary>
[DoNotUseOutsideAssembly]
internal class ReplaceSpecificValuePromptControl : ReplaceValuesBasePromptControl {

	#region Members

	/// <summary>
	/// Supplies the transformation, the input metadata, the import context and the transformation
	/// view used for sample values.
	/// </summary>
	private readonly TransformationPromptModel<ReplaceSpecificValueTransformation> model;
	/// <summary>
	/// Holds one entry per key column: null when the last input parsed or was empty, otherwise the
	/// rejected text, so it can be shown again and the row marked invalid.
	/// </summary>
	private readonly List<string> invalidRowValuesInputString;
	/// <summary>
	/// Parsed key values, parallel to the signatures; a null entry comes from empty input and is
	/// not treated as an error.
	/// </summary>
	private readonly List<object> rowIdentifyingColumnValues;
	private readonly List<DataColumnSignature> rowIdentifyingColumnSignatures;
	private readonly CxxSession session;
	private readonly GlobalMethodRegistry globalMethodRegistry;
	private readonly IDataPropertyRegistry propertyRegistry;

	#endregion
	#region Constructors

	/// <summary>
	/// Copies the transformation's signatures and values into new local lists, so edits change
	/// these lists and reach the transformation only through UpdatePromptModel.
	/// </summary>
	public ReplaceSpecificValuePromptControl(TransformationPromptModel<ReplaceSpecificValueTransformation> promptModel) : base(promptModel.Transformation, promptModel.InputMeta) {

		this.model = promptModel;

		this.rowIdentifyingColumnSignatures = this.model.Transformation.RowIdentifyingColumnSignatures.ToList();
		this.rowIdentifyingColumnValues = new List<object>(this.model.Transformation.RowIdentifyingColumnValues);

		// We have to keep track of input string for values not possible to parse since the model converts it to null.
		this.invalidRowValuesInputString = new List<string>(promptModel.Transformation.RowIdentifyingColumnSignatures.Count);
		// Pads with nulls to the signature count, so all three lists start aligned and every
		// initial value counts as valid.
		for (int i = 0; i < promptModel.Transformation.RowIdentifyingColumnSignatures.Count; i++) {
			this.invalidRowValuesInputString.Add(null);
		}

		// Fetched once here because GetColumnNameToSampleValuesMap needs them for every cursor it
		// builds.
		this.session = this.model.ImportContext.GetService<CxxSession>();
		this.globalMethodRegistry = this.model.ImportContext.GetService<GlobalMethodRegistry>();
		this.propertyRegistry = this.model.ImportContext.GetService<IDataPropertyRegistry>();
	}

	#endregion

	#region Properties

	public override string Title {
		get { return WebControlResources.ReplaceSpecificValuePromptControl_Title; }
	}

	internal override string HelpTopicId {
		get { return "205039"; }
	}

	public override System.Drawing.Size? MinSize {
		get { return new System.Drawing.Size(380, 340); }
	}

	public override System.Drawing.Size? InitialSize {
		get { return new System.Drawing.Size(380, 340); }
	}

	#endregion

	#region Public methods

	/// <summary>
	/// The base handles its own commands first; each branch below keeps the three lists the same
	/// length and index-aligned, then calls DoUpdate. A missing index argument defaults to 0.
	/// </summary>
	public override void Modify(string method, string args) {

		base.Modify(method, args);

		JsonBundle modifyArgs = JsonSerializer.Deserialize<JsonBundle>(args);

		if (method == "addKeyColumn") {
			string columnName = modifyArgs.GetString("selectedItemName", null);
			// A new key column starts with its data type's default value and no rejected text.
			var signature = new DataColumnSignature(this.InputMeta[columnName]);
			this.rowIdentifyingColumnSignatures.Add(signature);
			this.rowIdentifyingColumnValues.Add(signature.DataType.DefaultValue);
			this.invalidRowValuesInputString.Add(null);
			this.DoUpdate();
		}

		if (method == "updateKeyColumn") {
			int i = modifyArgs.GetInt("indexToModify", 0);
			string columnName = modifyArgs.GetString("selectedItemName", null);
			var newSignature = new DataColumnSignature(this.InputMeta[columnName]);
			var oldSignature = this.rowIdentifyingColumnSignatures[i];
			this.rowIdentifyingColumnSignatures[i] = newSignature;
			// The value is kept only if the data type stays the same; for example, switching
			// between two Integer columns keeps 5, while switching to a String column resets it to
			// the String default.
			if (!oldSignature.DataType.Equals(newSignature.DataType)) {
				this.rowIdentifyingColumnValues[i] = newSignature.DataType.DefaultValue;
				this.invalidRowValuesInputString[i] = null;
			}
			this.DoUpdate();
		}

		if (method == "removeKeyColumn") {
			int indexToRemove = modifyArgs.GetInt("rowIndex", 0);
			this.rowIdentifyingColumnSignatures.RemoveAt(indexToRemove);
			this.rowIdentifyingColumnValues.RemoveAt(indexToRemove);
			this.invalidRowValuesInputString.RemoveAt(indexToRemove);
			this.DoUpdate();
		}

		// Has three outcomes: text that parses replaces the value and clears any rejected text;
		// empty text stores null; text the formatter rejects keeps the previous parsed value and
		// records the text, which marks the row invalid in GetSettingsCore.
		if (method == "setKeyColumnValue") {
			int rowIndex = modifyArgs.GetInt("rowIndex", 0);
			var formatter = ReplaceValuesBaseTransformation.GetGeneralFormatter(this.rowIdentifyingColumnSignatures[rowIndex].DataType);
			string newValueInputString = modifyArgs.GetString("value", null);
			object newValue;
			if (!string.IsNullOrEmpty(newValueInputString) && formatter.TryParse(newValueInputString, out newValue)) {
				this.rowIdentifyingColumnValues[rowIndex] = newValue;
				this.invalidRowValuesInputString[rowIndex] = null;
			} else if (string.IsNullOrEmpty(newValueInputString)) {
				this.rowIdentifyingColumnValues[rowIndex] = null;
				this.invalidRowValuesInputString[rowIndex] = null;
			} else {
				this.invalidRowValuesInputString[rowIndex] = newValueInputString;
			}
			this.DoUpdate();
		}

		if (method == "setWarning") {
			bool warn = modifyArgs.GetBool("warn", false);
			this.model.Transformation.WarnWhenReplacingMultipleValues = warn;
			this.DoUpdate();
		}

		// Only refreshes the prompt; GetSettingsCore loads sample values whenever any key column
		// resolves in the input.
		if (method == "getSampleValues") {
			this.DoUpdate();
		}
	}
	
	/// <summary>
	/// When the expression fails to parse, GetSearchExpression returns null and the filter lets
	/// every candidate through.
	/// </summary>
	public override object Read(string method, string args) {

		var readArgs = JsonSerializer.Deserialize<JsonBundle>(args);
		if (method == "getFilteredColumns") {
			var primaryColumnExpression = readArgs.GetString("expression", null);
			var parsedExpression = GetSearchExpression(primaryColumnExpression);

			Func<DataColumnSignature, bool> filterFunction = delegate(DataColumnSignature dcs) {
				return parsedExpression == null || parsedExpression.Match(dcs, TryGetProperty);
			};

			return GetCategorizedPrimaryColumnCandidates(filterFunction);
		}

		return base.Read(method, args);
	}

	/// <summary>
	/// Returns true only when at least one key column exists, every key column resolves in the
	/// input, and no row holds rejected text; a null value from empty input does not fail the
	/// check.
	/// </summary>
	protected override bool GetSettingsCore(JsonBundle settings) {
		bool allChecksOk = this.rowIdentifyingColumnSignatures.Count > 0;
		var rows = new List<JsonBundle>();
		bool expandKeySection = false;
		var namedInputColumns = new List<IExpressionTransformationInputColumn>();
		for (int i = 0; i < this.rowIdentifyingColumnSignatures.Count; i++) {
			bool namedColumnExists = false;
			var columnSignature = this.rowIdentifyingColumnSignatures[i];
			var rowValue = this.rowIdentifyingColumnValues[i];
			var inputStringValue = this.invalidRowValuesInputString[i];

			bool modelValueValidFlag = rowValue != null;
			bool locallyValidFlag = inputStringValue == null;
			CxxDataColumn referencedColumn;
			if (this.InputMeta.TryGetColumn(columnSignature, out referencedColumn)) {
				namedColumnExists = true;
				namedInputColumns.Add(referencedColumn);
			}
			// Non-short-circuit & so that every row is still built and reported even after one
			// fails.
			allChecksOk &= (namedColumnExists & locallyValidFlag);

			var settingsElement = new JsonBundle();

			string columnErrorMessage;
			string displayName;
			// Any column selector error forces the key section open; the display name is used as
			// the row name in either case.
			if (TryGetColumnSelectorErrorMessage(columnSignature, out columnErrorMessage, out displayName)) {
				settingsElement["columnErrorMessage"] = columnErrorMessage;
				expandKeySection = true;
			}
			settingsElement["name"] = displayName;

			if (!locallyValidFlag) {
				expandKeySection = true;
				settingsElement["valueErrorMessage"] = Elteno.Dxp.Data.Properties.Resources.ReplaceValuesBaseTransformation_Not_a_valid_value;
			}
			// Rejected text takes priority so the user sees what they typed; otherwise the parsed
			// value is formatted, and a null value shows as an empty string.
			settingsElement["value"] = inputStringValue ?? (modelValueValidFlag ? ReplaceValuesBaseTransformation.GetGeneralFormatter(columnSignature.DataType).Format(rowValue) : string.Empty);
			settingsElement["validValue"] = locallyValidFlag;
			rows.Add(settingsElement);
		}

		// Samples are read only when at least one key column resolves, because the map is keyed by
		// the resolved input columns.
		if (namedInputColumns.Count > 0) {
			settings["getSampleValues"] = false;
			Dictionary<string, HashSet<string>> columnNameToSampleValuesMap = GetColumnNameToSampleValuesMap(namedInputColumns);
			foreach (var rowBundle in rows) {
				string columnName = rowBundle.GetString("name", null);
				HashSet<string> columnValues;
				// The lookup uses the row's display name, so a row whose name matches no resolved
				// column gets no sampleValues entry.
				if (columnNameToSampleValuesMap.TryGetValue(columnName, out columnValues)) {
					rowBundle["sampleValues"] = string.Join(", ", columnValues);
				}
			}
		}

		settings["isReplaceSpecificTransformation"] = true;
		settings["primaryColumns"] = rows;
		settings["primaryColumnCandidates"] = GetCategorizedPrimaryColumnCandidates();
		// Opens the section when there are no key columns yet or any row reported an error.
		settings["expandPrimaryKeySection"] = this.rowIdentifyingColumnSignatures.Count == 0 || expandKeySection;
		settings["warn"] = this.model.Transformation.WarnWhenReplacingMultipleValues;

		return allChecksOk;
	}

	/// <summary>
	/// Pre-seeding each name keeps an entry, possibly empty, for every requested column even if the
	/// view yields no valid values for it.
	/// </summary>
	private Dictionary<string, HashSet<string>> GetColumnNameToSampleValuesMap(List<IExpressionTransformationInputColumn> columns) {
		var columnNameToSampleValuesMap = new Dictionary<string, HashSet<string>>();
		foreach (var c in columns) {
			columnNameToSampleValuesMap[c.Name] = new HashSet<string>();
		}

		LoadingView input = this.model.TransformationView.Input;
		CxxViewResult view;
		// On an application thread the prompt service's executor runs the request; otherwise the
		// background variant does. Both ask for a view of at least the first 100 input rows.
		if (ApplicationThread.ApplicationThreadOfCurrentThread != null) {
			view = AsyncExecutor.Execute(this.model.ImportContext.PromptService, tree => input.GetAtLeastFirstNRowsView(tree, 100, LoadingViewRequestOptions.None));
		} else {
			view = AsyncExecutor.ExecuteFromBackgroundThread(tree => input.GetAtLeastFirstNRowsView(tree, 100, LoadingViewRequestOptions.None));
		}

		foreach (var viewColumn in view.Columns) {
			if (columnNameToSampleValuesMap.ContainsKey(viewColumn.Properties.Name)) {
				var formatter = ReplaceValuesBaseTransformation.GetGeneralFormatter(viewColumn.DataType);
				var mapValues = columnNameToSampleValuesMap[viewColumn.Properties.Name];
				// A fresh builder per column binds a value cursor to that column, while the row
				// cursor moves through rows. Reading stops at three distinct formatted values or
				// at the end of the view, and invalid values are skipped. Rows A, A, B, C give {A,
				// B, C} after four rows.
				var builder = new DataRowCursorBuilder(view, this.propertyRegistry, this.globalMethodRegistry, this.session);
				var cursor = builder.Create(viewColumn);
				using (var rowCursor = builder.Build()) {
					while (mapValues.Count < 3 && rowCursor.MoveNext()) {
						if (cursor.IsCurrentValueValid) {
							mapValues.Add(formatter.Format(cursor.CurrentValueAsObject));
						}
					}
				}
			}
		}
		return columnNameToSampleValuesMap;
	}

	/// <summary>
	/// Passes the local key lists, the changed column and the current warning flag to the
	/// transformation.
	/// </summary>
	public override void UpdatePromptModel(object newValue, object previousValue, DataColumnSignature changedColumn) {
		model.Transformation.Replace(
			newValue,
			previousValue,
			this.rowIdentifyingColumnValues,
			changedColumn,
			this.rowIdentifyingColumnSignatures,
			this.model.Transformation.WarnWhenReplacingMultipleValues,
			this.InputMeta);
	}

	#endregion

	#region Dispose

	protected override void Dispose(bool disposing) {

		base.Dispose(disposing);
	}

	#endregion

	/// <summary>
	/// Seeds every category with an empty list so both keys exist. Integer, LongInteger and String
	/// columns go to DataType and all others to Other, and columns already used as keys are dropped
	/// by ordinal name match. Inputs Id (Integer) as a key, Name (String), and one column of
	/// another type give DataType [Name] and Other [that column].
	/// </summary>
	private IEnumerable<KeyValuePair<Category, List<DataColumnSignature>>> GetPrimaryColumnCandidates() {
		var columnsToUse = Enum.GetValues(typeof(Category)).Cast<Category>().ToDictionary(cat => cat, cat => new List<DataColumnSignature>());

		var columnGroups = this.InputMeta.Columns.GroupBy(c =>
			(c.DataType == DataType.Integer || c.DataType == DataType.LongInteger || c.DataType == DataType.String)
			? Category.DataType
			: Category.Other
		);
		foreach (var group in columnGroups) {
			columnsToUse[group.Key] = group.Select(c => new DataColumnSignature(c)).Where(delegate(DataColumnSignature dcs) {
				return !this.rowIdentifyingColumnSignatures.Any(rics => rics.Name.EqualsOrdinal(dcs.Name));
			}).ToList();
		}
		return columnsToUse;
	}

	/// <summary>
	/// A parse failure yields null, which callers treat as "no filter".
	/// </summary>
	private static SearchExpression GetSearchExpression(string expression) {
		try {
			return ExpressionParser.ParseColumnSearchExpression(expression);
		} catch (ExpressionParseException) {
			return null;
		}
	}

	/// <summary>
	/// Resolves the property names a column search expression can refer to, matched
	/// case-insensitively; any other name reports no value.
	/// </summary>
	private static bool TryGetProperty(DataColumnSignature item, string propertyName, out object value) {
		if (propertyName.Equals("Name", StringComparison.OrdinalIgnoreCase)) {
			value = item.Name;
			return true;
		}
		if (propertyName.Equals("DataType", StringComparison.OrdinalIgnoreCase)) {
			value = item.DataType;
			return true;
		}
		if (propertyName.Equals("ExternalId", StringComparison.OrdinalIgnoreCase)) {
			value = item.ExternalIdentifier;
			return true;
		}
		if (propertyName.Equals("ExternalName", StringComparison.OrdinalIgnoreCase)) {
			value = item.ExternalName;
			return true;
		}
		if (propertyName.Equals("ContentType", StringComparison.OrdinalIgnoreCase)) {
			value = item.ContentType;
			return true;
		}
		value = null;
		return false;
	}

	/// <summary>
	/// Binary columns are never offered. The optional filter applies after that, categories left
	/// with no names are omitted, and each group is keyed by its localized category title.
	/// </summary>
	private List<JsonBundle> GetCategorizedPrimaryColumnCandidates(Func<DataColumnSignature, bool> whereFunction = null) {
		var categorizedColumns = GetPrimaryColumnCandidates();
		var result = new List<JsonBundle>();

		Dictionary<Category, string> categoryNames = new Dictionary<Category, string>();
		categoryNames.Add(Category.DataType, WebControlResources.ReplaceSpecificValuePromptControl_ColumnsWithAppropriateDataType);
		categoryNames.Add(Category.Other, WebControlResources.ReplaceSpecificValuePromptControl_OtherColumns);

		foreach (var categoryCandidates in categorizedColumns) {
			var names = categoryCandidates.Value
				.Where(dcs => dcs.DataType != DataType.Binary)
				.Where(whereFunction ?? (c => true))
				.Select(c => c.Name);

			if (names.Any()) {
				JsonBundle categoryCollection = new JsonBundle();
				categoryCollection["key"] = categoryNames[categoryCandidates.Key];
				categoryCollection["values"] = names;
				result.Add((categoryCollection));
			}
		}

		return result;
	}

	private enum Category {
		DataType,
		Other
	}
}
}
