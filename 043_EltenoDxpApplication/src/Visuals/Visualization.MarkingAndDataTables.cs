/*
 * Extends the visualization with marking state, axis auto-configuration, formatting lookups and
 * data-table refresh tracking. Marking questions go to the plot data model and its views. The data
 * configuration, the data table relations and the services in Context supply the rest.
 * ComputePlotViewIndexSetMarking turns a row mask into a marking for the underlying view. It
 * combines that mask with the rows already marked, and first widens it for views that do not truly
 * aggregate. The trigger methods and ReferencedDataTables together decide when the visualization
 * must react to tables being refreshed, added or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Application.Visuals.FittingModels;
using static Elteno.Dxp.Application.Visuals.MapChart;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Persistence;
using System.Drawing.Imaging;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Application.Visuals
{
	public abstract partial class Visualization : VisualContent, IPlotConfigureService, IPlotDataConfigurationProvider, IPlotActiveRangeProvider, IPlotSortOrderProvider, IDefinesImplicitDataProperties
	{
		/// <summary>
		/// Delegates to the plot data model; virtual so subclasses can widen what counts as pending
		/// streaming data.
		/// </summary>
		internal virtual bool IsAwaitingStreamingData()
		{
			return PlotDataModel.IsAwaitingStreamingData();
		}

		/// <summary>
		/// Same check as above, but through the model's variant that leaves out streaming data for
		/// marking.
		/// </summary>
		internal bool IsAwaitingNonMarkingStreamingData()
		{
			return PlotDataModel.IsAwaitingNonMarkingStreamingData();
		}

		#region DO NOT USE - Auto-configure helpers

		/// <summary>
		/// Changes the axis only when a non-empty expression comes back, switching it to continuous
		/// mode. A null or hierarchy column can still give a row-count expression, and the column
		/// is then recorded in usedColumns only when it is non-null.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void AutoConfigureAggregatingAxis(Axis axis, DataColumn column, DataTable view, HashSet<DataColumn> usedColumns)
		{
			PlotExpressionParsed expression = GetAutoConfigureAggregatingExpression(column, view, axis);
			if (!expression.IsEmpty)
			{
				axis.AxisMode = AxisMode.Continuous;
				axis.PlotExpression = expression;
				if (column != null && !usedColumns.Contains(column))
				{
					usedColumns.Add(column);
				}
			}
		}

		///<summary>
		/// Supports Visualization.AutoConfigureAggregatingAxis().
		/// 
		/// Do not use outside of the official C# sources.
		///</summary>
		[DoNotUseOutsideAssembly]
		internal static PlotExpressionParsed GetAutoConfigureAggregatingExpression(DataColumn column, DataTable view, IDataAxis axis)
		{
			if (column == null || column.IsHierarchyColumn)
			{
				// Vi kan bara använda Sum(Rows) om tabellen faktiskt har en Rows-kolumn. Rows finns inte med i kolumnsamlingen.
				// Vi får alltså frågan om hur vi ska hantera ren Rows genom att titta på vilka expression-typer tabellen stöder.
				if (view.Capabilites.SupportsExpression(PlotExpressionParsed.RowCountContinuous))
				{
					return PlotExpressionParsed.RowCountContinuous;
				}
			}
			else
			{
				// A regular column gets the suggested aggregation method wrapped around its
				// unqualified name, so the expression stays bound to the axis's own table.
				return PlotExpressionParsed.SingleColumnMethodContinuousUnqualified(ColumnCategories.GetSuggestedAggregationMethod(column, string.Empty, axis, false), column.Name);
			}
			// Reached only for a null or hierarchy column when the table cannot evaluate the
			// row-count expression; callers treat the empty result as "leave the axis alone".
			return PlotExpressionParsed.EmptyContinuous;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the formatting nodes for one axis. A 3D scatter plot is keyed by axis name, and
		/// any name other than X, Y or Z gives an empty dictionary. Other visualizations need
		/// IXyAxes and only fill entries for their X or Y axis.
		/// </summary>
		internal virtual Dictionary<AxisFormattingKey, FormattingNode> GetFormattingNodes(ScaleAxisBase axis)
		{
			Dictionary<AxisFormattingKey, FormattingNode> nodes = new Dictionary<AxisFormattingKey, FormattingNode>();
			if (this is ScatterPlot3D)
			{
				switch (axis.Name)
				{
					case ("X"):
						nodes.Add(AxisFormattingKey.XAxisFormatting, new FormattingAxisFormattingNode(axis));
						break;
					case ("Y"):
						nodes.Add(AxisFormattingKey.YAxisFormatting, new FormattingAxisFormattingNode(axis));
						break;
					case ("Z"):
						nodes.Add(AxisFormattingKey.ZAxisFormatting, new FormattingAxisFormattingNode(axis));
						break;
				}

				return nodes;
			}

			IXyAxes axes = this as IXyAxes;
			if (axes == null)
			{
				return nodes;
			}
			if (axis.Equals(axes.XAxis))
			{
				nodes.Add(AxisFormattingKey.XAxisFormatting, new FormattingAxisFormattingNode(axis));
			}
			else if (axis.Equals(axes.YAxis))
			{
				// A Y axis can get two entries. For example, one supporting Dual and Color scaling
				// gets a DualScalesFormattingNode under YAxisDualFormatting and a
				// MultipleScalesFormattingNode under YAxisFormatting.
				if (axis.SupportScaleMode(IndividualScalingMode.Dual))
				{
					nodes.Add(AxisFormattingKey.YAxisDualFormatting, new DualScalesFormattingNode((ScaleAxis)axis));
				}
				// Color or trellis scaling needs the multiple-scales node and assumes the axis is
				// a ScaleAxis; otherwise the plain axis node is used.
				FormattingNode node = (!axis.SupportScaleMode(IndividualScalingMode.Color) && !axis.SupportScaleMode(IndividualScalingMode.Trellis)) ?
					(FormattingNode)new FormattingAxisFormattingNode(axis) : new MultipleScalesFormattingNode((ScaleAxis)axis);
				nodes.Add(AxisFormattingKey.YAxisFormatting, node);
			}
			return nodes;
		}

		[Protected]
		internal string GetAxisTextForExport(Axis axis)
		{
			// No export text when the axis has no expression or only shows the default
			// column-names level.
			if(axis.PlotExpression.IsEmpty || axis.PlotExpression.IsSingleDefaultColumnNamesLevel)
			{
				return string.Empty;
			}
			DataTable dataTable = Data.DataTableReference;
			// The display string is resolved against the visualization's data table, using the
			// axis name map.
			return axis.PlotExpression.GetTruncatedDisplayString(dataTable, 0, false, GetAxisNameMap());
		}

		/// <summary>
		/// True only when a marking limits the data and at least one C++-backed view reports an
		/// empty marking for the current configuration; other view types are skipped.
		/// </summary>
		private bool HasEmptyMarking()
		{
			var dataMarkingSelections = from selection in Data.Filterings.OfType<DataMarkingSelection>()
										select selection;

			if (dataMarkingSelections.Any() == false)
			{
				return false;
			}

			foreach (DataView2 view in PlotDataModel.AllViews)
			{
				var cxview = view as DataView2Cxx;
				if (cxview != null && cxview.HasEmptyMarking(DataConfiguration))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rendering changes only when the "show message" behavior is chosen and the limiting
		/// marking is empty.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual bool HasAlteredRendering()
		{
			if (Data.LimitingMarkingsEmptyBehavior != LimitingMarkingsEmptyBehavior.ShowMessage)
			{
				return false;
			}

			return HasEmptyMarking();
		}

		[DoNotUseOutsideAssembly]
		internal bool HasShowAllAndEmptyMarking()
		{
			if (Data.LimitingMarkingsEmptyBehavior != LimitingMarkingsEmptyBehavior.ShowAll)
			{
				// Not "show all", don't prevent caching
				return false;
			}

			return HasEmptyMarking();
		}

		/// <summary>
		/// Transparency starts at 0.
		/// </summary>
		private void CreateTransparencyProperty(out UndoableProperty<double> transparency)
		{
			base.CreateProperty(PropertyNames.Transparency, out transparency, 0d);
		}

		/// <summary>
		/// Guards transparency members on types whose SupportsTransparency is false by throwing
		/// NotSupported.
		/// </summary>
		private void ValidateSupportsTransparency()
		{
			if (!SupportsTransparency)
			{
				throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.NotSupported("The type {0} does not support transparency.", base.GetType().FullName);
			}
		}

		/// <summary>
		/// The registry layers this visualization's implicit data properties over the registry of
		/// the outer scope.
		/// </summary>
		internal virtual IDataPropertyRegistry GetDataPropertyRegistry(IDataPropertyRegistry registryInOuterScope)
		{
			return new VisualizationDataPropertyRegistry(implicitProperties.Value, registryInOuterScope);
		}

		/// <summary>
		/// Marked items get a static MarkedColor only when a separate marked color is enabled and a
		/// marking is set; otherwise no effect.
		/// </summary>
		internal virtual ColorEffect MarkedColorEffect
		{
			get
			{
				if (useSeparateColorForMarkedItems.Value == false)
				{
					return ColorEffect.None;
				}
				else if (Data.MarkingReference != null)
				{
					return new StaticColorEffect(MarkedColor);
				}
				else
				{
					return ColorEffect.None;
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal virtual ColorEffect GetMarkedOutlineColorEffect(Box box)
		{
			if (useSeparateColorForMarkedItems.Value == false)
			{
				return new BlendColorEffect(ColorInfo.GetBestReadabilityColor(box.GetBackgroundColorInHierarchy(), box.Color, box.SecondaryColor), 0.7);
			}
			return null;
		}

		/// <summary>
		/// When marking has no color of its own, unmarked items are faded. Once any row is marked
		/// they blend toward the background at 0.8; the inner view is checked in preference to the
		/// outer one.
		/// </summary>
		internal virtual ColorEffect GetUnmarkedColorEffect(Box box)
		{
			if (Data.MarkingReference != null && useSeparateColorForMarkedItems.Value == false)
			{
				if (PlotDataModel.Marking != null && Data.DataTableReference != null && PlotDataModel.View != null)
				{
					bool any = (PlotDataModel.InnerView ?? PlotDataModel.View).IsAnyMarked();
					if (any)
					{
						return new BlendColorEffect(box.GetBackgroundColorInHierarchy(), 0.8);
					}
				}
			}
			return ColorEffect.None;
		}

		/// <summary>
		/// Finds how an expression on this visualization's table maps to another table. It returns
		/// null when there are no column names, no data table, no table with the target name, or no
		/// matching relation.
		/// </summary>
		internal virtual MatchedColumnRelation MapExpressionCore(ColumnExpressionParsed mainExpression, string targetTableName)
		{
			DataManager dataManager = Context.GetService<DataManager>();

			if (mainExpression.ColumnNamesQualified.Count == 0)
			{
				return null;
			}

			if (Data.DataTableReference == null)
			{
				return null;
			}
			// Names are qualified with the visualization's own table name so relations can be
			// matched against the target table.
			mainExpression = mainExpression.QualifyNames(Data.DataTableReference.Name);

			DataTable targetDataTable;
			if (dataManager.Tables.TryGetValue(targetTableName, out targetDataTable))
			{
				// Only the first matching relation is used.
				Pair<MatchedColumnRelation, ColumnRelation> p = Data.Relations.GetMatchingRelations(mainExpression, targetDataTable).FirstOrDefault();
				if (p != null)
				{
					return p.First;
				}
			}
			return null;
		}

		/// <summary>
		/// Without enabled filter rules the plain full selection is enough. With them, every row of
		/// the view is marked in a full index set, which is then turned into a symbolic selection.
		/// The warning message is discarded.
		/// </summary>
		internal Selection GetFullSelection()
		{
			Selection selection = Selection.CreateFull();
			if (SupportsFilterRulesCore() && filterRules.GetEnabledRules().Any())
			{
				var indexSetBuilder = new IndexSet(((DataView2)PlotDataModel.View).GetRowCount(), true);
				string warningMessage;
				selection = CreateSymbolicSelectionWithIndexSetFallback(PlotDataModel.View, indexSetBuilder, DataConfiguration, out warningMessage);
			}
			return selection;
		}

		/// <summary>
		/// Lists the names of axes that can take over expressions. Inner axes are left out unless
		/// inner is true.
		/// </summary>
		internal IEnumerable<string> GetPreferredAxesForOverExpressions(bool inner)
		{
			// In order of decreasing significance for over expressions
			string[] order = { "X", "Y", "Z", "Rows", "Columns" };
			bool omitInnerAxes = !inner;

			var axesThatSupportOverUnderExpressions =
				from a in GetAxes()
				where a.PlotExpressionParsed.IsValid
						&& !a.PlotExpressionParsed.IsEmpty
						&& a.ConfigurationError == null
						&& PlotDataConfigurationBuilder.SupportsOverExpressions(a)
						&& !(a.IsInner && omitInnerAxes)
				select a.Name;

			var axisNames = axesThatSupportOverUnderExpressions.ToList();
			// Known names come first in the fixed order and the rest follow in axis order. For
			// example, valid axes Color, Y and X yield X, Y, Color.
			return (from s in order join a in axisNames on s equals a select a)
				   .Concat(axisNames.Where(a => !order.Contains(a)));
		}

		/// <summary>
		/// Returns null when there is no mask, the table is not a hierarchy view over a C++ view,
		/// or no handle without marking exists. A mask whose capacity differs from the view's row
		/// count throws.
		/// </summary>
		[Protected]
		internal PlotViewIndexSetMarking ComputePlotViewIndexSetMarking(IndexSet mask, IMarkableTable dataTable, DataSelectionOperation dataSelectionOperation)
		{
			if (mask == null)
			{
				return null;
			}

			DataView2WithHierarchies hierarchiesDataView = dataTable as DataView2WithHierarchies;
			if (hierarchiesDataView == null)
			{
				return null;
			}

			DataView2Cxx dataView = hierarchiesDataView.MainView as DataView2Cxx;
			if (dataView == null)
			{
				return null;
			}
			ViewHandle handle = dataView.TryGetCxxViewHandleWithoutMarking();

			if (handle == null)
			{
				return null;
			}

			if (handle.GetRowCount() != mask.Capacity)
			{
				throw new InvalidOperationException("Index set mismatch.");
			}

			CxxTableId viewId = handle.ViewResult.ViewId;

			// In views that do not truly aggregate, one underlying row can appear on several view
			// rows, so the mask is widened first.
			if (DataConfiguration.IsTrulyAggregating(hierarchiesDataView.ViewType) == false)
			{
				mask = ExtendMarkingToAllViewRowsThatCorrespondToRowsMarkedInTheBaseDataTable(hierarchiesDataView, mask);
			}

			IndexSet resultingMarking = null;
			// Combines the mask with the rows already marked. For example, with mask {1,2} and
			// marked {2,3}, Add gives {1,2,3}, Subtract {3} and Intersect {2}.
			switch (dataSelectionOperation)
			{
				case DataSelectionOperation.Replace:
					resultingMarking = mask;
					break;
				case DataSelectionOperation.Add:
					resultingMarking = IndexSet.Or(mask, hierarchiesDataView.GetMarkedRows_DoNotUseForNewCode());
					break;
				case DataSelectionOperation.Subtract:
					resultingMarking = IndexSet.And(IndexSet.Not(mask), hierarchiesDataView.GetMarkedRows_DoNotUseForNewCode());
					break;
				case DataSelectionOperation.Intersect:
					resultingMarking = IndexSet.And(mask, hierarchiesDataView.GetMarkedRows_DoNotUseForNewCode());
					break;
				default:
					throw new ArgumentOutOfRangeException("dataSelectionOperation");
			}

			return new PlotViewIndexSetMarking(resultingMarking, viewId);
		}

		/// <summary>
		/// Returns an index set where all rows in the inner view that correspond to rows marked in the parent view are marked.
		/// Needed for correct "count marked rows" behavior.
		/// </summary>
		[Protected]
		internal virtual IndexSet ExtendMarkingToAllViewRowsThatCorrespondToRowsMarkedInTheBaseDataTable(DataView2WithHierarchies dataView, IndexSet mask)
		{
			// With an empty or full mask nothing can be widened.
			if (mask.IsEmpty || mask.IsFull)
			{
				// Agg and No Aggs behave the same in these cases
				return mask;
			}

			IDataColumn markingColumn, rowIdColumn;
			// Works only when the view exposes both the marking and row-id columns; the marking
			// column is fetched only to check that it exists.
			if (dataView.TryGetColumn("__Marking__", out markingColumn) && dataView.TryGetColumn("__RowId__", out rowIdColumn))
			{
				// The min and max aggregates over __RowId__ run across the whole view, so the
				// first cursor row already holds the full id range.
				var builder = new DataRowCursorBuilder(dataView);
				var maxExpression = ParsedSelectItem.MaxAgg(ParsedSelectItem.Column(new QualifiedName("__RowId__", null)));
				var minExpression = ParsedSelectItem.MinAgg(ParsedSelectItem.Column(new QualifiedName("__RowId__", null)));
				ExpressionCursor<int> maxRowCursor = builder.Create<int>(new ColumnExpressionParsed(maxExpression), ((CachedDataColumn)rowIdColumn).ImplementationColumn.ColumnOrigin);
				ExpressionCursor<int> minRowCursor = builder.Create<int>(new ColumnExpressionParsed(minExpression), ((CachedDataColumn)rowIdColumn).ImplementationColumn.ColumnOrigin);
				int lastMaxRow = -1;
				int lastMinRow = -1;
				foreach (CursorRow row in builder.Build())
				{
					// Only care about the first row.
					lastMaxRow = maxRowCursor.CurrentValue;
					lastMinRow = minRowCursor.CurrentValue;
					break;
				}
				// A negative id after the loop means no usable range was read, and the mask is
				// kept as it is.
				if (lastMinRow < 0 || lastMaxRow < 0)
				{
					return mask;
				}
				var parentViewBuilder = new DataRowCursorBuilder(dataView);
				parentViewBuilder.Where(mask);


				var parentViewRowIdCursor = parentViewBuilder.Create<int>(rowIdColumn);
				// Marked row ids are stored offset by the minimum. For example, ids 10 to 14 give
				// capacity 5, and id 12 is stored at index 2.
				var markedParentViewRowsBuilder = new IndexSetBuilder(lastMaxRow - lastMinRow + 1);
				foreach (CursorRow row in parentViewBuilder.Build())
				{
					// Where(mask) should already ensure that all these rows are marked, so no need to filter here.
					markedParentViewRowsBuilder.AddIndex(parentViewRowIdCursor.CurrentValue - lastMinRow);
				}

				IndexSet markedParentRowsIndexSet = markedParentViewRowsBuilder.Build();
				if (markedParentRowsIndexSet.Count == 0)
				{
					return mask;
				}

				// Second pass over every view row. Each row whose row id belongs to a marked row
				// is added by its view row index, so every row sharing an id with a marked row
				// becomes marked.
				var innerViewBuilder = new DataRowCursorBuilder(dataView);

				var rowIndexCursor = innerViewBuilder.CreateRowIndex();
				var innerParentViewRowIdCursor = innerViewBuilder.Create<int>(rowIdColumn);
				var finalMaskBuilder = new IndexSetBuilder(dataView.GetRowCount());
				foreach (CursorRow row in innerViewBuilder.Build())
				{

					if (markedParentRowsIndexSet[innerParentViewRowIdCursor.CurrentValue - lastMinRow])
					{
						finalMaskBuilder.AddIndex(rowIndexCursor.CurrentValue);
					}
				}
				return finalMaskBuilder.Build();
			}

			return mask;
		}
		/// <summary>
		/// Gets the <see cref="PreferenceBase"/> associated with this visualization.
		/// </summary>
		/// <returns>
		/// A <c>PreferenceBase</c> instance for this visualization, <c>null</c> if no preferences are associated with this visualization.
		/// </returns>
		internal PreferenceBase GetPreferences()
		{
			// The preference manager comes from Context; subclasses choose the preference object
			// through GetPreferencesCore.
			var preferenceManager = Context.GetService<PreferenceManager>();
			return GetPreferencesCore(preferenceManager);
		}

		/// <summary>
		/// Can be overriden in subclasses to retrieve the <see cref="PreferenceBase"/> belonging to this visualization.
		/// </summary>
		internal virtual PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return null;
		}

		/// <summary>
		/// Gets the trigger which fires on events that might affect the result of the property <see cref="AnyDataTableNeedsRefresh"/>.
		/// </summary>
		/// <returns>
		/// The trigger for the properties NeedsRefresh and IsRefreshableFromSource on the referenced DataTables in Data.
		/// </returns>
		internal virtual Trigger GetDataTablesNeedsRefreshTrigger()
		{
			// Collects every trigger into one composite, so any change listed here fires it.
			var triggers = new List<Trigger>();

			// Need to check if Data is ever set, and also when Data.DataTableReference changes
			triggers.Add(Trigger.CreateMutablePropertyTrigger<DataTable>(Data, VisualizationData.PropertyNames.DataTableReference, DataTable.PropertyNames.NeedsRefresh, DataTable.PropertyNames.IsRefreshableByNeed));

			// Watches refresh flags on every table the data manager holds, not only the referenced
			// ones.
			var dataManager = Context.GetService<DataManager>();
			triggers.Add(Trigger.CreateSubTreeTrigger(dataManager, typeof(DataTable), DataTable.PropertyNames.NeedsRefresh, DataTable.PropertyNames.IsRefreshableByNeed));

			// DataTables.Remove and DataTables.Add must also trigger, since DataTables may be removed, and the triggers 
			// are cached. There's no way of reattaching this trigger if the Tables have been readded.
			triggers.Add(Trigger.CreatePropertyTrigger(dataManager.Tables, DataTableCollection.PropertyNames.Items));

			// MultipleTableMatches must trigger as nodes can be added/removed for this property and
			// this alters the result
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.MultipleTableMatches));

			// Any changes to the fitting model collection or the curve fitting models with reference tables has to trigger.
			var fittingModelHost = this as IFittingModelHost;
			// Only fitting-model hosts add triggers for their collection and for models that
			// reference tables.
			if (fittingModelHost != null)
			{
				FittingModelCollection fittingModels = fittingModelHost.FittingModels;
				var collTrigger = Trigger.CreatePropertyTrigger(fittingModels, FittingModelCollection.PropertyNames.Items);
				triggers.Add(collTrigger);
				Trigger columnValuesLineTrigger = Trigger.CreateSubTreeTrigger(fittingModels, typeof(ColumnValuesLine), ColumnValuesLine.PropertyNames.TableRefreshChanged);
				triggers.Add(columnValuesLineTrigger);
				var referenceCurveTrigger = Trigger.CreateSubTreeTrigger(fittingModels, typeof(ReferenceCurveFittingModel), ReferenceCurveFittingModel.PropertyNames.TableRefreshChanged);
				triggers.Add(referenceCurveTrigger);
				var referenceLineTrigger = Trigger.CreateSubTreeTrigger(fittingModels, typeof(ReferenceLineFittingModel), ReferenceLineFittingModel.PropertyNames.TableRefreshChanged);
				triggers.Add(referenceLineTrigger);
			}

			return Trigger.CreateCompositeTrigger(triggers.ToArray());
		}

		/// <summary>
		/// Gets the trigger which fires on events that might affect the result of whether any data table is refreshing.
		/// </summary>
		/// <returns>
		/// The trigger for the property Refreshing on the referenced DataTables in Data.
		/// </returns>
		internal virtual Trigger GetDataTablesRefreshingTrigger()
		{
			var dataManager = Context.GetService<DataManager>();
			// Fires on a change to the Refreshing property of any table in the data manager.
			return Trigger.CreateSubTreeTrigger(dataManager, typeof(DataTable), DataTable.PropertyNames.Refreshing);
		}

		/// <summary>
		/// Gets the set of DataTables referenced from this visualization
		/// </summary>
		internal virtual Set<DataTable> ReferencedDataTables
		{
			get
			{
				// Uses reference equality, so a table reached through several paths is listed
				// once.
				Set<DataTable> set = new Set<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
				if (DataConfiguration.DataTable != null)
				{
					set.Add(DataConfiguration.DataTable);
				}

				foreach (DataTable dataTable in DataConfiguration.ContinuousReferencedTables)
				{
					set.Add(dataTable);
				}

				foreach (DataTable dataTable in DataConfiguration.InnerContinuousReferencedTables)
				{
					set.Add(dataTable);
				}

				// Fitting models that reference a table add it; models without a table are
				// skipped.
				var fittingModelHost = this as IFittingModelHost;
				if (fittingModelHost != null)
				{
					foreach (FittingModel model in fittingModelHost.FittingModels)
					{
						var refTableModel = model as ITableReferenceFittingModel;
						if (refTableModel != null && refTableModel.DataTableReference != null)
						{
							set.Add(refTableModel.DataTableReference);
						}
					}
				}

				return set;
			}
		}

		/// <summary>
		/// Returns true if any of the DataTables referenced from this visualization needs to be refreshed.
		/// </summary>
		internal virtual bool AnyDataTableNeedsRefresh
		{
			get
			{
				// A table counts only when it both allows refresh by need and currently needs a
				// refresh.
				return ReferencedDataTables.Any(dataTable =>
					dataTable.IsRefreshableByNeed && dataTable.NeedsRefresh);
			}
		}

		#endregion

		#region Overridable members

		[DoNotUseOutsideAssembly]
		internal virtual IEnumerable<string> GetUnfitGroupingAxisNames()
		{
			// By default no grouping axis is reported as unfit.
			yield break;
		}

		/// <summary>
		/// No-op by default; subclasses override to set up their details visualization.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual void ConfigureDetailsVisualization()
		{
		}
		#endregion
	}
}
