/*
 * Runs a dialog-like web view for editing the relative-time data limitation (the when clause: a
 * DateTime column plus start and end expressions) of the visualizations whose node ids are
 * selected on the active page. The constructor opens one aggregated transaction, gives every
 * selected visualization a starting range, and subscribes to when-clause expression changes so the
 * client gets an "update" event. The client then reads settings, completions and validation
 * results through InvokeReadImpl, and writes edits through InvokeModifyImpl. Those edits go
 * straight into the document inside the open transaction until "Ok" commits it or "Close" rolls it
 * back. The start, end and errorMessage fields carry the last requested range between calls, so an
 * invalid range can be shown back to the client without being written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;
using ValidationResult = Elteno.Dxp.Application.Visuals.Configuration.ValidationResult;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Shows one shared editor for several visualizations at once; when their settings differ, the
	/// reads report combined expressions and indeterminate indexes instead of a single value.
	/// </summary>
	internal class StreamingDataLimitationWebView : WebView<Document>
	{
        /// <summary>
        /// Called by Close with this view so the owner can drop it; the view does not detach itself
        /// any other way.
        /// </summary>
        private readonly Action<StreamingDataLimitationWebView> removeFromParent;

        /// <summary>
        /// Holds every change made while the view is open, including the defaults written by the
        /// constructor, so one commit or rollback covers them all.
        /// </summary>
        private readonly AggregatedTransactionHandle transaction;

        /// <summary>
        /// Node ids chosen by the caller; GetSelectedVisualizations filters page nodes by these
        /// ids, and the visualizations found at construction are kept in the list below for writes.
        /// </summary>
        private readonly List<Guid> selectedNodeIds;
        private readonly List<Visualization> selectedVisualizations;

        /// <summary>
        /// Ids (visual id, or document node id when there is no visual) of visualizations that had
        /// no limitation and were given a copy in edit mode; they raise the warning and are left
        /// out of combined expressions.
        /// </summary>
        private readonly List<Guid> itemsWithLimitationAdded = new List<Guid>();

        /// <summary>
        /// Last start and end built from client input; null until a "Set" call, and read back by
        /// GetSettings and CreateTimeRange while errorMessage is set.
        /// </summary>
        private RelativeTime start;
        private RelativeTime end;
        /// <summary>
        /// Non-empty only while the last requested range failed ValidateInput; in that state reads
        /// return the rejected values instead of the document's.
        /// </summary>
        private string errorMessage = string.Empty;
        /// <summary>
        /// Set by Close, and checked by the constructor loop, which must stop once a visualization
        /// without when-clause support has closed the view.
        /// </summary>
        private bool closed;

        public StreamingDataLimitationWebView(Document model, Action<StreamingDataLimitationWebView> removeFromParent, List<Guid> selectedNodeIds, bool isEditMode = false) : base(model)
        {
            this.selectedNodeIds = selectedNodeIds;
            this.removeFromParent = removeFromParent;
            start = null;
            end = null;
            // Visualizations are resolved once here; later writes use this list, while reads
            // resolve them again from the snapshot page.
            selectedVisualizations = GetSelectedVisualizations(Model.ActivePageReference);
            // In edit mode, the first visualization that already has a when-clause expression
            // supplies the range copied to the others.
            Visualization modifiedVisualization = selectedVisualizations.FirstOrDefault(x => !string.IsNullOrEmpty(x.Data.WhenClause.Expression));

            // Begun before any initialization so the defaults written below can also be rolled
            // back.
            transaction = ((DocumentNode)Model).BeginAggregatedTransaction(Elteno.Dxp.Application.Properties.Resources.VisualizationPropertiesPanel_Data_DataLimitations_Label ?? "");
            foreach (Visualization visualization in selectedVisualizations)
            {
                var visualizationData = visualization.Data;
                // The same key expression is used in GetCombinedExpression, so both must agree for
                // skipped items to match.
                Guid visualId = visualization.Visual?.Id ?? visualization.DocumentNodeId;

                // Outside edit mode every selected visualization is initialized, which only writes
                // defaults where no range exists yet; in edit mode only visualizations with an
                // empty expression receive a copy of modifiedVisualization's range.
                if (isEditMode == false)
                {
                    InitializeTimeLimitations(visualizationData);
                }
                else if (string.IsNullOrEmpty(visualizationData.WhenClause.Expression))
                {
                    itemsWithLimitationAdded.Add(visualId);
                    InitializeTimeLimitations(visualizationData, modifiedVisualization.Data);
                }

                // A chart without when clause support has closed the dialog and ended the transaction.
                if (closed)
                {
                    return;
                }
            }

            // Any expression change anywhere under the model's when clauses makes the client
            // refresh, including changes written by this view itself.
            AddEventHandler(() => {TriggerEvent("update");}, 
                Trigger.CreateSubTreeTrigger(Model, typeof(WhenClause), WhenClause.PublicPropertyNames.Expression));
        }
		
		/// <summary>
		/// No work here; the view raises "update" itself whenever the client needs to re-read
		/// settings.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
		}
		
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
		{
			// Passes the view Id so the client script can address later invoke calls to this
			// instance.
			scriptBuilder.AppendFormat("Elteno.Visuals.StreamingData.initialize('{0}');", Id);
		}
		
		public void Initialize()
		{
			// Must be called after construction to send the initialization script to the client.
			Update(GetInitializationScripts());
		}
		
		/// <summary>
		/// Dispatches client write calls by ordinal method name; names not listed here go to the
		/// base class.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args)
		{
			const string close = "Close";
			const string ok = "Ok";
            const string set = "Set";
            const string setColumn = "SetColumn";
			if (method.EqualsOrdinal(close))
			{
                // Cancel path: rolls back every change, including the defaults the constructor
                // wrote.
                Close(handle => handle.Rollback());
                return;
			}
			if (method.EqualsOrdinal(ok))
			{
                Close(handle => handle.Commit());
                return;
			}
			if (method.EqualsOrdinal(set))
			{
				// "Set" carries one edited side (data.Side) plus both current values; each
				// selected visualization is updated separately.
				var data = TimeRangeData.FromJson(args);
                SetStreamingLimitation(data);
                return;
			}
			if (method.EqualsOrdinal(setColumn))
			{
                SetColumn(args);
                return;
			}
			base.InvokeModifyImpl(method, args);
		}
		
		/// <summary>
		/// Dispatches client read calls against the snapshot; indexing [0] needs at least one
		/// selected visualization on the snapshot's active page.
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
		{
			const string getSettings = "GetSettings";
			const string provideIntellisense = "ProvideIntellisense";
			const string validateExpression = "ValidateExpression";
			Visualization visualization = GetSelectedVisualizations(snapshotNode.ActivePageReference)[0];
			DataTable activeDataTableReference = snapshotNode.ActiveDataTableReference;
            Page activePage = snapshotNode.ActivePageReference;
			if (method.EqualsOrdinal(getSettings))
			{
                var columnsData = GetColumnsData(activeDataTableReference, activePage);
				// While an invalid range is pending, the rejected start and end are echoed back
				// with the error and modify set to true, so the client keeps showing what the user
				// typed.
				if (string.IsNullOrEmpty(errorMessage) == false && start != null && end != null)
                {
					return (new StreamingLimitationData(columnsData,
						CreateTimeRange(start, activePage, Side.Start),
                        CreateTimeRange(end, activePage, Side.End),
						errorMessage, null, true)).AsReadResult();
                }
                
                var startRange = CreateTimeRangeList(activePage, Side.Start);
                var endRange = CreateTimeRangeList(activePage, Side.End);
                
                // Both variables hold the whole range of the first visualization; the
                // CreateTimeRange overload picks the side from the Side argument.
                var startTimeRange = visualization.Data.WhenClause.RelativeTimeRange;
                var endTimeRange = visualization.Data.WhenClause.RelativeTimeRange;
                // True only when every selected visualization has a start whose expression equals
                // the first one's; a null entry makes it false.
                bool sameStart = startRange.All(x => x != null && x.Expression == startTimeRange?.Start.Expression);
                bool sameEnd = endRange.All(x => x != null && x.Expression == endTimeRange?.End.Expression);
                // Warns when starts or ends differ, when more than one column index is
                // indeterminate, or when some visualization was given a copied limitation.
                string warning = !sameStart || !sameEnd || columnsData.IndeterminateColumnIndexes.Length > 1 || itemsWithLimitationAdded.Count > 0
                    ? Elteno.Dxp.Application.Properties.Resources.VisualizationPropertiesPanel_Data_Streaming_Limitation_Warning
                    : null;
                bool modify = !sameStart || !sameEnd;
				
                return (new StreamingLimitationData(columnsData,
                    CreateTimeRange(startTimeRange, activePage, Side.Start),
                    CreateTimeRange(endTimeRange, activePage, Side.End),
                    errorMessage, warning, modify)).AsReadResult();
			}

			// The adapter is built from the first visualization's when-clause column and is shared
			// by completion and validation.
			var adapter = AxisTrayWebView.CreateExpressionAdapter(visualization.Data.WhenClause.DataColumn);
			if (method.EqualsOrdinal(provideIntellisense))
			{
				return ProvideIntellisense(args, adapter).AsReadResult();
			}
			if (method.EqualsOrdinal(validateExpression))
			{
				return ValidateExpression(args, activeDataTableReference, adapter).AsReadResult();
			}
			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		/// <summary>
		/// Collects one side of each selected visualization's range in page order; entries are null
		/// where a visualization has no range, which the All checks above treat as a mismatch.
		/// </summary>
		private List<RelativeTime> CreateTimeRangeList(Page activePage, Side side)
		{
			var visualizations = GetSelectedVisualizations(activePage);
			var timeRangeList = new List<RelativeTime>();

			foreach (var visualization in visualizations)
			{
				var timeRange = GetTimeRange(visualization, side);
				timeRangeList.Add(timeRange);
			}
			return timeRangeList;
        }

        /// <summary>
        /// Runs commit or rollback first, then marks the view closed and hands it to the owner for
        /// removal.
        /// </summary>
        private void Close(Action<AggregatedTransactionHandle> callbackAction)
        {
            callbackAction(transaction);
            closed = true;
            itemsWithLimitationAdded.Clear();
            removeFromParent(this);
        }

        /// <summary>
        /// Each visualization gets its own range values because parsing depends on that
        /// visualization's data table capabilities.
        /// </summary>
        public void SetStreamingLimitation(TimeRangeData data)
        {
            foreach (Visualization visualization in selectedVisualizations)
            {
                var visualizationData = visualization.Data;
                var (start, end) = GetTimeRanges(visualizationData, data);
                TrySetWhenClause(start, end, data, visualizationData);
            }
        }

        /// <summary>
        /// Only visualizations that already have a column are changed; the name is looked up in
        /// each visualization's own table, so an absent name sets the column to null.
        /// </summary>
        private void SetColumn(string args)
        {
            foreach (Visualization visualization in selectedVisualizations)
            {
                var visualizationData = visualization.Data;
                if (visualizationData.WhenClause.DataColumn != null)
                {
                    string selectedColumn = JsonBundle.Deserialize(args).GetString("selectedColumn");
                    DataColumn dataColumn = visualizationData.DataTableReference?.Columns.FirstOrDefault(x => x.Name == selectedColumn);
                        
                    // Skips the write when nothing changes, so no redundant change enters the
                    // transaction.
                    if (visualizationData.WhenClause.DataColumn != dataColumn)
                    {
                        visualizationData.WhenClause.DataColumn = dataColumn;
                    }
                }
            }
        }

        private TimeRange CreateTimeRange(RelativeTimeRange relativeTimeRange, Page activePage, Side side)
		{
			RelativeTime range = side == Side.Start 
				? relativeTimeRange.Start 
				: relativeTimeRange.End;

			return CreateTimeRange(range, activePage, side);
		}
		
        /// <summary>
        /// Builds the client model for one side: the shown expression, the unit option list, the
        /// indexes of units in use, and the shared amount before now.
        /// </summary>
        private TimeRange CreateTimeRange(RelativeTime relativeTime, Page activePage, Side side)
        {
            List<RelativeTime> timeRangeList;
            RelativeTime currentTimeRange = side == Side.Start ? start : end;

            // During an error the list is only the rejected stored value, so the rejected
            // expression is compared against the value passed in rather than against the document.
            if (string.IsNullOrEmpty(errorMessage) == false && currentTimeRange != null)
            {
                timeRangeList = new List<RelativeTime> { currentTimeRange };
            }
            else
            {
                timeRangeList = CreateTimeRangeList(activePage, side);
            }

            var selectedVisualizations = GetSelectedVisualizations(activePage);
            // A single expression is shown when every entry matches; otherwise each
            // visualization's expression is listed under its title.
            string expression = timeRangeList.All(x => x != null && x.Expression == relativeTime.Expression) ? relativeTime.Expression : GetCombinedExpression(selectedVisualizations, side);

            var timeData = GetTimeData(timeRangeList, relativeTime);
            string[] timeUnitsString = timeData.TimeUnitsString.ToArray();
            string timeRangeType = timeData.TimeRangeType;
            double[] timeUnitsIndexes = timeData.TimeUnitsIndexes.ToArray();
            var amountBeforeNow = timeData.AmountBeforeNow.HasValue ? (double?)timeData.AmountBeforeNow.Value : (double?)null;

            // The final argument marks the amount as indeterminate when the selected
            // visualizations disagree on it.
            return new TimeRange(expression, timeUnitsString, timeRangeType, timeUnitsIndexes, amountBeforeNow, !timeData.HasSameAmountBeforeNow);
        }

        /// <summary>
        /// Checks run in order and the first failure is returned: parse errors, aliases, qualified
        /// column names, type-check exceptions (with their message), and finally any return type
        /// other than DateTime.
        /// </summary>
        private static ValidationResult ValidateExpression(string args, DataTable activeDataTableReference, IExpressionAdapter adapter)
		{
			var parsedExpression = ColumnExpressionParsed.Create(args, activeDataTableReference);
			if (!parsedExpression.IsValid)
			{
				return new ValidationResult(valid: false, Elteno.Dxp.Application.Properties.Resources.VisualizationPropertiesPanel_Data_Streaming_Limitation_Parsing_Error);
			}
			if (parsedExpression.Alias != null)
			{
				return new ValidationResult(valid: false, Elteno.Dxp.Application.Properties.Resources.VisualizationPropertiesPanel_Data_Streaming_Limitation_Aliases_Error);
			}
			parsedExpression.ValidateNoPlotExpressionParts();
			// Qualified column names are rejected before QualifyNames below qualifies names
			// against the active table.
			if (parsedExpression.ColumnNamesQualified.Any())
			{
				return new ValidationResult(valid: false, Elteno.Dxp.Application.Properties.Resources.VisualizationPropertiesPanel_Data_Streaming_Limitation_Columns_Error);
			}
			ColumnExpressionTypeChecked typeCheckedExpression;
			try
			{
				typeCheckedExpression = parsedExpression.QualifyNames(activeDataTableReference.Name).CreateTypecheckedExpression(adapter.TypeCheckContext, activeDataTableReference.Name);
			}
			catch (Exception ex)
			{
				return new ValidationResult(valid: false, ex.Message);
			}
			if (typeCheckedExpression.ReturnType.DataType != DataType.DateTime)
			{
				return new ValidationResult(valid: false, Localization.Format(Elteno.Dxp.Application.Properties.Resources.VisualizationPropertiesPanel_Data_Streaming_Limitation_Data_Type_Error, typeCheckedExpression.ReturnType.DataType));
			}
			return new ValidationResult(valid: true, string.Empty);
		}

        /// <summary>
        /// Builds a text listing each visualization's expression for one side under a title line;
        /// with a single selected visualization it returns an empty string.
        /// </summary>
        private string GetCombinedExpression(List<Visualization> selectedVisualizations, Side side)
        {
	        string combinedExpression = string.Empty;

	        for (var i = 0; i < selectedVisualizations.Count; i++)
	        {
		        Visualization visualization = selectedVisualizations[i];
		        RelativeTimeRange rangeWithLowerLimitation = visualization.Data.WhenClause.RelativeTimeRange;
		        RelativeTime range = side == Side.Start ? rangeWithLowerLimitation.Start : rangeWithLowerLimitation.End;
		        
				if (selectedVisualizations.Count > 1)
				{
					// Visualizations that only received a copied limitation are left out. Example:
					// titles A and B with start expressions x and y give "// A\nx\n\n// B\ny".
					if (itemsWithLimitationAdded.Contains(visualization.Visual?.Id ?? visualization.DocumentNodeId) == false)
					{
						combinedExpression += "// " + visualization.Title + "\n";
						combinedExpression += range.Expression;

						if (i < selectedVisualizations.Count - 1)
						{
							combinedExpression += "\n\n";
						}
					}
				}
            }

            return combinedExpression;
        }

        /// <summary>
        /// Bundles the display data for one side; the type label is taken from the value passed in,
        /// while the options, indexes and amount come from the whole list.
        /// </summary>
        private TimeData GetTimeData(List<RelativeTime> timeRangeList, RelativeTime time)
        {
            var amountBeforeNow = GetAmountBeforeNow(timeRangeList, time, out var hasSameAmountBeforeNow);
            var timeUnitsString = GenerateTimeUnitsOptions(timeRangeList);
            var timeUnitsIndexes = GetIndeterminateIndexes(timeRangeList, timeUnitsString);

			return new TimeData(time.Type == RelativeTimeType.Custom ? WebControlResources.StreamingDataLimitation_Custom : time.Type.GetShortDisplayName(false), timeUnitsIndexes, timeUnitsString, hasSameAmountBeforeNow, amountBeforeNow);
		}

		/// <summary>
		/// Lists the source DateTime columns of the active table and picks the first one that every
		/// selected visualization uses; each column checked before that match is marked
		/// indeterminate.
		/// </summary>
		private ColumnsData GetColumnsData(DataTable activeDataTableReference, Page activePage)
		{
            var columnOptions = new List<string>();
            var indeterminateValues = new Set<double>();
            string selectedColumn = string.Empty;
            var visualizations = GetSelectedVisualizations(activePage);
			var dateTimeDataColumns = activeDataTableReference?.Columns.Where(c => c.Source.IsSourceColumn && c.DataType == DataType.DateTime).ToList();

			for (var index = 0; index < dateTimeDataColumns.Count; index++)
			{
				var dataColumn = dateTimeDataColumns[index];
				columnOptions.Add(dataColumn.Name);
				// Once a shared column is found, later columns are neither selected nor marked.
				// Example: columns [T1, T2, T3] all using T2 give selection T2 and indeterminate
				// {0}; if no column is shared, every index is indeterminate.
				if (string.IsNullOrEmpty(selectedColumn))
				{
					if (visualizations.All(x => x.Data.WhenClause.DataColumn == dataColumn))
					{
						selectedColumn = dataColumn.Name;
					}
					else
					{
						indeterminateValues.Add(index);
					}
				}
			}

			return new ColumnsData(columnOptions.ToArray(), selectedColumn, indeterminateValues.ToArray());
		}

		/// <summary>
		/// Returns the option index of each entry's unit label, with duplicates merged by the set,
		/// so all entries on the same unit yield exactly one index.
		/// </summary>
		private static Set<double> GetIndeterminateIndexes(List<RelativeTime> list, List<string> stringOptions)
		{
			var indeterminateIndexes = new Set<double>();
			foreach (var relativeTime in list)
			{
				if (relativeTime != null)
				{
					string type = relativeTime.Type == RelativeTimeType.Custom
						? WebControlResources.StreamingDataLimitation_Custom
						: relativeTime.Type.GetShortDisplayName(false);
					int index = stringOptions.IndexOf(type);
                    // Labels missing from the options are ignored rather than reported as -1.
                    if (index >= 0)
					{
						indeterminateIndexes.Add(index);
					}
                }
			}
			return indeterminateIndexes;
		}

        /// <summary>
        /// Short names of all selectable units including Now, plus the Custom label only when some
        /// entry is custom, so a custom index can be found.
        /// </summary>
        private static List<string> GenerateTimeUnitsOptions(List<RelativeTime> range)
        {
            var timeUnitsOptions = GetTimeUnits(true, includeNow: true);

            if (range.Any(x => x != null && x.Type == RelativeTimeType.Custom))
            {
                timeUnitsOptions.Add(WebControlResources.StreamingDataLimitation_Custom);
            }

            return timeUnitsOptions;
        }

        /// <summary>
        /// Returns the amount from clause only when every entry matches it in both
        /// HasAmountBeforeNow and AmountBeforeNow; otherwise returns null with the flag false.
        /// </summary>
        private static int? GetAmountBeforeNow(List<RelativeTime> range, RelativeTime clause, out bool hasSameAmountBeforeNow)
        {
	        int? amountBeforeNow = null;
            hasSameAmountBeforeNow = range.All(x => x != null && x.HasAmountBeforeNow == clause.HasAmountBeforeNow && x.AmountBeforeNow == clause.AmountBeforeNow);
            if (hasSameAmountBeforeNow)
            {
                amountBeforeNow = clause.AmountBeforeNow;
            }

            return amountBeforeNow;
		}

		/// <summary>
		/// Walks every visual on the page, expands it into its configurable visualization nodes,
		/// and keeps those whose metadata id is selected, in page order.
		/// </summary>
		private List<Visualization> GetSelectedVisualizations(Page page)
		{
			IEnumerable<IConfigurableVisualization> ConfigurableVisualizations(IConfigurable configurable) => configurable.GetConfigurableNodes().OfType<IConfigurableVisualization>();

			return page.Visuals
				.Select(visual => visual.As<IConfigurable>())
				.SelectMany(ConfigurableVisualizations)
				.Where(node => selectedNodeIds.Contains(node.Metadata.Id))
				.Select(node => node.Visualization).ToList();
		}

		/// <summary>
		/// Runs the expression editor's completion over a one-line in-memory buffer with the caret
		/// at "location", then narrows the list.
		/// </summary>
		private static JsonBundle ProvideIntellisense(string args, IExpressionAdapter adapter)
		{
			var bundle = JsonBundle.Deserialize(args);
			string expression = bundle.GetString("expression");
			int location = bundle.GetInt("location");
			int line = bundle.GetInt("line");
			int generation = bundle.GetInt("generation");
			var scintilla = new DummyScintilla(expression, location);
			var ncfeStyler = new NcfeStyler(scintilla);
			var ncfeIntellisense = new NcfeIntellisense(scintilla, ncfeStyler);
			ncfeIntellisense.SetNcfeContext(adapter.DataTable, adapter.TypeCheckContext, adapter.LicensedMethodRegistry, adapter.AllowsPreProcessorSyntax);
			if (adapter.AllowCategorical)
			{
				ncfeIntellisense.EnableCategoricalKeywordsAutoComplete();
			}
			ncfeStyler.SetNcfeContext(ncfeIntellisense);
			NcfeIntellisenseContext intellisenseContext;
			List<NcfeIntellisense.Item> intellisenseResult = ncfeIntellisense.GetAutoCompleteListEx(out intellisenseContext);
			// With a partial word, items are kept when they start with it, ignoring case; with no
			// partial word and the caret outside a column reference, nothing is offered.
			if (!string.IsNullOrWhiteSpace(intellisenseContext.PartialWord))
			{
				List<NcfeIntellisense.Item> result = new List<NcfeIntellisense.Item>();
				foreach (NcfeIntellisense.Item item in intellisenseResult)
				{
					if (item.Text.StartsWith(intellisenseContext.PartialWord, StringComparison.OrdinalIgnoreCase))
					{
						result.Add(item);
					}
				}
				intellisenseResult = result;
			}
			else if (!intellisenseContext.InColumn)
			{
				intellisenseResult = new List<NcfeIntellisense.Item>();
			}
			// The request's expression, line, generation and location are echoed back unchanged
			// next to the items and their descriptions.
			return new JsonBundle
			{
				["valid"] = true,
				["result"] = intellisenseResult.Select((NcfeIntellisense.Item i) => i.Text).ToList(),
				["tooltips"] = intellisenseResult.Select((NcfeIntellisense.Item i) => i.Description).ToList(),
				["expression"] = expression,
				["line"] = line,
				["generation"] = generation,
				["location"] = location,
				["inColumn"] = intellisenseContext.InColumn,
				["partialWord"] = intellisenseContext.PartialWord
			};
		}

		/// <summary>
		/// Gets the display names of the selectable relative time types.
		/// </summary>
		/// <returns>Display names of the selectable relative time types</returns>
		private static List<string> GetTimeUnits(bool shortDisplayNames, bool includeNow)
		{
			var list = new List<string>();
			// Selectable types keep their declared order, which fixes the option indexes used by
			// GetIndeterminateIndexes.
			foreach ( var type in RelativeTimeType.AllSelectableTypes )
			{
				// Skip Now if not wanted
				if ( type == RelativeTimeType.Now && !includeNow)
				{
					continue;
				}

				list.Add( shortDisplayNames ? type.GetShortDisplayName(false) : type.LongDisplayName );
			}

			return list;
        }
		
		/// <summary>
		/// Completes the range for one visualization, validates it, and writes only the edited side
		/// unless an earlier error is being cleared.
		/// </summary>
		private void TrySetWhenClause(RelativeTime start, RelativeTime end, TimeRangeData data, IDataLimitingModel visualizationData)
        {
	        var rt = visualizationData.DataTableReference?.Capabilites.RelativeTimeCapabilities;
			var whenClause = visualizationData.WhenClause;
			
			// Visualizations whose table has no relative-time capabilities are skipped without
			// touching the stored start and end.
			if (rt == null)
			{
                return;
            }

            // The side that GetTimeRanges left null (the side not edited as an expression) is
            // parsed from the client's current text.
            if (start == null)
			{
                start = rt.Parse(data.Start.Expression);
            }
            else if (end == null)
			{
                end = rt.Parse(data.End.Expression);
            }
            
			// Stored before validation, so an invalid pair stays available for GetSettings to echo
			// back.
			this.start = start;
			this.end = end;
			
			bool isInputValid = ValidateInput(start, end);
			if (isInputValid)
			{
				if (data.Side == Side.Start)
				{
					// When the start is unchanged no write happens, so the change trigger would
					// not fire; "update" is raised directly so the client still refreshes and a
					// cleared error is shown.
					if (whenClause.Start.PreProcessedExpression.EqualsOrdinal(start.Expression))
					{
						if (!string.IsNullOrEmpty(errorMessage))
						{
							errorMessage = string.Empty;
						}

						TriggerEvent("update");
						return;
					}
					
					whenClause.Start.SetExpression(start.Expression);
					// After an error the other side may never have been written, so it is written
					// too to bring the document in line with the now-valid pair.
					if (!string.IsNullOrEmpty(errorMessage))
					{
						whenClause.End.SetExpression(end.Expression);
					}
				}
				else
				{
					if (whenClause.End.PreProcessedExpression.EqualsOrdinal(end.Expression))
					{
						if (!string.IsNullOrEmpty(errorMessage))
						{
							errorMessage = string.Empty;
						}

						TriggerEvent("update");
						return;
					}
					
					whenClause.End.SetExpression(end.Expression);
					if (!string.IsNullOrEmpty(errorMessage))
					{
						whenClause.Start.SetExpression(start.Expression);
					}
				}
				
				errorMessage = string.Empty;
			}
			else
			{   
				// Nothing is written for an invalid pair; only the message is set and the client
				// refreshed.
				errorMessage = Elteno.Dxp.Application.Properties.Resources.VisualizationPropertiesPanel_Data_Streaming_Data_Limitation_Error_Message;
				TriggerEvent("update");
			}
        }

        /// <summary>
        /// Valid when start is strictly earlier than end; when CompareTo cannot order the two (null
        /// result) the pair is accepted. Example: -1 is valid, 0 or 1 is not.
        /// </summary>
        public static bool ValidateInput(RelativeTime start, RelativeTime end)
        {
			int? compare = start.CompareTo(end);

			if (compare != null)
			{
				return compare < 0;
			}
			
			return true;
		}

		/// <summary>
		/// Matches the client's label against short names, then the alternate short names, then
		/// long names, and falls back to Now when none match.
		/// </summary>
		private static RelativeTimeType GetRelativeTimeType(string typeDescription)
		{
			return RelativeTimeType.AllSelectableTypes.FirstOrDefault(x => x.GetShortDisplayName(false) == typeDescription) 
			       ?? RelativeTimeType.AllSelectableTypes.FirstOrDefault(x => x.GetShortDisplayName(true) == typeDescription) 
			       ?? RelativeTimeType.AllSelectableTypes.FirstOrDefault(x => x.LongDisplayName == typeDescription) 
			       ?? RelativeTimeType.Now;
		}

        /// <summary>
        /// Gives a visualization a range only when it has none: copied from
        /// selectedVisualizationToUse when given, otherwise built from the table defaults.
        /// </summary>
        private void InitializeTimeLimitations(IDataLimitingModel visualizationData, IDataLimitingModel selectedVisualizationToUse = null)
        {
	        // A visualization that cannot take a when clause rolls back and closes the whole view;
	        // the constructor stops on the closed flag.
	        if (!visualizationData.SupportsWhenClause)
	        {
		        Close(handle => handle.Rollback());
		        return;
	        }

	        var dataTable = visualizationData.DataTableReference;
	        if (dataTable == null)
	        {
		        return;
	        }

	        var rt = dataTable.Capabilites.RelativeTimeCapabilities;
	        var relativeTimeRange = visualizationData.WhenClause.RelativeTimeRange;
	        if (relativeTimeRange == null && selectedVisualizationToUse != null)
	        {
		        var whenClause = selectedVisualizationToUse.WhenClause;
		        var timeInterval = whenClause.RelativeTimeRange;
		        var start = timeInterval.Start;
		        var end = timeInterval.End;

		        SetWhenClause(whenClause.DataColumn, start.Expression, end.Expression);
	        }
	        else if (relativeTimeRange == null)
	        {
		        var start = rt.DefaultStart;
		        var end = rt.GetDefaultEnd(start);
		        // The default column is the first source DateTime column, which is null when the
		        // table has none.
		        var dataColumn = dataTable.Columns.FirstOrDefault(c => c.Source.IsSourceColumn && c.DataType == DataType.DateTime);
		        
		        SetWhenClause(dataColumn, start.Expression, end.Expression);
	        }

	        void SetWhenClause(DataColumn column, string startExpression, string endExpression)
	        {
		        visualizationData.WhenClause.DataColumn = column;
		        // Expressions are set against the visualization's own table, also when copied from
		        // another visualization.
		        visualizationData.WhenClause.Start.SetExpression(startExpression, visualizationData.DataTableReference);
		        visualizationData.WhenClause.End.SetExpression(endExpression, visualizationData.DataTableReference);
	        }
        }
        
        /// <summary>
        /// Builds the new range for the edited side; the other side is either null (for an
        /// expression edit) or the previously stored value.
        /// </summary>
        private (RelativeTime start, RelativeTime end) GetTimeRanges(IDataLimitingModel visualizationData, TimeRangeData data)
        {
	        RelativeTime start = null;
	        RelativeTime end = null;

	        var rt = visualizationData.DataTableReference?.Capabilites.RelativeTimeCapabilities;
	        if (rt != null)
	        {
		        var timeRange = data.Side == Side.Start ? data.Start : data.End;
		        // Free-text edits are parsed as they stand; otherwise the range is built from the
		        // chosen unit and amount.
		        if (timeRange.ExpressionHasBeenEdited == true)
		        {
			        if (data.Side == Side.Start)
			        {
				        start = rt.Parse(timeRange.Expression);
			        }
			        else
			        {
				        end = rt.Parse(timeRange.Expression);
			        }
		        }
		        else
		        {
			        var type = GetRelativeTimeType(timeRange.Type);
			        // The amount is rounded to an int and defaults to 5 when absent, only for
			        // units that need one. Example: 2.6 becomes 3, and null becomes 5.
			        int? amountBeforeNow = type.RequiresAmountBeforeNow ? (int)Math.Round(timeRange.AmountBeforeNow ?? 5) : (int?)null;

			        if (data.Side == Side.Start)
			        {
				        start = rt.Create(type, amountBeforeNow);
				        // Takes the other side from the last stored value, which is null before
				        // the first "Set".
				        end = this.end;
			        }
			        else
			        {
				        start = this.start;
				        end = rt.Create(type, amountBeforeNow);
			        }
		        }
	        }

	        return (start, end);
        }

		/// <summary>
		/// Reads one side of a visualization's range; it needs a range to exist, since
		/// RelativeTimeRange is not null-checked.
		/// </summary>
		private static RelativeTime GetTimeRange(Visualization visualization, Side side)
		{
			var relativeTimeRange = visualization.Data.WhenClause.RelativeTimeRange;
			var timeRange = side == Side.Start 
				? relativeTimeRange.Start 
				: relativeTimeRange.End;

			return timeRange;
		}

        /// <summary>
        /// Parses the edited expression for the active side and the client's text for the other,
        /// then returns both as display models without option lists or indexes.
        /// </summary>
        public static (TimeRange start, TimeRange end) FormatData(string expression, TimeRangeData data, VisualizationData visualizationData)
        {

	        TimeRange CreateTimeRange(RelativeTime relativeTime, bool? expressionHasBeenEdited)
	        {
		        var formatValue = relativeTime.Expression;
		        var timeUnitsString = new List<string>().ToArray();
		        // Uses the alternate short display name (true), unlike the option lists, which use
		        // the false variant.
		        string timeType = relativeTime.Type == RelativeTimeType.Custom ? WebControlResources.StreamingDataLimitation_Custom : relativeTime.Type.GetShortDisplayName(true);
		        double? amountBeforeNow = relativeTime.AmountBeforeNow.HasValue ? (double?)relativeTime.AmountBeforeNow.Value : (double?)null;
		        
		        return new TimeRange(formatValue, timeUnitsString, timeType, null, amountBeforeNow, null, expressionHasBeenEdited: expressionHasBeenEdited);
	        }
	        var capabilities = visualizationData.DataTableReference.Capabilites.RelativeTimeCapabilities;
	        
	        var start = data.Side == Side.Start ? capabilities.Parse(expression) : capabilities.Parse(data.Start.Expression);
	        var end = data.Side == Side.Start ? capabilities.Parse(data.End.Expression) : capabilities.Parse(expression);
	        var startTimeRange = CreateTimeRange(start, data.Start.ExpressionHasBeenEdited);
	        var endTimeRange = CreateTimeRange(end, data.End.ExpressionHasBeenEdited);

	        return (startTimeRange, endTimeRange);
        }
        
        /// <summary>
        /// Minimal editor buffer for completion: a single line holding the whole expression, a
        /// fixed caret, and styling calls that do nothing.
        /// </summary>
        private class DummyScintilla : IScintilla
		{
			private readonly string expression;

			private readonly int location;

			public Encoding Encoding => Encoding.UTF8;

			public DummyScintilla(string expression, int location)
			{
				this.expression = expression;
				this.location = location;
			}

			public void SetStyling(int lengthInBytes, int style)
			{
			}

			public char CharAt(int position)
			{
				return expression[position];
			}

			public void StartStyling(int position, int mask)
			{
			}

			public string GetCurrentLine(out int caretPositionInBytesRelative, out int startPositionInBytesAbsolute, out int lineNumber)
			{
				lineNumber = 0;
				// Both the line start and the caret are reported as "location", and the line
				// number is always 0.
				startPositionInBytesAbsolute = location;
				caretPositionInBytesRelative = location;
				return expression;
			}

			public string GetLine(int lineNumber)
			{
				return expression;
			}
		}

        /// <summary>
        /// Immutable carrier for one side's display values, built by GetTimeData and unpacked in
        /// CreateTimeRange.
        /// </summary>
        private class TimeData
        {
	        public TimeData(string timeRangeType, Set<double> timeUnitsIndexes, List<string> timeUnitsString, bool hasSameAmountBeforeNow, int? amountBeforeNow)
	        {
		        TimeRangeType = timeRangeType;
		        TimeUnitsIndexes = timeUnitsIndexes;
		        TimeUnitsString = timeUnitsString;
		        HasSameAmountBeforeNow = hasSameAmountBeforeNow;
		        AmountBeforeNow = amountBeforeNow;
	        }

	        public int? AmountBeforeNow { get; }

	        public string TimeRangeType { get; }

	        public bool HasSameAmountBeforeNow { get; }
	        
	        public Set<double> TimeUnitsIndexes { get; }
	        
	        public List<string> TimeUnitsString { get; }
        }
    }
}
