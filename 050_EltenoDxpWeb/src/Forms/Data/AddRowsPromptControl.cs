/*
 * Builds the web prompt for adding rows from a second table, letting the user map columns and
 * choose how a row-origin column is recorded. Each prompt state is an immutable AddRowsState,
 * while the origin choices (none, existing or new column, its name, the labels for original and
 * added rows, automatic matching) live in mutable fields on the control. Client commands reach
 * HandleModify, which updates one of those fields and then calls SetNewSettings. SetNewSettings
 * rebuilds the AddRowsSettings from the column map and those fields, recomputes the configuration
 * result and returns a fresh state. Previews are computed separately and capped at the state's
 * input row count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using static Elteno.Dxp.Data.Producers.AddRowsImplementation;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data {
	[DoNotUseOutsideAssembly]
	sealed class AddRowsPromptControl : AddRowsColumnsPromptControlBase<AddRowsPromptControl.AddRowsState> {
		/// <summary>
		/// Immutable snapshot of the prompt: every With method returns a new instance that copies
		/// all other values. The base constructor is always given null for the
		/// unmatched-original-columns search expression.
		/// </summary>
		internal class AddRowsState : ModelState {

			internal AddRowsState(int inputRowCount, SearchExpression matchSearchExpression, SearchExpression includeSearchExpression, SearchExpression unmatchedAddedColumnsSearchExpression, AddRowsSettings currentSettings, AddRowsConfigurationResult configurationResult) : base(inputRowCount, matchSearchExpression, includeSearchExpression, null, unmatchedAddedColumnsSearchExpression, configurationResult) {
				CurrentSettings = currentSettings;
				ConfigurationResult = configurationResult;
			}

			/// <summary>
			/// Delegates to CurrentSettings, so reading it on a state built with null settings
			/// would throw; CreateInitialState therefore reads the map from the model settings
			/// rather than from its draft state.
			/// </summary>
			internal override IDictionary<DataColumnSignature, DataColumnSignature> Map {
				get {
					return CurrentSettings.Map;
				}
			}

			internal override IReadOnlyList<DataColumnSignature> IgnoredColumns {
				get {
					return CurrentSettings.IgnoredColumns;
				}
			}

			internal AddRowsSettings CurrentSettings { get; private set; }

			internal AddRowsConfigurationResult ConfigurationResult { get; private set; }

			internal override AddRowsState WithInputRowCount(int rowCount) {
				return new AddRowsState(rowCount, MatchSearchExpression, IncludeSearchExpression, UnmatchedAddedColumnsSearchExpression, CurrentSettings, ConfigurationResult);
			}

			internal override AddRowsState WithUnmatchedOriginalColumnsSearchExpression(SearchExpression searchExpression) {
				// The constructor has no slot for this expression, so the value must be null; the
				// returned copy keeps every other value unchanged.
				Robustness.Validate((object)searchExpression == null, "Should not have any search expression for unmatched original columns");
				return new AddRowsState(InputRowCount, MatchSearchExpression, IncludeSearchExpression, UnmatchedAddedColumnsSearchExpression, CurrentSettings, ConfigurationResult);
			}

			internal override AddRowsState WithUnmatchedAddedColumnsSearchExpression(SearchExpression searchExpression) {
				return new AddRowsState(InputRowCount, MatchSearchExpression, IncludeSearchExpression, searchExpression, CurrentSettings, ConfigurationResult);
			}

			internal override AddRowsState WithIncludeSearchExpression(SearchExpression includeSearchExpression) {
				return new AddRowsState(InputRowCount, MatchSearchExpression, includeSearchExpression, UnmatchedAddedColumnsSearchExpression, CurrentSettings, ConfigurationResult);
			}

			internal override AddRowsState WithMatchSearchExpression(SearchExpression matchSearchExpression) {
				return new AddRowsState(InputRowCount, matchSearchExpression, IncludeSearchExpression, UnmatchedAddedColumnsSearchExpression, CurrentSettings, ConfigurationResult);
			}
		}

		/// <summary>
		/// Kept as the concrete model type so settings can be read in the constructor and written
		/// back in OkSettings.
		/// </summary>
		private readonly AddRowsPromptModel promptModel;

		private readonly string defaultNewOriginColumnName;
		/// <summary>
		/// The fields below hold the user's origin choices between commands; SetNewSettings reads
		/// them each time, so a handler must set its field before calling it.
		/// </summary>
		private string newOriginColumnName;

		/// <summary>
		/// Not cleared when switching to another origin type, so a previous existing-column choice
		/// is remembered if the user switches back.
		/// </summary>
		private string existingOriginColumnName;

		private readonly string defaultOriginColumnNewValues;
		private string originColumnNewValues;

		private readonly string defaultOriginColumnOriginalValues;
		private string originColumnOriginalValues;

		private OriginType currentType;

		private bool useAutoMatch;

		/// <summary>
		/// Picks the starting origin type from the saved settings: a created source column means
		/// New, an empty source column name means None, and any other name means Existing. Only the
		/// New branch takes the original-row label from the settings; the others start from the
		/// resource default.
		/// </summary>
		public AddRowsPromptControl(AddRowsPromptModel promptModel) : base(promptModel, "AddRowsPromptControl", promptModel.DialogTitle) {
			this.promptModel = promptModel;
			if (this.promptModel.Settings.CreateNewSourceColumn) {
				currentType = OriginType.New;
				newOriginColumnName = this.promptModel.Settings.RowSourceColumnName;
				existingOriginColumnName = null;
				originColumnNewValues = this.promptModel.Settings.NewRowSourceValue;
				originColumnOriginalValues = this.promptModel.Settings.OriginalRowSourceValue;
			} else if (string.IsNullOrEmpty(this.promptModel.Settings.RowSourceColumnName)) {
				currentType = OriginType.None;
				newOriginColumnName = AddRowsAction.DefaultOriginColumnName;
				existingOriginColumnName = null;
				originColumnNewValues = this.promptModel.OriginNewRowsValue;
				originColumnOriginalValues = Elteno.Dxp.Data.Properties.Resources.AddRowsDefaultOriginalValue;
			} else {
				currentType = OriginType.Existing;
				newOriginColumnName = AddRowsAction.DefaultOriginColumnName;
				existingOriginColumnName = this.promptModel.Settings.RowSourceColumnName;
				originColumnNewValues = this.promptModel.Settings.NewRowSourceValue;
				originColumnOriginalValues = Elteno.Dxp.Data.Properties.Resources.AddRowsDefaultOriginalValue;
			}

			// Defaults are captured after the branch, so they reflect the starting settings and
			// not later edits; they are sent to the client in GetOriginInformation.
			defaultNewOriginColumnName = newOriginColumnName;
			defaultOriginColumnNewValues = originColumnNewValues;
			defaultOriginColumnOriginalValues = originColumnOriginalValues;

			useAutoMatch = this.promptModel.Settings.PerformAutomaticMatch;
		}

		protected override bool AllowMatchOnNonSimpleDataTypes {
			get {
				return true;
			}
		}

		protected override AddRowsState CreateInitialState(DataManager snapshotDataManager) {
			// A draft with an input row count of 15 and no search expressions or settings;
			// SetNewSettings fills in the settings and configuration result.
			AddRowsState roughDraft = new AddRowsState(15, null, null, null, null, null);
			return SetNewSettings(promptModel.Settings.Map, promptModel.Settings.IgnoredColumns, roughDraft, snapshotDataManager);
		}

		protected override void OkSettings(AddRowsState snapshotState) {
			AddRowsSettings addRowsSettings = snapshotState.CurrentSettings;
			// When automatic matching is on, the settings must already carry that flag, since
			// SetNewSettings builds them from useAutoMatch; the settings are then passed through
			// WithPerformAutomaticMatching before being stored.
			if (useAutoMatch) {
				Robustness.Validate(addRowsSettings.PerformAutomaticMatch, "Expected automatic match in settings object.");
				addRowsSettings = addRowsSettings.WithPerformAutomaticMatching();
			}
			promptModel.Settings = addRowsSettings;
		}

		protected override void CreateJsonSettingsCore(JsonBundle settings, AddRowsState snapshotState) {
			settings["originInformation"] = GetOriginInformation(snapshotState);
			// Read from the state's settings, which match useAutoMatch because SetNewSettings
			// builds them from that field.
			settings["useAutoMatch"] = snapshotState.CurrentSettings.PerformAutomaticMatch;
		}

		protected override string GetIncludeAdditionalColumnsDescription(int numberOfIncluded, int totalAvailable) {
			// With no columns available a separate message is shown; otherwise, for example, 3 of
			// 7 columns included gives the formatted description with 3 and 7.
			if (totalAvailable == 0) {
				return WebControlResources.AddRowsIncludeDescription_NoAvailable;
			}

			return Localization.Format(WebControlResources.AddRowsIncludeDescription, numberOfIncluded, totalAvailable);
		}

		protected override List<Pair<string, ColorInfo>> GetLegendItems() {
			return new List<Pair<string, ColorInfo>> {
				new Pair<string, ColorInfo>(WebControlResources.AddRowsColumnsLegendOriginalData, GetOriginalDataColor()),
				new Pair<string, ColorInfo>(WebControlResources.AddRowsColumnsLegendNewData, GetNewDataColor())
			};
		}

		/// <summary>
		/// Computes the added-rows preview and colors its cells so that original rows and added
		/// rows can be told apart, matching the legend colors.
		/// </summary>
		protected override CxxViewResult CreatePreviewDataView(AddRowsState snapshotState, DataManager dataManager, out TableCellMapStyling styling) {
			CxxViewResult originalView = OriginalViewResult;
			AddRowsConfigurationResult result;
			// The preview is calculated in Data mode and is capped at InputRowCount rows for
			// both inputs. The full configuration is calculated in SetNewSettings instead.
			CxxViewResult rowsAdded = AddRowsImplementation.CalculateResult(snapshotState.CurrentSettings, originalView, AddedViewWithLimitedRows, new PartialDataLoadReport(), promptModel.Session, promptModel.GlobalMethodRegistry, dataManager.Properties, false, AddRowsImplementation.CalculationMode.Data, out Dictionary<string, Pair<bool, bool>> addedColumnMap, out result, out _, snapshotState.InputRowCount, snapshotState.InputRowCount);

			ColorInfo originalColor = GetOriginalDataColor();
			ColorInfo addedColor = GetNewDataColor();
			// Rows are colored in two consecutive bands: with 100 original rows, 8 added rows and
			// an input count of 15, original rows are 0 to 14 and added rows 15 to 22.
			int originalRowCountToColor = Math.Min(originalView.RowCount, snapshotState.InputRowCount);
			int addedRowCountToColor = Math.Min(AddedViewWithLimitedRows.RowCount, snapshotState.InputRowCount);
			Range<int> originalRowIndices = new Range<int>(0, originalRowCountToColor - 1);
			Range<int> addedRowIndices = new Range<int>(originalRowCountToColor, originalRowCountToColor + addedRowCountToColor - 1);
			styling = new TableCellMapStyling();
			// Columns missing from addedColumnMap get no color; otherwise First colors the
			// column's original rows and Second its added rows, so a column can get one band, both
			// or neither.
			for (int i = 0; i < rowsAdded.View.ColumnNames.Count; i++) {
				if (addedColumnMap.TryGetValue(rowsAdded.View.ColumnNames[i], out Pair<bool, bool> columnType)) {
					if (columnType.First) {
						styling.AddStyling(i, originalRowIndices, originalColor, Color.Black, false);
					}
					if (columnType.Second) {
						styling.AddStyling(i, addedRowIndices, addedColor, Color.White, false);
					}
				}
			}
			return rowsAdded;
		}

		protected override AddRowsState HandleModify(string method, JsonBundle args, AddRowsState snapshotState, out bool updatePreview) {
			// Every recognized command changes the settings, so the preview is always refreshed;
			// an unknown method name throws.
			updatePreview = true;
			if (method.Equals("switchToNoneOriginColumn", StringComparison.Ordinal)) {
				return SwitchToNoneOriginColumn(snapshotState);
			}
			if (method.Equals("switchToNewOriginColumn", StringComparison.Ordinal)) {
				return SwitchToNewOriginColumn(snapshotState);
			}
			if (method.Equals("switchToExistingOriginColumn", StringComparison.Ordinal)) {
				return SwitchToExistingOriginColumn(snapshotState);
			}
			if (method.Equals("setNewOriginColumnName", StringComparison.Ordinal)) {
				return SetNewOriginColumnName(GetString(args, "value"), snapshotState);
			}
			if (method.Equals("setExistingOriginColumnName", StringComparison.Ordinal)) {
				return SetExistingOriginColumnName(GetString(args, "value"), snapshotState);
			}
			if (method.Equals("setOriginalRowValues", StringComparison.Ordinal)) {
				return SetOriginalRowValues(GetString(args, "value"), snapshotState);
			}
			if (method.Equals("setNewRowValues", StringComparison.Ordinal)) {
				return SetNewRowValues(GetString(args, "value"), snapshotState);
			}
			if (method.Equals("toggleAutoMatch", StringComparison.Ordinal)) {
				return ToggleAutoMatch(snapshotState);
			}
			throw new InvalidOperationException("Unrecognized method: " + method);
		}

		private AddRowsState SwitchToNoneOriginColumn(AddRowsState snapshotState) {
			currentType = OriginType.None;
			return SetNewSettings(snapshotState.Map, snapshotState.IgnoredColumns, snapshotState);
		}

		private AddRowsState SwitchToNewOriginColumn(AddRowsState snapshotState) {
			currentType = OriginType.New;
			return SetNewSettings(snapshotState.Map, snapshotState.IgnoredColumns, snapshotState);
		}

		private AddRowsState SwitchToExistingOriginColumn(AddRowsState snapshotState) {
			// Switching to Existing is only valid when the configuration lists at least one usable
			// existing column.
			OriginConfiguration originConfiguration = snapshotState.ConfigurationResult.OriginConfiguration;
			Robustness.ValidateHasElements(originConfiguration.AvailableExistingColumns, "Can't switch to existing if there are none available");
			currentType = OriginType.Existing;
			// Keeps the remembered existing column only when it is still among the available ones;
			// otherwise the first available column is chosen.
			if (string.IsNullOrWhiteSpace(existingOriginColumnName) || !originConfiguration.AvailableExistingColumns.Contains(existingOriginColumnName)) {
				existingOriginColumnName = originConfiguration.AvailableExistingColumns.First();
			}
			return SetNewSettings(snapshotState.Map, snapshotState.IgnoredColumns, snapshotState);
		}

		private AddRowsState SetNewOriginColumnName(string name, AddRowsState snapshotState) {
			newOriginColumnName = name;
			return SetNewSettings(snapshotState.Map, snapshotState.IgnoredColumns, snapshotState);
		}

		private AddRowsState SetExistingOriginColumnName(string name, AddRowsState snapshotState) {
			existingOriginColumnName = name;
			return SetNewSettings(snapshotState.Map, snapshotState.IgnoredColumns, snapshotState);
		}

		private AddRowsState SetOriginalRowValues(string value, AddRowsState snapshotState) {
			originColumnOriginalValues = value;
			return SetNewSettings(snapshotState.Map, snapshotState.IgnoredColumns, snapshotState);
		}

		private AddRowsState SetNewRowValues(string value, AddRowsState snapshotState) {
			originColumnNewValues = value;
			return SetNewSettings(snapshotState.Map, snapshotState.IgnoredColumns, snapshotState);
		}

		private AddRowsState ToggleAutoMatch(AddRowsState snapshotState) {
			// Flips the field rather than reading the state, so the new value takes effect when
			// SetNewSettings rebuilds the settings.
			useAutoMatch = !useAutoMatch;
			return SetNewSettings(snapshotState.Map, snapshotState.IgnoredColumns, snapshotState);
		}

		/// <summary>
		/// Builds the JSON the client uses to draw the origin section: the chosen type, a
		/// description, the values for each type and the defaults captured in the constructor.
		/// </summary>
		private JsonBundle GetOriginInformation(AddRowsState state) {
			JsonBundle result = new JsonBundle();

			string description;
			OriginConfiguration originConfiguration = state.ConfigurationResult.OriginConfiguration;
			List<string> availableExistingColumns = originConfiguration.AvailableExistingColumns;
			switch (currentType) {
				case OriginType.New:
					result["newColumnName"] = state.CurrentSettings.RowSourceColumnName;
					description = Localization.Format(WebControlResources.AddRowsOriginDescription_NewColumn, state.CurrentSettings.RowSourceColumnName);
					break;
				case OriginType.Existing:
					// When the chosen existing column is missing or has the wrong data type, the
					// description names the column from the settings, because no valid index into
					// the available list exists.
					bool hasError = originConfiguration.ExistingIsMissing || originConfiguration.ExistingHasWrongDataType;
					result["hasError"] = hasError;
					if (hasError) {
						result["errorDescription"] = originConfiguration.ExistingIsMissing ? WebControlResources.AddRowsOriginDescription_ExistingColumn_Missing : WebControlResources.AddRowsOriginDescription_ExistingColumn_WrongDataType;
						description = Localization.Format(WebControlResources.AddRowsOriginDescription_ExistingColumn, state.CurrentSettings.RowSourceColumnName);
					} else {
						// The index of the selected column within availableExistingColumns, used
						// both for the client selection and for the description text.
						int existingIndex = originConfiguration.SelectedExistingColumn;
						result["existingSelectedIndex"] = existingIndex;
						description = Localization.Format(WebControlResources.AddRowsOriginDescription_ExistingColumn, availableExistingColumns[existingIndex]);
					}
					result["availableExistingColumns"] = availableExistingColumns;
					break;
				case OriginType.None:
					description = WebControlResources.AddRowsOriginDescription_NoneSpecified;
					break;
				default:
					throw new EnumNotImplementedException<OriginType>(currentType);
			}
			result["setting"] = currentType.ToString();
			result["description"] = description;
			// Lets the client offer the Existing option only when at least one column can be used.
			result["canUseExisting"] = availableExistingColumns.Count > 0;
			result["originalRowSourceValue"] = state.CurrentSettings.OriginalRowSourceValue;
			result["newRowSourceValue"] = state.CurrentSettings.NewRowSourceValue;
			result["defaultNewColumnName"] = defaultNewOriginColumnName;
			result["defaultOriginalRowSourceValue"] = defaultOriginColumnOriginalValues;
			result["defaultNewRowSourceValue"] = defaultOriginColumnNewValues;
			return result;
		}

		/// <summary>
		/// The base class calls this overload; it takes the data manager from the prompt model,
		/// whereas CreateInitialState passes a snapshot data manager directly.
		/// </summary>
		protected override AddRowsState SetNewSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns, AddRowsState snapshotState) {
			return SetNewSettings(map, ignoredColumns, snapshotState, ((DataRecommendationPromptModel)promptModel).DataManager);
		}

		private AddRowsState SetNewSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns, AddRowsState snapshotState, DataManager dataManager) {
			// Create a settings object using our current manually mapped columns and our origin options.
			AddRowsSettings addRows = new AddRowsSettings(map, ignoredColumns, useAutoMatch);
			// Existing passes only the label for added rows, New passes both labels plus the
			// column name, and None leaves the settings without a source column.
			OriginType originType = currentType;
			switch (originType) {
				case OriginType.Existing:
					addRows = addRows.WithExistingRowSourceColumn(existingOriginColumnName, originColumnNewValues);
					break;
				case OriginType.New:
					addRows = addRows.WithCreatedRowSourceColumn(newOriginColumnName, originColumnNewValues, originColumnOriginalValues);
					break;
				case OriginType.None:
					break;
				default:
					throw new EnumNotImplementedException<OriginType>(currentType);
			}

			// Runs in configuration mode with no row limits, so the configuration reflects all
			// rows; only configurationResult is kept and the other outputs are discarded.
			AddRowsImplementation.CalculateResult(addRows, OriginalViewResult, AddedViewWithLimitedRows, new PartialDataLoadReport(), promptModel.Session, promptModel.GlobalMethodRegistry, dataManager.Properties, false, AddRowsImplementation.CalculationMode.ConfigurationResult, out Dictionary<string, Pair<bool, bool>> addedColumnMap, out AddRowsConfigurationResult configurationResult, out Pair<ResultProperties, ImmutableList<ImmutableDataColumnProperties>> _, int.MaxValue, int.MaxValue);

			// Keeps the row count and all search expressions from the incoming state and replaces
			// only the settings and configuration result.
			return new AddRowsState(snapshotState.InputRowCount, snapshotState.MatchSearchExpression, snapshotState.IncludeSearchExpression, snapshotState.UnmatchedAddedColumnsSearchExpression, addRows, configurationResult);
		}

		/// <summary>
		/// The ways the origin of each row can be recorded; the names are sent to the client as the
		/// "setting" value.
		/// </summary>
		enum OriginType {
			None,
			Existing,
			New
		}
	}
}
