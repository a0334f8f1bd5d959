/*
 * Drives the add-columns (join) dialog by keeping an immutable AddColumnsState that pairs the
 * current AddColumnsSettings with a configuration result. Each edit (join type, match-on-null,
 * column map or ignored columns) goes through SetNewSettings, which recomputes that result in
 * ConfigurationResult mode with unlimited rows. The preview is built separately in Data mode using
 * the state's input row count. Its columns are then reordered into unmatched original, matched,
 * and newly added groups, each given its own color. OkSettings copies the chosen settings back to
 * the prompt model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Operations;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Prompt that controls the add columns operation.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class AddColumnsPromptControl : AddRowsColumnsPromptControlBase<AddColumnsPromptControl.AddColumnsState>
    {
        /// <summary>
        /// Source of the starting settings, session, method registry, data manager and row-count
        /// limit; OkSettings writes the accepted settings back into it.
        /// </summary>
        private readonly AddColumnsPromptModel promptModel;

        /// <summary>
        /// Creates a new AddColumnsPromptControl.
        /// </summary>
        /// <param name="promptModel">The prompt model.</param>
        public AddColumnsPromptControl(AddColumnsPromptModel promptModel)
            : base(promptModel, "AddColumnsPromptControl", promptModel.DialogTitle)
        {
            this.promptModel = promptModel;
        }

        /// <inheritdoc/>
        protected override bool AllowMatchOnNonSimpleDataTypes { get { return false; } }

        /// <inheritdoc/>
        protected override AddColumnsState CreateInitialState(DataManager snapshotDataManager)
        {
            // Starts with an input row count of 1000 and no search expressions, settings or
            // configuration result; SetNewSettings then fills in the model's settings and computes
            // the matching configuration result, so the returned state is complete.
            var state = new AddColumnsState(1000, null, null, null, null, null, null);
            return SetNewSettings(promptModel.Settings, state, snapshotDataManager);
        }

        /// <inheritdoc/>
        protected override void OkSettings(AddColumnsState snapshotState)
        {
            // Only the settings leave the dialog; the row count and search expressions in the
            // state are not stored in the model.
            promptModel.Settings = snapshotState.CurrentSettings;
        }

        /// <inheritdoc/>
        protected override void CreateJsonSettingsCore(JsonBundle settings, AddColumnsState snapshotState)
        {
            // Define which JoinTypes to show
            var displayedJoinTypes = new List<KeyValuePair<string, string>>();
            // Stays -1 when no listed join type equals the current one. Otherwise it holds that
            // type's position in OrderedJoinTypes; for example, FullOuterJoin gives 2.
            int selectedJoinType = -1;
            int index = 0;
            foreach (JoinType joinType in OrderedJoinTypes)
            {
                if (joinType == snapshotState.CurrentSettings.JoinType)
                {
                    selectedJoinType = index;
                }
                // The key is the enum name, which HandleModify parses back with Enum.TryParse when
                // the client sends setJoinType; the value is the localized label.
                displayedJoinTypes.Add(new KeyValuePair<string, string>(joinType.ToString(), GetJoinTypeDisplayName(joinType)));
                index++;
            }

            settings["availableJoinTypes"] = displayedJoinTypes;
            settings["selectedJoinTypeIndex"] = selectedJoinType;
            settings["matchOnNull"] = snapshotState.CurrentSettings.TreatEmptyValuesAsEqual;
            settings["allowChangeInputRowCount"] = true;
            settings["maxInputRowCount"] = promptModel.MaxInputRowCount;

            // True when every additional column configuration is ignored, and also when there are
            // none at all.
            if (!snapshotState.ConfigurationResult.AdditionalColumnConfigurations.Any(col => !col.IsIgnored))
            {
                settings["showNoColumnsAddedInformation"] = true;
            }
            // The dialog counts as valid only while at least one column pair is mapped.
            settings["isValid"] = snapshotState.Map.Count > 0;
        }

        /// <inheritdoc />
        protected override string GetIncludeAdditionalColumnsDescription(int numberOfIncluded, int totalAvailable)
        {
            // With nothing available, a separate text is used instead of formatting something like
            // "0 of 0".
            if (totalAvailable == 0)
            {
                return WebControlResources.AddColumnsIncludeDescription_NoAvailable;
            }
            return Localization.Format(WebControlResources.AddColumnsIncludeDescription, numberOfIncluded, totalAvailable);
        }

        /// <inheritdoc />
        protected override List<Pair<string, ColorInfo>> GetLegendItems()
        {
            // The legend order matches the order of the preview column groups built in
            // CreatePreviewDataView: original, matched, then new.
            return new List<Pair<string, ColorInfo>>
            {
                new Pair<string, ColorInfo>(WebControlResources.AddRowsColumnsLegendOriginalData, GetOriginalDataColor()),
                new Pair<string, ColorInfo>(WebControlResources.AddColumnsLegendMatchedData, GetMatchedDataColor()),
                new Pair<string, ColorInfo>(WebControlResources.AddRowsColumnsLegendNewData, GetNewDataColor())
            };
        }

        /// <summary>
        /// Any JoinType without a case here throws, so a new enum value must get a display name
        /// before it can be listed.
        /// </summary>
        internal static string GetJoinTypeDisplayName(JoinType joinType)
        {
            switch (joinType)
            {
                case JoinType.InnerJoin:
                    return Elteno.Dxp.Data.Properties.Resources.DataTableHistory_JoinTypeInnerJoin;
                case JoinType.LeftOuterJoin:
                    return Elteno.Dxp.Data.Properties.Resources.DataTableHistory_JoinTypeLeftOuterJoin;
                case JoinType.RightOuterJoin:
                    return Elteno.Dxp.Data.Properties.Resources.DataTableHistory_JoinTypeRightOuterJoin;
                case JoinType.FullOuterJoin:
                    return Elteno.Dxp.Data.Properties.Resources.DataTableHistory_JoinTypeFullOuterJoin;
                case JoinType.LeftSingleMatchJoin:
                    return Elteno.Dxp.Data.Properties.Resources.DataTableHistory_JoinTypeLeftSingleMatchJoin;
                case JoinType.RightSingleMatchJoin:
                    return Elteno.Dxp.Data.Properties.Resources.DataTableHistory_JoinTypeRightSingleMatchJoin;
                default:
                    throw new EnumNotImplementedException<JoinType>(joinType);
            }
        }

        /// <summary>
        /// Built once when the type is initialized, so the count check in CreateOrderedJoinTypes
        /// runs on first use of the class.
        /// </summary>
        private static readonly List<JoinType> OrderedJoinTypes = CreateOrderedJoinTypes();

        private ColorInfo GetMatchedDataColor()
        {
            // Reads the "accent7" stylesheet variable and falls back to black when it is not
            // available.
            return GetStylesheetVariableValue("accent7", defaultValue: new ColorInfo(0, 0, 0));
        }

        /// <inheritdoc />
        protected override void UpdatePreviewTableData(ReaderPreviewGridView previewTable, CxxViewResult viewResult, TableCellMapStyling styling, AddColumnsState snapshotState)
        {
            // The count before the update is kept so the automatic scroll below happens only when
            // the table is first filled.
            int oldColumnCount = previewTable.ColumnCount;

            PlotMessage message = null;

            // An empty result still updates the table, but with an error message instead of data.
            if (viewResult.Columns.Count == 0)
            {
                message = PlotMessage.Error(WebControlResources.AddColumnsNoPreview);
            }

            previewTable.UpdateData(CxxViewResultTableCellMap.CreateValues(viewResult, styling), message);

            int newColumnCount = previewTable.ColumnCount;
            // Runs only on the empty-to-filled change, so later updates keep the user's scroll
            // position.
            if (oldColumnCount == 0 && newColumnCount > 0)
            {
                int unmatchedColumns = 0;
                int matchedColumns = 0;
                foreach (ConfigurationResult.MatchConfiguration match in snapshotState.ConfigurationResult.MatchConfigurations)
                {
                    if (match.IsMatched)
                        matchedColumns++;
                    else
                        unmatchedColumns++;
                }
                // This relies on the column order from CreatePreviewDataView, where unmatched
                // columns come first. With 2 unmatched and 3 matched columns, it scrolls to
                // columns 2 through 4, which is the matched block.
                previewTable.ScrollToColumns(unmatchedColumns, unmatchedColumns + matchedColumns - 1);
            }
        }

        /// <inheritdoc/>
        protected override CxxViewResult CreatePreviewDataView(AddColumnsState snapshotState, DataManager dataManager, out TableCellMapStyling styling)
        {
            // Data mode with the state's input row count as both row limits gives a small preview.
            // The returned properties are discarded, and the configuration result from this run is
            // used to group the columns.
            var viewResult = AddColumnsImplementation.CalculateResult(snapshotState.CurrentSettings, OriginalViewResult, AddedViewWithLimitedRows, new PartialDataLoadReport(), promptModel.Session, promptModel.GlobalMethodRegistry, dataManager.Properties,
                false, AddColumnsImplementation.CalculationMode.Data, false, out AddColumnsImplementation.AddColumnsConfigurationResult configurationResult, out AddColumnsImplementation.Properties dummy, snapshotState.InputRowCount, snapshotState.InputRowCount);

            // A fresh styling is returned even when there are no columns, so the out parameter is
            // always assigned.
            styling = new TableCellMapStyling();
            if (viewResult.Columns.Count == 0)
                return viewResult;

            var unmatchedColumns = new List<CxxDataColumn>();
            var matchedColumns = new List<CxxDataColumn>();
            var seen = new HashSet<CxxDataColumn>();
            // Keyed by column name: ToDictionary throws if two result columns share a name. The
            // lookup below throws if a match configuration's original column name is not among the
            // result columns.
            var mapped = viewResult.Columns.ToDictionary(column => column.Properties.Name);

            foreach (var matchConfig in configurationResult.MatchConfigurations)
            {
                var leftColumnName = matchConfig.OriginalColumn.CxxDataColumn.Properties.Name;
                var actual = mapped[leftColumnName];

                if (matchConfig.IsMatched)
                {
                    matchedColumns.Add(actual);
                }
                else
                {
                    unmatchedColumns.Add(actual);
                }
                // Records each column placed by a match configuration, so the final loop adds only
                // the remaining added columns.
                seen.Add(actual);
            }

            var origColor = GetOriginalDataColor();
            var matchedColor = GetMatchedDataColor();
            var addColor = GetNewDataColor();

            var newOrder = new List<CxxDataColumn>();
            int i = 0;
            foreach (var col in unmatchedColumns)
            {
                // Unmatched Left Columns
                newOrder.Add(col);
                // The row range 0 to int.MaxValue styles every row of column i. Unmatched original
                // columns get the original color with black text.
                styling.AddStyling(i, new Range<int>(0, int.MaxValue), origColor, Color.Black, false);
                i++;
            }
            foreach (var col in matchedColumns)
            {
                // Matched Left and Right Columns
                newOrder.Add(col);
                // Matched columns use the matched color with white text; the index i continues
                // from the unmatched block, so styling indexes follow newOrder.
                styling.AddStyling(i, new Range<int>(0, int.MaxValue), matchedColor, Color.White, true);
                i++;
            }
            // Columns not referenced by any match configuration keep their relative order from the
            // result and are styled as new data.
            foreach (var col in viewResult.Columns.Where(c => !seen.Contains(c)))
            {
                // Additionally Added Right Columns.
                newOrder.Add(col);
                styling.AddStyling(i, new Range<int>(0, int.MaxValue), addColor, Color.White, false);
                i++;
            }
            // The count stays equal only if no match configuration refers to the same result
            // column twice; a repeat would place that column in two slots.
            Robustness.Validate(newOrder.Count == viewResult.Columns.Count, "The number of columns should be the same");

            return viewResult.WithUpdatedColumns(newOrder);
        }

        /// <inheritdoc/>
        protected override AddColumnsState HandleModify(string method, JsonBundle args, AddColumnsState snapshotState, out bool updatePreview)
        {
            // Every recognized method changes settings, so the preview is always refreshed;
            // unrecognized methods throw before anything changes.
            updatePreview = true;
            if (method.Equals("setJoinType", StringComparison.Ordinal))
            {
                string joinTypeString = GetString(args, "joinType");

                // The name must match an enum member exactly; any other text throws with the
                // received string in the message.
                if (!Enum.TryParse(joinTypeString, out JoinType joinType))
                {
                    throw new InvalidOperationException("Invalid join: " + joinTypeString);
                }

                return SetJoinType(joinType, snapshotState);
            }

            if (method.Equals("setMatchOnNull", StringComparison.Ordinal))
            {
                return SetMatchOnNull(GetBool(args, "value"), snapshotState);
            }

            throw new InvalidOperationException("Unrecognized method: " + method);
        }

        private AddColumnsState SetJoinType(JoinType joinType, AddColumnsState snapshotState)
        {
            // The configuration result is recomputed with the prompt model's data manager, not the
            // snapshot one passed to CreateInitialState.
            return SetNewSettings(snapshotState.CurrentSettings.WithJoinType(joinType), snapshotState, promptModel.DataManager);
        }

        private AddColumnsState SetMatchOnNull(bool matchOnNull, AddColumnsState snapshotState)
        {
            return SetNewSettings(snapshotState.CurrentSettings.WithTreatEmptyValuesAsEqual(matchOnNull), snapshotState, promptModel.DataManager);
        }

        /// <inheritdoc/>
        protected override AddColumnsState SetNewSettings(IDictionary<DataColumnSignature, DataColumnSignature> map, IEnumerable<DataColumnSignature> ignoredColumns, AddColumnsState snapshotState)
        {
            // Map and ignored columns are replaced together, so the configuration result below
            // reflects both.
            AddColumnsSettings newSettings = snapshotState.CurrentSettings.WithMap(map).WithIgnoredColumns(ignoredColumns);

            return SetNewSettings(newSettings, snapshotState, promptModel.DataManager);
        }

        private AddColumnsState SetNewSettings(AddColumnsSettings newSettings, AddColumnsState snapshotState, DataManager dataManager)
        {
            // This recalculates with unlimited row counts in ConfigurationResult mode, only to obtain
            // the configuration result. The computed view is discarded, and the preview is built
            // separately with the limited row count.
            AddColumnsImplementation.CalculateResult(newSettings, OriginalViewResult, AddedViewWithLimitedRows, new PartialDataLoadReport(), promptModel.Session, promptModel.GlobalMethodRegistry, dataManager.Properties,
                false, AddColumnsImplementation.CalculationMode.ConfigurationResult, false, out AddColumnsImplementation.AddColumnsConfigurationResult configurationResult, out AddColumnsImplementation.Properties dummy, int.MaxValue, int.MaxValue);

            // The row count and all four search expressions carry over unchanged; only the
            // settings and configuration result are replaced.
            return new AddColumnsState(snapshotState.InputRowCount, snapshotState.MatchSearchExpression, snapshotState.IncludeSearchExpression,
                snapshotState.UnmatchedOriginalColumnsSearchExpression, snapshotState.UnmatchedAddedColumnsSearchExpression, newSettings, configurationResult);
        }

        /// <summary>
        /// Immutable: every With method returns a new state and leaves this one untouched, so
        /// snapshots held elsewhere do not change.
        /// </summary>
        internal class AddColumnsState : ModelState
        {
            internal AddColumnsState(int inputRowCount, SearchExpression matchSearchExpression, SearchExpression includeSearchExpression, SearchExpression unmatchedOriginalColumnsSearchExpression, SearchExpression unmatchedAddedColumnsSearchExpression, AddColumnsSettings currentSettings, ConfigurationResult configurationResult) : base(inputRowCount, matchSearchExpression, includeSearchExpression, unmatchedOriginalColumnsSearchExpression, unmatchedAddedColumnsSearchExpression, configurationResult)
            {
                CurrentSettings = currentSettings;
            }

            /// <summary>
            /// Map and IgnoredColumns read through to CurrentSettings, so the state and settings
            /// cannot disagree about them.
            /// </summary>
            internal override IDictionary<DataColumnSignature, DataColumnSignature> Map => CurrentSettings.Map;

            internal override IReadOnlyList<DataColumnSignature> IgnoredColumns => CurrentSettings.IgnoredColumns;

            /// <summary>
            /// Always true for this prompt.
            /// </summary>
            internal override bool ShowOnlyMatchedColumns => true;

            /// <summary>
            /// Assigned only in the constructor; a new state is created instead of changing it.
            /// </summary>
            internal AddColumnsSettings CurrentSettings { get; private set; }

            /// <summary>
            /// The configuration result is kept as is. It was computed with unlimited rows in
            /// SetNewSettings, so a new preview row count does not make it stale.
            /// </summary>
            internal override AddColumnsState WithInputRowCount(int rowCount)
            {
                return new AddColumnsState(rowCount, MatchSearchExpression, IncludeSearchExpression, UnmatchedOriginalColumnsSearchExpression, UnmatchedAddedColumnsSearchExpression, CurrentSettings, ConfigurationResult);
            }

            internal override AddColumnsState WithUnmatchedOriginalColumnsSearchExpression(SearchExpression searchExpression)
            {
                return new AddColumnsState(InputRowCount, MatchSearchExpression, IncludeSearchExpression, searchExpression, UnmatchedAddedColumnsSearchExpression, CurrentSettings, ConfigurationResult);
            }

            internal override AddColumnsState WithUnmatchedAddedColumnsSearchExpression(SearchExpression searchExpression)
            {
                return new AddColumnsState(InputRowCount, MatchSearchExpression, IncludeSearchExpression, UnmatchedOriginalColumnsSearchExpression, searchExpression, CurrentSettings, ConfigurationResult);
            }

            internal override AddColumnsState WithIncludeSearchExpression(SearchExpression includeSearchExpression)
            {
                return new AddColumnsState(InputRowCount, MatchSearchExpression, includeSearchExpression, UnmatchedOriginalColumnsSearchExpression, UnmatchedAddedColumnsSearchExpression, CurrentSettings, ConfigurationResult);
            }

            internal override AddColumnsState WithMatchSearchExpression(SearchExpression matchSearchExpression)
            {
                return new AddColumnsState(InputRowCount, matchSearchExpression, IncludeSearchExpression, UnmatchedOriginalColumnsSearchExpression, UnmatchedAddedColumnsSearchExpression, CurrentSettings, ConfigurationResult);
            }
        }

        /// <summary>
        /// This order is the order of the join-type choices sent to the client, and it sets
        /// selectedJoinTypeIndex.
        /// </summary>
        private static List<JoinType> CreateOrderedJoinTypes()
        {
            var result = new List<JoinType>
            {
                JoinType.LeftOuterJoin,
                JoinType.LeftSingleMatchJoin,
                JoinType.FullOuterJoin,
                JoinType.InnerJoin,
                JoinType.RightOuterJoin,
                JoinType.RightSingleMatchJoin,
            };
            // Compares only counts: the list must have as many entries as JoinType has values, or
            // type initialization fails here.
            Robustness.Validate(result.Count == Enum.GetValues(typeof(JoinType)).Length, "Not all join types handled");
            return result;
        }
    }
}
