using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using DataResources = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a interactive visualization that can display a <see cref="VisualizationData"/> object.
	/// </summary>
	public abstract partial class Visualization : VisualContent, IPlotConfigureService, IPlotDataConfigurationProvider, IPlotActiveRangeProvider, IPlotSortOrderProvider, IDefinesImplicitDataProperties
	{
		internal bool TryChangeDataTable(DataTable newDataTable)
		{
			if (!SupportsTryChangeDataTable(newDataTable))
			{
				return false;
			}
			// Layered and miniature-hosting visualizations are never moved by this method.
			if (this is ILayeredVisualization || this is IMiniatureVisualizationHost)
			{
				// Bail out if the visualization doesn't support complex change.
				return false;
			}
			DataTable currentDataTable = Data.DataTableReference;
			if ((currentDataTable == null) || (newDataTable == null) || (!IsConfigurationValid()))
			{
				return false;
			}

			if (SupportsChangeDataTableByCheckingAxesAndExpressionColumns(newDataTable))
			{
				bool sameAxes = false;
				bool subsets = false;

				// Every column an axis references must exist by name in both the old and the new
				// table; a table-qualified name means a linked table and blocks the change.
				foreach (IDataAxis axis in GetAxes())
				{
					subsets |= axis.PlotExpressionParsed.ContainsSubsetsName();
					foreach (QualifiedName columnHierarchyName in axis.PlotExpressionParsed.DataTableHierarchyNames)
					{
						// Bail out if the name references a column in a table linked from the data table
						if (columnHierarchyName.HasTableName)
						{
							return false;
						}
						DataColumn tableColumn;
						DataColumn sourceTableColumn;
						if (!newDataTable.Columns.TryGetValue(columnHierarchyName.Name, out tableColumn) ||
							!currentDataTable.Columns.TryGetValue(columnHierarchyName.Name, out sourceTableColumn))
						{
							return false;
						}

						sameAxes = true;
					}
					foreach (QualifiedName colName in axis.PlotExpressionParsed.ColumnNamesQualified)
					{
						// Bail out if the name references a column in a table linked from the data table
						if (colName.HasTableName)
						{
							return false;
						}
						DataColumn tableColumn;
						DataColumn sourceTableColumn;
						if (!newDataTable.Columns.TryGetValue(colName.Name, out tableColumn) ||
							!currentDataTable.Columns.TryGetValue(colName.Name, out sourceTableColumn))
						{
							return false;
						}

						sameAxes = true;
					}
				}

				// Verify that all expression columns with an expression containing only column references
				// have columns with the same name in the new table.
				foreach (IExpressionColumn exprColumn in GetExpressionColumns())
				{
					if (!exprColumn.IsValid)
					{
						continue;
					}
					foreach (QualifiedName colName in exprColumn.InternalExpression.ColumnNamesQualified)
					{
						// Bail out if the name references a column in a table linked from the data table
						if (colName.HasTableName)
						{
							return false;
						}
						DataColumn tableColumn;
						DataColumn sourceTableColumn;
						if (!newDataTable.Columns.TryGetValue(colName.Name, out tableColumn) ||
							!currentDataTable.Columns.TryGetValue(colName.Name, out sourceTableColumn))
						{
							return false;
						}

						sameAxes = true;
					}
				}

				// The change is refused when no axis or expression column references a column
				// present in both tables, unless an axis uses the subsets name.
				if (!sameAxes && !subsets)
				{
					return false;
				}
			}

			// The where clause is cleared before the table switch and restored after
			// ChangeDataTableCore, so the expression is not evaluated against the new table
			// mid-change; each early return after this point puts it back.
			string whereClauseExpression = Data.WhereClauseExpression;
			Data.WhereClauseExpression = string.Empty;
			if (!string.IsNullOrWhiteSpace(whereClauseExpression))
			{
				// The saved where clause must parse against this visualization and must not name
				// any table, since a table-qualified reference would point at a table linked from
				// the old one.
				var plotDataConfigTemporary = ColumnExpressionParsed.Create(whereClauseExpression, this);
				if (!plotDataConfigTemporary.IsValid || plotDataConfigTemporary.TableNames.Any())
				{
					Data.WhereClauseExpression = whereClauseExpression;
					return false;
				}
			}

			// Active filter rules block the change.
			if (TryGetFilterRules(out var filers) && filers.Any())
			{
				// filter rules not handled
				Data.WhereClauseExpression = whereClauseExpression;
				return false;
			}

			if (!ChangeDataTableCore(newDataTable))
			{
				Data.WhereClauseExpression = whereClauseExpression;
				return false;
			}

			// Restored once the core change succeeded, then the when clause is moved to the
			// new table; the final result still depends on the configuration being valid on the
			// new table.
			Data.WhereClauseExpression = whereClauseExpression;
			Data.WhenClause.ChangeDataTable(newDataTable);

			return IsConfigurationValid();
		}

		bool IPlotConfigureService.ConfigurePlot(PlotHeuristics heuristics)
		{
			return OnConfigurePlot(heuristics);
		}

		IEnumerable<string> IDefinesImplicitDataProperties.GetPropertyNames()
		{
			return new[] { "AutoTitle" };
		}

		IEnumerable<ImplicitlyDefinedDataProperty> IDefinesImplicitDataProperties.GetProperties()
		{
			yield return new ImplicitlyDefinedDataProperty(this, "AutoTitle", Resources.VisualizationAutomaticTitleImplicitPropertyDescrition, GenerateAutoTitle, typeof(string), null, false);
		}

		private string GenerateAutoTitle()
		{
			return GenerateAutoTitleCore().Replace("${AutoTitle}", "");
		}

		ImplicitlyDefinedDataProperty IDefinesImplicitDataProperties.GetProperty(string propertyName)
		{
			return ((IDefinesImplicitDataProperties)this).GetProperties().FirstOrDefault(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
		}

		Trigger IDefinesImplicitDataProperties.GetTrigger(string propertyName)
		{
			var triggers = new Collection<Trigger>();
			AddAutoTitleTrigger(triggers);
			if (triggers.Count == 0)
			{
				return Trigger.NeverTrigger;
			}
			return Trigger.CreateCompositeTrigger(triggers.ToArray());
		}

		/// <summary>
		/// When overridden in a derived class, this returns whether aggregation is enabled for the visualization.
		/// <para>The default implementation always returns <see langword="true"/>.</para>
		/// </summary>
		protected internal virtual bool IsAggregationEnabled()
		{
			return true;
		}

		internal static double GetTransparency(DocumentNode node)
		{
			var visualization = node as Visualization;
			if (visualization != null)
			{
				return visualization.Transparency;
			}
			return node.Context.GetAncestor<Visualization>().Transparency;
		}

		internal IndexSet GetMarkedRows_DoNotUseForNewCode()
		{
			return PlotDataModel.GetMarkedRows_DoNotUseForNewCode();
		}

		internal IList<IList<IPlotDetail>> GenerateDetails()
		{
			IList<IList<IPlotDetail>> toolTips = new List<IList<IPlotDetail>>();
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressDescription_GeneratingPlotDetails, () => GeneratePlotDetailsCore(toolTips));
			return toolTips;
		}

		internal Selection CreateSymbolicSelectionForHighlight(IMarkableTable table, IndexSet rows, PlotDataConfiguration dataConfiguration)
		{
			if (rows.Count == 0 || !(table is DataTable || table is DataView2WithHierarchies))
			{
				return Selection.CreateEmpty();
			}

			var dataView = table as DataView2WithHierarchies;
			if (dataConfiguration.DataTable.IsExternal && dataView != null && !dataConfiguration.IsTrulyAggregating(dataView.ViewType) && dataConfiguration.DataTable.ExternalPrimaryKeyColumns == null)
			{
				return Selection.CreateEmpty();
			}

			Selection wholeSelection = Selection.CreateEmpty();
			Selection wholeFiltering = Selection.CreateFull();
			bool hasUnsupportedSelection = false;

			CxxTableId lowLevelId;
			if (table is DataView2)
			{
				// Only interactive selection configurations contribute. The first one producing a
				// non-empty selection ends the loop and supplies the filtering, since only one
				// subset can intersect.
				foreach (var selectionConfig in dataConfiguration.SelectionConfigurations)
				{
					if (selectionConfig.Interactive)
					{
						var viewRows = selectionConfig.GetSelectionRows(table as DataView2, rows);
						string error;
						Selection selectForConfig = CreateSymbolicSelection(table, viewRows, dataConfiguration, out error);
						// A null selection means symbolic marking is not possible for this
						// configuration, so the whole result falls back to an index-set selection
						// over the given rows.
						if (selectForConfig == null)
						{
							hasUnsupportedSelection = true;
							break;
						}

						wholeSelection = wholeSelection.Or(selectForConfig);
						if (!(selectForConfig is EmptySelection))
						{
							// Only one subset can have an intersecting selection/subset configuration. 
							wholeFiltering = AddFiltering(Selection.CreateFull(), selectionConfig, out error);
							break;
						}
					}
				}

				if (hasUnsupportedSelection)
				{
					wholeSelection = CreateIndexSetSelection(table, rows, dataConfiguration);
				}
			}
			else
			{
				// Only data views reach the combination below; any other markable table yields an
				// empty selection.
				return wholeSelection;
			}

			// The index-set fallback returns null for external tables, which is reported as an
			// empty selection.
			if (wholeSelection == null)
			{
				return Selection.CreateEmpty();
			}

			lowLevelId = (table as DataView2WithHierarchies).GetLowLevelId();
			return Selection.CreateWithIndexSet(wholeSelection, rows, lowLevelId, wholeFiltering);
		}

		internal Selection CreateSymbolicSelectionWithIndexSetFallback(IMarkableTable table, IndexSet rows, PlotDataConfiguration dataConfiguration, out string errorMessage)
		{
			errorMessage = null;
			Selection wholeSelection = null;
			// Symbolic selections of all interactive configurations are combined with Or, each
			// restricted to its subset's filtering. If any configuration fails, the combined
			// result is discarded and the index-set selection is used; errorMessage keeps the last
			// failure text.
			foreach (var selectionConfig in dataConfiguration.SelectionConfigurations)
			{
				if (selectionConfig.Interactive)
				{
					var viewRows = selectionConfig.GetSelectionRows(table as DataView2, rows);
					Selection selectForConfig = CreateSymbolicSelection(table, viewRows, dataConfiguration, out errorMessage);
					if (selectForConfig != null)
					{
						selectForConfig = AddFiltering(selectForConfig, selectionConfig, out errorMessage);
					}
					if (selectForConfig != null)
					{
						wholeSelection = wholeSelection != null ? wholeSelection.Or(selectForConfig) : selectForConfig;
					}
					else
					{
						wholeSelection = null;
						break;
					}
				}
			}
			wholeSelection = wholeSelection ?? CreateIndexSetSelection(table, rows, dataConfiguration);
			return wholeSelection;
		}

		[ProtectedAttribute]
		internal Selection AddFiltering(Selection selection, PlotDataSelectionConfiguration subset, out string error)
		{
			error = null;
			// With no subset the visualization's general filtering is used; a null filtering
			// leaves the selection unchanged.
			Selection filtering = subset == null ? Data.GetFilteredRows() : Data.GetFilteredRows(subset);
			if (filtering != null)
			{
				var sel = selection.And(filtering);
				// Disallow if mark selection is larger than allowed in where clause configured of the data table.
				if (sel.SelectionComplexity >= Data.DataTableReference.Capabilites.MarkingWhereClauseLimit)
				{
					error = DataResources.MarkingPlotIssueTooManyItems;
					return null;
				}

				return sel;
			}
			return selection;
		}

		internal Selection CreateIndexSetSelection(IMarkableTable table, IndexSet rows, PlotDataConfiguration dataConfiguration)
		{
			var dataView = table as DataView2WithHierarchies;
			var baseDataTable = Data.DataTableReference;
			// Index-set selections need the data rows, so external tables return null here.
			if (baseDataTable.IsExternal)
			{
				return null; // Not supported for Extractor tables - we need access to the data rows.
			}
			// For aggregating views the marked view rows are mapped back to base table rows
			// through a temporary base map disposed at the end of the block.
			if (dataView != null && dataConfiguration.IsTrulyAggregating(dataView.ViewType))
			{
				using (DisposableCollection disposables = new DisposableCollection())
				{
					BaseMap2 baseMap = dataView.CreateBaseMap(disposables);
					IndexSet dataRows = baseMap.GetBaseRowIndexes(rows);
					if (dataRows.IsEmpty)
					{
						return Selection.CreateEmpty();
					}
					return Selection.CreateFromIndexSet(dataRows, baseDataTable);
				}
			}
			return CreateIndexSetSelectionForBaseTable(rows, baseDataTable, dataView);
		}

		internal Selection CreateSymbolicSelection(IMarkableTable view, IndexSet rows, PlotDataConfiguration dataConfiguration, out string errorMessage, ISet<string> axesToIgnore = null)
		{
			errorMessage = null;

			// Empty rows always give an empty selection; full rows give a full selection only when
			// no filter rules apply.
			if (rows.IsEmpty)
			{
				return Selection.CreateEmpty();
			}
			if (rows.IsFull && !HasFilterRules)
			{
				return Selection.CreateFull();
			}
			if (view is DataView) // old!
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create symbolic selection from an old data view.");
			}
			else if (view is DataTable)
			{
				// A data table cannot give a symbolic selection; null tells callers to use index
				// sets.
				return null;
			}

			// Cast to new data view.
			var dataView = view as DataView2;
			if (dataView == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempting to create symbolic selection from unclear object.");
			}
			if (dataView.ViewType != DataViewType.Inner && dataView.ViewType != DataViewType.Outer)
			{
				throw ExceptionHelper.InvalidOperation("Attempting to create symbolic selection from unexpected data view.");
			}

			DataTable table = Data.DataTableReference;
			// A non-aggregated view needs either a row id column or external primary key columns
			// to identify rows.
			if (!dataConfiguration.IsTrulyAggregating(dataView.ViewType) && !dataView.ContainsColumn("__RowId__")
				&& table.ExternalPrimaryKeyColumns == null) // Need marking support for DV without Row id for external data.
			{
				// The view is non-aggregated, use of RowIds required RowIdSet marking, but no such axis exists, we can't create such a selection.
				errorMessage = Resources.MarkingPlotIssueNoPrimaryKey;
				return null;
			}

			// These configurations always use index-set marking, so null is returned.
			if (DataConfiguration.ForceIndexSetMarking || DataConfiguration.ContainsMultipleNonAggregatingExpressions)
			{
				return null;
			}
			Selection selection = null;
			if (dataConfiguration.IsTrulyAggregating(dataView.ViewType))
			{
				selection = dataView.CreateSymbolicSelectionForRowsInAggregatedView(rows, dataConfiguration, Data.GetFilteredRows(), axesToIgnore);
			}
			else if (dataConfiguration.DistinctColumns.Count > 0)
			{
				selection = dataView.CreateSymbolicSelectionForRowsInNonAggregatedViewUsingDistinct(rows, dataConfiguration);
			}
			else if (table.IsExternal && (table.ExternalPrimaryKeyColumns != null))
			{
				selection = dataView.CreateSymbolicSelectionForRowsInNonAggregatedView(rows, dataConfiguration);
			}

			if ((selection == null) || (selection.Validity == SelectionValidity.TooComplex) || (selection.SelectionComplexity >= table.Capabilites.MarkingWhereClauseLimit))
			{
				// The complexity limit check is redundant since HandleMultipleSelections checks for the limit. Keeping it here just for safety.
				errorMessage = DataResources.MarkingPlotIssueTooManyItems;
				return null;
			}

			// For external tables, normal axes whose expressions contain non-integer numeric
			// values cannot be marked symbolically.
			if (table.IsExternal)
			{
				var dataTypes = GetAxes().Where(a => a.AxisMode == AxisMode.Continuous && a.PlotExpressionTypeChecked != null)
										 .Select(a => a.PlotExpressionTypeChecked.Expression)
										 .Where(expr => expr != null);
				if (dataTypes.Any(expr => expr.AxisExpressions.Any(e => e.DataType.IsNumeric && !e.DataType.IsInteger)))
				{
					errorMessage = Resources.MarkingPlotIssueFloatingPointCategoriesInExternalData;
					return null;
				}
			}

			return selection;
		}

		private static Selection CreateIndexSetSelectionForBaseTable(IndexSet rows, DataTable baseTable, DataView2 dataView)
		{
			if (dataView == null)
			{
				return Selection.CreateFromIndexSet(rows, baseTable);
			}

			var dataRows = dataView.CreateIndexSetForBaseTableFromMarkedRows(rows, baseTable);
			return Selection.CreateFromIndexSet(dataRows, baseTable);
		}

		internal void WriteDetails(Stream stream)
		{
			// Using a string formatter makes the exceptions for values that cannot be formatted more user-friendly.
			DataType dataType = DataType.String;
			IDataFormatter stringFormatter = new ExcelFormatter(dataType.InvariantFormatter, '\t');
			IList<IList<IPlotDetail>> toolTips = GenerateDetails();

			// Headers go to a separate buffer first so they can be left out when every detail name
			// is empty.
			ChunkedMemoryStream headerStream = new ChunkedMemoryStream();
			StreamWriter headerWriter = new StreamWriter(headerStream, Encoding.Unicode);
			bool emptyHeaders = true;

			if (toolTips.Count > 0)
			{
				// Header names come from the first row of details only, so all rows are assumed to
				// share that column layout.
				for (int i = 0; i < toolTips[0].Count; i++)
				{
					var detail = toolTips[0][i];
					if (emptyHeaders && !string.IsNullOrEmpty(detail.Name))
					{
						emptyHeaders = false;
					}
					headerWriter.Write(stringFormatter.Format(detail.Name));
					if (i < toolTips[0].Count - 1)
					{
						headerWriter.Write('\t');
					}
				}
				// Each line ends with CR LF, and values are tab separated; formatting with a
				// tab-aware formatter keeps tabs in values from breaking columns.
				headerWriter.Write('\r');
				headerWriter.Write('\n');
				headerWriter.Flush();
			}

			StreamWriter writer = new StreamWriter(stream, Encoding.Unicode);
			if (!emptyHeaders)
			{
				headerStream.Seek(0, SeekOrigin.Begin);
				StreamReader reader = new StreamReader(headerStream);
				writer.Write(reader.ReadToEnd());
			}

			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressDescription_WritingPlotDetails, () =>
			{
				foreach (var tooltip in toolTips)
				{
					for (int i = 0; i < tooltip.Count; i++)
					{
						// Non-text details leave an empty cell but still get their tab, keeping
						// columns aligned.
						if (tooltip[i] is TextPlotDetail plotDetail)
						{
							writer.Write(stringFormatter.Format(plotDetail.Value));
						}

						if (i < tooltip.Count - 1)
						{
							writer.Write('\t');
						}
					}

					writer.Write('\r');
					writer.Write('\n');
					// Cancellation is checked once per written row.
					ProgressService.CurrentProgress.CheckCancel();
				}

				writer.Flush();
			});
		}

		internal bool HasFilterRules
		{
			get
			{
				return SupportsFilterRulesCore() && filterRules.GetActiveFilterRules(DataConfiguration).Any();
			}
		}

		internal virtual Visualization GetInteractiveVisualization()
		{
			return this;
		}

		/// <summary>
		/// Given a <see cref="Legend"/> document node id return a Visualization or <c>null</c>.
		/// </summary>
		internal virtual Visualization GetVisualizationFromLegend(Guid legendDocumentNodeId)
		{
			if (Legend.DocumentNodeId != legendDocumentNodeId)
			{
				return null;
			}
			return this;
		}

		#region Utility methods

		internal static Range GetNumericRange(IDataColumn column, bool onlyPositive = false)
		{
			var hc = column as CachedHierarchyColumn;
			if (hc != null)
			{
				var impl = hc.ImplementationHierarchy as CxxDataHierarchyImpl;
				if (impl != null)
				{
					var levelRanges = impl.GetLeafIndexToRangeMapping();
					if (onlyPositive)
					{
						// SkipWhile drops only leading ranges that are valid and touch zero or
						// below; a later non-positive range is still included in the union.
						return Range.Union(levelRanges.SkipWhile(r => r.IsValidRange && (r.Low <= 0 || r.High <= 0)));
					}
					return Range.Union(levelRanges);
				}
			}
			// Non-hierarchy columns scan all rows; an invalid result becomes the empty range.
			var r2 = column.RowValues.FindNumericRange(new IndexSet(column.RowValues.Count, true));
			return r2.IsValidRange ? r2 : Range.EmptyRange;
		}

		internal static Range GetActiveNumericRange(IDataColumn column)
		{
			var hc = column as CachedHierarchyColumn;
			if (hc != null)
			{
				var impl = hc.ImplementationHierarchy as CxxDataHierarchyImpl;
				if (impl != null)
				{
					return impl.GetActiveContinuousHierarchyNumericRange();
				}
			}

			// Only cached hierarchy columns backed by the native hierarchy have an active range;
			// all others get the invalid range.
			return Range.InvalidRange;
		}

		#endregion

		#region Legacy support

		internal static IDataFormatter CreatePreferenceAxisFormatter(DataType dataType)
		{
			return CreateAxisFormatterImplementation(dataType) ?? dataType.CreateLocalizedFormatter();
		}

		#endregion

		internal static bool ConfigurePlot(VisualContent visual, VisualContent sourceVisual)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);

			var sourceViz = sourceVisual as Visualization;
			var viz = visual as Visualization;
			if (sourceViz == null || viz == null)
			{
				return false; // Not a supported combo.
			}

			// Store current ShowTitle - ApplyUserPreferences sets it to false and it's not let go 
			// This is necessary in this case because the Create Visualization command as well as New Tab only let go of the visual's title once     
			bool sourceVisualShowTitle = sourceViz.Visual.ShowTitle;

			viz.ApplyUserPreferences();

			// Apply Plot Config info to viz from the source visualization.
			if (!viz.InitFrom(sourceViz))
			{
				// The attempt at copying axes setting from old activeVisual failed - an axis has incompatible types
				// for the new visualization, so plot the new visualization using heuristics instead. 
				// First go get the default settings for legend position, where clause expression, etc.
				viz.AutoConfigure();

				// Read settings that should be preserved regardless.
				viz.Data.LimitingMarkingsEmptyBehavior = sourceViz.Data.LimitingMarkingsEmptyBehavior;
				viz.Data.LimitingMarkingsEmptyMessage = sourceViz.Data.LimitingMarkingsEmptyMessage;
				viz.Data.LimitingMarkingsEmptyMessageFontInfo = sourceViz.Data.LimitingMarkingsEmptyMessageFontInfo;
				viz.Data.WhereClauseExpression = sourceViz.Data.WhereClauseExpression;
				viz.Data.WhenClause.CopyFrom(sourceViz.Data.WhenClause);
			}

			// Defaults should be set after the migration to ensure the same behavior.
			viz.HandleMultipleSelections();

			viz.Visual.ShowTitle = sourceVisualShowTitle;

			return true;
		}

		internal override StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			var handles = new List<StreamingSubscriptionHandle>();

			handles.Add(PlotDataModel.SubscribeToStreamingData());
			handles.Add(new DynamicStreamingSubscriptionHandle<VisualContent, DataTable>(
							this,
							vc => ReferencedDataTables,
							dataTable => dataTable.SubscribeToStreamingData(),
							Trigger.CreatePropertyTrigger(this, PropertyNames.DataConfiguration)));

			return new AggregatedStreamingSubscriptionHandle(handles);
		}

		protected virtual void GetActiveRangesTrigger(DocumentNode target, IList<Trigger> triggers)
		{
			if (target is Axis)
			{
				triggers.Add(Trigger.CreateSubTreeTrigger(Context.GetService<PlotDataModel>(), typeof(DataView2), DocumentNode.PropertyNames.IsAttached, DataView2.PropertyNames.BaseResult, DataView2.PropertyNames.Columns));
			}
		}
	}
}
