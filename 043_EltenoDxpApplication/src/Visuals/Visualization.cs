/*
 * Marking, highlighting, legend and data-table plumbing shared by all visualizations. Marking and
 * highlighting follow one path: resolve the interactive visualization, either from a snapshot
 * through ReadSnapshotOrLive or from the live node. Then pick the markable table and a row mask or
 * a base-table selection provider, and build a MarkingOperation or HighlightOperation. The
 * operation is applied outside the read, using the writability flag the read returned. Other
 * members are overridable defaults, such as axes, legend items, transparency support and
 * table-change checks, plus triggers that fire when the matching document properties change.
 */
using System;
using Elteno.Dxp.Application.Visuals.Styles;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using static Elteno.Dxp.Internal.Utilities.Timing;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Abstract base class for visualizations. Serializable.
	/// </summary>
	public abstract partial class Visualization : VisualContent, IPlotConfigureService, IPlotDataConfigurationProvider, IPlotActiveRangeProvider, IPlotSortOrderProvider, IDefinesImplicitDataProperties
	{
		/// <summary>
		/// Transparency is unsupported by default; subclasses opt in by overriding.
		/// </summary>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal virtual bool SupportsTransparencyCore() => false;

		/// <summary>
		/// Returns data axes.
		/// </summary>
		internal virtual IList<IDataAxis> GetAxes() => new List<IDataAxis>();

		/// <summary>
		/// Only entries of GetAxes that are actually Axis instances reach the legend; other
		/// IDataAxis implementations are dropped by the type filter.
		/// </summary>
		internal virtual IEnumerable<Axis> GetLegendAxes() => GetAxes().OfType<Axis>();

		/// <summary>
		/// The base version reuses the legend's own items-changed trigger, so legend axis tray
		/// changes are only signalled as legend item changes unless overridden.
		/// </summary>
		internal virtual Trigger GetLegendAxisTraysChangedTrigger() => Legend.GetLegendItemsChangedTrigger();

		/// <summary>
		/// The marker size state is ignored here; the base version returns the legend's items as
		/// they stand.
		/// </summary>
		internal virtual IEnumerable<LegendItem> GetLegendItems(MarkerSizeState markerSizeState) => Legend.Items;

		/// <summary>
		/// Creates an axis name map for renaming axis names.
		/// </summary>
		internal virtual IDictionary<string, string> GetAxisNameMap() => new AxisNameMap(null).Map;

		/// <summary>
		/// Fires for any Axis in this node's subtree when it is attached or detached, or when its
		/// partial type check trigger changes.
		/// </summary>
		internal Trigger GetAxesTypeCheckedTrigger()
		{
			return Trigger.CreateSubTreeTrigger(this, typeof(Axis), DocumentNode.PropertyNames.IsAttached, Axis.PropertyNames.PartialTypeCheckedTrigger);
		}

		/// <summary>
		/// Get all existing expression columns.
		/// </summary>
		internal virtual IList<IExpressionColumn> GetExpressionColumns()
		{
			// Expression columns come only from the filter rules, and only when the subclass
			// supports filter rules; otherwise a new empty list is returned, never null.
			if (SupportsFilterRulesCore())
			{
				return filterRules.GetExpressionColumns();
			}

			return new List<IExpressionColumn>();
		}

		internal PlotDataConfiguration PartialDataConfiguration => partialDataConfiguration.Value;

		internal PlotDataConfiguration DataConfiguration => dataConfiguration.Value;

		/// <summary>
		/// Combines this node's Appearance property with the Color of whatever marking Data
		/// currently references. It therefore fires both when the marking's color changes and when
		/// a different marking is referenced.
		/// </summary>
		internal Trigger AppearanceTrigger
			=> Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.Appearance),
			                                  Trigger.CreateMutablePropertyTrigger<DataMarkingSelection>(Data, VisualizationData.PropertyNames.MarkingReference, DataMarkingSelection.PropertyNames.Color));

		/// <summary>
		/// If this plot supports having multiple tables.
		/// Defaults to true.
		/// </summary>
		internal virtual bool SupportsMultipleTables => true;

		/// <summary>
		/// Gets the description of this visualization.
		/// </summary>
		public string Description
		{
			// Returns the preprocessed form of the description expression, whereas
			// DescriptionExpression returns the raw input.
			[ApiVersion("2.0")]
			get
			{
				return description.PreProcessedExpression;
			}
			[ApiVersion("2.0")]
			set
			{
				// Routed through DescriptionExpression so a null value is rejected there.
				DescriptionExpression = value;
			}
		}

		/// <summary>
		/// Gets and sets if marked items should appear in a separate color.
		/// </summary>
		public bool UseSeparateColorForMarkedItems
		{
			[ApiVersion("5.5.0")]
			get { return useSeparateColorForMarkedItems.Value; }
			[ApiVersion("5.5.0")]
			set { useSeparateColorForMarkedItems.Value = value; }
		}

		internal string DescriptionExpression
		{
			get
			{
				// The raw expression text as entered, before preprocessing.
				return description.InputExpression;
			}
			set
			{
				// Null is rejected; an empty string is passed on to SetExpression unchanged.
				Robustness.ValidateArgumentNotNull("value", value);
				description.SetExpression(value);
			}
		}

		/// <summary>
		/// If multiple tables are supported this property stores information on how the matches where made.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual IEnumerable<MatchedExpression> MultipleTableMatches => multipleTableMatches.Value;

		internal virtual Trigger GetMultipleTableMatchesTrigger()
		{
			// Fires when the MultipleTableMatches property of this node changes.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.MultipleTableMatches);
		}

		/// <summary>
		/// Gets or sets whether the description of the visualization should be shown.
		/// </summary>
		public bool ShowDescription
		{
			[ApiVersion("4.0.0")]
			get
			{
				return this.showDescription.Value;
			}
			[ApiVersion("4.0.0")]
			set
			{
				this.showDescription.Value = value;
			}
		}

		internal SfFont DescriptionFont
		{
			// Resolved through the font cache with the visualization-description containment
			// model; the setter rejects null and writes the same DescriptionFont property.
			get { return this.GetCachedFontValue(PropertyNames.DescriptionFont, ContainmentModel.VisualizationDescription); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				((FontPropertyName)PropertyNames.DescriptionFont).SetFontValue(this, value);
			}
		}

		internal FontInfo? DescriptionFontInfo
		{
			// Reads and writes the same DescriptionFont property as DescriptionFont, but as a
			// nullable FontInfo instead of a resolved SfFont.
			get { return GetNullableProperty((FontPropertyName)PropertyNames.DescriptionFont); }
			set { SetNullableProperty((FontPropertyName)PropertyNames.DescriptionFont, value); }
		}

		/// <summary>
		/// Gets the legend.
		/// </summary>
		public Legend Legend
		{
			[ApiVersion("2.0")]
			get
			{
				return this.legend;
			}
		}

		/// <summary>
		/// Gets the horizontal legend.
		/// </summary>
		public HorizontalLegend HorizontalLegend
		{
			[ApiVersion("12.0.0")]
			get
			{
				return this.horizontalLegend;
			}
		}

		/// <summary>
		/// Gets whether the legend is supported.
		/// </summary>
		internal virtual bool SupportsVisibleLegend => true;

		[DoNotUseOutsideAssembly]
		internal virtual float PlotMargin => 0.033333335F;

		[DoNotUseOutsideAssembly]
		internal virtual bool DrawPlotBorder => true;

		/// <summary>
		/// Gets the minimum number of bins when applying time binning
		/// </summary>
		internal virtual int MinNumberOfBinsWhenTimeBinning => 3;

		/// <summary>
		/// Gets the <see cref="ColorInfo" /> for the current marking color when highlighting this visualization.
		/// </summary>
		internal ColorInfo MarkedColor
		{
			get
			{
				// Without a marking reference the result is default(ColorInfo). Otherwise the
				// marking color has this visualization's transparency folded in by
				// MultiplyTransparency.
				DataMarkingSelection marking = Data.MarkingReference;
				if (marking != null)
				{
					ColorInfo markedColor = ColorInfo.FromColor(marking.Color);
					return markedColor.MultiplyTransparency(GetTransparency(this));
				}
				return default(ColorInfo);
			}
		}

		#region Marking
		/// <summary>
		/// Marks from a 2D pick. Each guard inside the read (no interactive visualization, no
		/// editable marking, no markable table) leaves mark null, so nothing is applied. A row mask
		/// is only computed when there is no base-table selection provider; otherwise the
		/// provider's selection is used.
		/// </summary>
		internal void MarkObject<TVisualization>(Plot2dPickInfo plot2DPickInfo, DataSelectionOperation operation, Snapshot<TVisualization> snapshot) where TVisualization : Visualization
		{
			MarkingOperation mark = null;

			// The returned flag tells whether the snapshot was opened for writing; for a null
			// snapshot it is true.
			var openedForWriting = ReadSnapshotOrLive(snapshot, plot =>
			{
				plot = plot.GetInteractiveVisualization();
				if (plot == null)
				{
					return;
				}

				DataMarkingSelection marking = plot.GetEditableMarking();
				if (marking == null)
				{
					return;
				}

				IBaseTableSelectionProvider selectionProvider = plot2DPickInfo.HasBaseTableSelectionProvider
				                                                	? plot2DPickInfo.IBaseTableSelectionProvider
				                                                	: null;

				IMarkableTable dataTable = plot.GetMarkableTable(plot2DPickInfo);
				if (dataTable == null)
				{
					return;
				}

				IndexSet mask = selectionProvider == null ? GetMarkableMask(dataTable, plot2DPickInfo) : null;

				mark = plot.CreateMarkingOperation(dataTable, mask, operation, marking, selectionProvider);
			});

			// A null MarkingOperation is allowed in using and skipped by ?. so early exits apply
			// nothing; otherwise the operation is disposed after Apply.
			using (mark)
			{
				mark?.Apply(openedForWriting);
			}
		}

		internal void MarkObject<TVisualization>(Plot2dMarkInfo markable, DataSelectionOperation operation, Snapshot<TVisualization> snapshot) where TVisualization : Visualization
		{
			// Unlike the other overloads, this one requires a snapshot; the marking, however, is
			// taken from this live node before any snapshot is read.
			Robustness.ValidateArgumentNotNull(nameof(snapshot), snapshot);

			DataMarkingSelection marking = GetEditableMarking();
			if (marking == null)
			{
				return;
			}

			using (Timing.BeginBlock("Visualization.MarkObject"))
			{
				// With no pick, only replace-style operations clear the marking on the data table.
				// For example, clicking empty space with Add, Subtract or Toggle leaves the
				// marking untouched.
				if (markable == null)
				{
					if (operation != DataSelectionOperation.Toggle && operation != DataSelectionOperation.Add && operation != DataSelectionOperation.Subtract
					    && Data.DataTableReference != null)
					{
						marking.ClearMarking(Data.DataTableReference);
					}
					return;
				}

				// The picked view must be a document node; its IsSnapshot flag decides whether the
				// work runs inside snapshot.Read or directly on this node.
				var documentNode = markable.View as DocumentNode;
				if (documentNode == null)
				{
					return;
				}

				MarkingOperation markingOperation = null;
				Action<Visualization> act = (thisNode =>
				{
					// Toggle is resolved here into Add or Subtract before any selection is built.
					// Every other operation passes through unchanged.
					DataSelectionOperation undoableOperation = operation;
					string dataConfigurationError = null;

					Selection undoableSelection = null;
					bool needIndexSet = false;

					IndexSet indexSet = null;
					PlotViewIndexSetMarking plotViewMarking = null;

					var dataTable = markable.View;
					indexSet = ((IVisualizationTableSelectionProvider)markable).Rows;

					if (operation == DataSelectionOperation.Toggle)
					{
						// With a base-table selection the provider reports whether all items are
						// selected. Otherwise the table's marked rows are checked for containing
						// every picked row. A view that is not a DataTable is cast to DataView2.
						// Example: picked rows {2,3,4} with {2,3} marked gives Add; with {2,3,4}
						// marked it gives Subtract.
						bool allAreMarked = markable.HasBaseTableSelection && markable.AllItemsInSelectionAreSelected;
						if (!markable.HasBaseTableSelection)
						{
							if (dataTable is DataTable)
							{
								allAreMarked = marking.GetSelection2((DataTable)dataTable).GetIndexSet((DataTable)dataTable).Contains(indexSet);
							}
							else
							{
								allAreMarked = ((DataView2)dataTable).IsAllMarked(indexSet);
							}
						}
						if (allAreMarked)
						{
							undoableOperation = DataSelectionOperation.Subtract;
						}
						else
						{
							undoableOperation = DataSelectionOperation.Add;
						}
					}

					if (markable.HasBaseTableSelection)
					{
						undoableSelection = markable.BaseTableSelection;
					}
					else
					{
						// Without a base-table selection, rows are collected only from interactive
						// selection configurations. Rows from all of them are ORed into one set. A
						// symbolic predicate is built per configuration and ORed together until
						// one fails. At the first failure the symbolic selection is discarded and
						// no further predicates are built, but rows keep being collected. Example:
						// rows {1,2} and {2,5} give {1,2,5}.
						var all = false;

						var unionOfIndexsets = new IndexSet(indexSet.Capacity, false);
						foreach (var plotDataSelectionConfiguration in thisNode.DataConfiguration.SelectionConfigurations)
						{
							if (plotDataSelectionConfiguration.Interactive)
							{
								var rows = plotDataSelectionConfiguration.GetSelectionRows(dataTable as DataView2, indexSet);

								unionOfIndexsets.Or(rows);

								if (!all)
								{
									var predicate = thisNode.CreateSymbolicSelection(dataTable, rows, thisNode.DataConfiguration, out dataConfigurationError);

									predicate = predicate != null ? thisNode.AddFiltering(predicate, plotDataSelectionConfiguration, out dataConfigurationError) : null;

									if (predicate == null)
									{
										undoableSelection = null;
										all = true;
									}
									else
									{
										undoableSelection = undoableSelection == null ? predicate : undoableSelection.Or(predicate);
									}
								}
							}
						}
						// The picked rows are replaced by the union, so with no interactive
						// configuration the set is empty, with the original capacity.
						indexSet = unionOfIndexsets;
					}

					// The plot-view marking uses the final row set and the resolved operation, not
					// the raw Toggle.
					plotViewMarking = thisNode.ComputePlotViewIndexSetMarking(indexSet, dataTable, undoableOperation);

					// An index-set fallback is only used for non-external tables that lack a
					// symbolic selection. A DataTable gets an index-set selection at once. Any
					// other view defers to a lazy computer over the snapshot. An external table
					// keeps a null selection.
					if (!thisNode.Data.DataTableReference.IsExternal && undoableSelection == null)
					{
						needIndexSet = !(dataTable is DataTable);
						if (!needIndexSet)
						{
							undoableSelection = thisNode.CreateIndexSetSelection(dataTable, indexSet, thisNode.DataConfiguration);
						}
					}

					if (needIndexSet)
					{
						var computer = new LazyIndexSetSelectionComputer<TVisualization>(snapshot, indexSet);
						markingOperation = new MarkingOperation(thisNode.Data.DataTableReference,
						                                        thisNode.GetEditableMarking(), computer, undoableOperation, plotViewMarking, dataConfigurationError);
					}
					else
					{
						markingOperation = new MarkingOperation(thisNode.Data.DataTableReference,
						                                        thisNode.GetEditableMarking(), undoableSelection, undoableOperation, plotViewMarking, dataConfigurationError);
					}
				});

				// Live reads are treated as writable; snapshot reads report their own writability.
				bool openedForWriting = true;
				if (documentNode.IsSnapshot)
				{
					openedForWriting = snapshot.Read(act);
				}
				else
				{
					act(this);
				}

				using (markingOperation)
				{
					markingOperation.Apply(openedForWriting);
				}
			}
		}

		internal void MarkObject(PickResult markable, DataSelectionOperation operation)
		{
			// Passes no snapshot, so the PickResult overload works on this live node.
			MarkObject<Visualization>(markable, operation, null);
		}

		/// <summary>
		/// Same flow as the Plot2dPickInfo overload. It also forwards allowMarkingWhenLimitedByIt
		/// so a marking that also filters this visualization can still be edited. A null pick does
		/// nothing here, unlike the Plot2dMarkInfo overload, which clears.
		/// </summary>
		internal void MarkObject<TVisualization>(PickResult markable, DataSelectionOperation operation, Snapshot<TVisualization> snapshot, bool allowMarkingWhenLimitedByIt = false) where TVisualization : Visualization
		{
			if (markable == null)
			{
				return;
			}

			MarkingOperation mark = null;

			var openedForWriting = ReadSnapshotOrLive(snapshot, plot =>
			{
				plot = plot.GetInteractiveVisualization();
				if (plot == null)
				{
					return;
				}

				DataMarkingSelection marking = plot.GetEditableMarking(allowMarkingWhenLimitedByIt);
				if (marking == null)
				{
					return;
				}

				IBaseTableSelectionProvider selectionProvider = markable.IsSelectionProvider ? markable.SelectionProvider : null;

				IMarkableTable dataTable = plot.GetMarkableTable(markable);
				if (dataTable == null)
				{
					return;
				}

				IndexSet mask = selectionProvider == null ? GetMarkableMask(dataTable, markable) : null;

				mark = plot.CreateMarkingOperation(dataTable, mask, operation, marking, selectionProvider);
			});

			using (mark)
			{
				mark?.Apply(openedForWriting);
			}
		}

		internal void MarkRows(DataView2WithHierarchies dataView, IndexSet rows, DataSelectionOperation operation = DataSelectionOperation.Replace)
		{
			// Rows are marked directly on the live node with writing allowed. The rows act as the
			// mask because no base-table selection provider is passed. The default operation is
			// Replace.
			DataMarkingSelection marking = GetEditableMarking();
			if (marking == null)
			{
				return;
			}

			using (var mark = CreateMarkingOperation(dataView, rows, operation, marking))
			{
				mark?.Apply(true);
			}
		}

		internal bool ReadSnapshotOrLive<TVisualization>(Snapshot<TVisualization> snapshot, Action<Visualization> action) where TVisualization : Visualization
		{
			// With a snapshot the action runs inside snapshot.Read, and that result tells whether
			// writing was possible. Without one, the action runs on this node and writing is
			// assumed.
			if (snapshot != null)
			{
				return snapshot.Read(action);
			}

			action(this);
			return true;
		}

		/// <summary>
		/// Returns null when there is no data table reference. Otherwise the selection comes from
		/// one of two paths. The base-table provider path takes the provider's marking selection,
		/// resolves Toggle from AllItemsInSelectionAreMarked, and computes the plot-view marking
		/// from the provider's index set. The mask path needs a table, resolves Toggle against the
		/// current marked rows, and builds a symbolic selection that falls back to an index set.
		/// </summary>
		private MarkingOperation CreateMarkingOperation(IMarkableTable dataTable, IndexSet mask, DataSelectionOperation operation, DataMarkingSelection marking,
IBaseTableSelectionProvider baseTableSelectionProvider = null)
		{
			var documentNode = Data.DataTableReference;
			if (documentNode == null)
			{
				return null;
			}

			Selection predicate = null;
			DataSelectionOperation markingType = operation; //use operation by default
			PlotViewIndexSetMarking pvMarking = null;
			string dataConfigurationError = null;

			if (baseTableSelectionProvider != null)
			{
				predicate = baseTableSelectionProvider.MarkingSelection;
				if (operation == DataSelectionOperation.Toggle)
				{
					markingType = baseTableSelectionProvider.AllItemsInSelectionAreMarked ? DataSelectionOperation.Subtract : DataSelectionOperation.Add;
				}
				pvMarking = ComputePlotViewIndexSetMarking(baseTableSelectionProvider.MarkingIndexSet, dataTable, markingType);
			}
			else
			{
				if (dataTable == null)
				{
					return null;
				}

				if (operation == DataSelectionOperation.Toggle)
				{
					IndexSet markedRowSet;
					if (dataTable is DataTable)
					{
						markedRowSet = marking.GetSelection2((DataTable)dataTable).GetIndexSet((DataTable)dataTable);
					}
					else
					{
						markedRowSet = ((DataView2)dataTable).GetMarkedRows_DoNotUseForNewCode();
					}
					// Example: mask {4,7} with marked rows {1,4,7} becomes Subtract; with only {4}
					// marked it becomes Add.
					if (markedRowSet.Contains(mask))
					{
						markingType = DataSelectionOperation.Subtract;
					}
					else
					{
						markingType = DataSelectionOperation.Add;
					}
				}

				predicate = CreateSymbolicSelectionWithIndexSetFallback(dataTable, mask, DataConfiguration, out dataConfigurationError);
				pvMarking = ComputePlotViewIndexSetMarking(mask, dataTable, markingType);
			}

			return new MarkingOperation(documentNode, marking, predicate, markingType, pvMarking, dataConfigurationError);
		}

		/// <summary>
		/// The rows given to the selection provider are not the same as data rows when TS gaps or 
		/// data selection is applied.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IndexSet CalculateHighlightedRows()
		{
			// Returns null when there is no view or no interactive visualization. When an inner
			// view exists every row of the view counts as highlighted. Otherwise the highlighted
			// selection is resolved against the view, the data configuration and the filtered
			// rows, and returned read-only.
			if (PlotDataModel.View == null)
			{
				return null;
			}

			Visualization plot = GetInteractiveVisualization();
			if (plot == null)
			{
				return null;
			}

			if (plot.PlotDataModel.InnerView != null)
			{
				return new IndexSet(((DataView2)plot.PlotDataModel.View).GetRowCount(), true);
			}

			Selection filtered = plot.Data.GetFilteredRows();
			return plot.PlotDataModel.GetHighlightedRows().GetIndexSet(plot.PlotDataModel.View, plot.DataConfiguration, filtered).SetReadOnly();
		}

		internal DataMarkingSelection GetEditableMarking(bool allowMarkingWhenLimitedByIt = false)
		{
			DataMarkingSelection marking = Data.MarkingReference;
			// Missing or read-only markings cannot be edited, so callers treat null as "do not
			// mark".
			if (marking == null || marking.IsReadOnly)
			{
				return null;
			}

			// A marking that is also one of this visualization's filterings is normally still
			// returned. It is refused only when legacy limit-by-marking compatibility is on and
			// the caller did not explicitly allow it.
			if (Data.Filterings.Contains(marking))
			{
				if (allowMarkingWhenLimitedByIt)
				{
					return marking;
				}

				var doc = this.GetService<DocumentCompatibility>();
				if (doc != null && doc.UseLegacyLimitByMarkingBehavior) return null;
			}

			return marking;
		}

		[DoNotUseOutsideAssembly]
		internal static IndexSet GetMarkableMask(IMarkableTable dataTable, PickResult markable)
		{
			// A null pick or one without rows gives an empty mask sized to the table's row count,
			// so dataTable must not be null. An explicit index set wins over marker rows.
			if (markable == null)
			{
				return new IndexSet(dataTable.GetRowCount(), false);
			}

			if (markable.IsIndexSet)
			{
				return markable.IndexSet;
			}

			if (markable.IsMarker)
			{
				IndexSet indexSet = markable.Marker.Rows;
				if (indexSet != null)
				{
					return indexSet;
				}
			}

			return new IndexSet(dataTable.GetRowCount(), false);
		}

		/// <summary>
		/// Highlights an object/objects.
		/// </summary>
		/// <param name="markable">The info about what's going to be marked.</param>
		internal void HighlightObject(Plot2dPickInfo markable)
		{
			// Passes no snapshot, so highlighting runs on this live node.
			HighlightObject<Visualization>(markable, null);
		}

		internal void HighlightObject<TVisualization>(Plot2dPickInfo markable, Snapshot<TVisualization> snapshot) where TVisualization : Visualization
		{
			// Nothing is highlighted without a pick or a data table reference.
			if (markable == null || Data.DataTableReference == null)
			{
				return;
			}

			using (Timing.BeginBlock("Visualization.HighlightObject"))
			{
				HighlightOperation highlight = null;

				var openedForWriting = ReadSnapshotOrLive(snapshot, vis =>
				{
					vis = vis.GetInteractiveVisualization();
					if (vis == null)
					{
						return;
					}
					Selection selection;
					if (markable.HasBaseTableSelectionProvider)
					{
						selection = markable.IBaseTableSelectionProvider.HighlightingSelection;
					}
					else
					{
						IMarkableTable dataTable = vis.GetMarkableTable(markable);
						if (dataTable == null)
						{
							return;
						}
						IndexSet mask = GetMarkableMask(dataTable, markable);
						selection = vis.CreateSymbolicSelectionForHighlight(dataTable, mask, vis.DataConfiguration);
					}
					// The operation targets the data table of the interactive visualization, but
					// Apply below is called with this node.
					highlight = new HighlightOperation(vis.Data.DataTableReference, selection);
				});

				// Highlight stays null when the interactive visualization or the markable table is
				// missing, and then nothing is applied.
				if (highlight != null)
				{
					highlight.Apply(this, openedForWriting);
				}
			}
		}

		internal void HighlightObject(PickResult markable)
		{
			// Passes no snapshot, so the PickResult overload works on this live node.
			HighlightObject<Visualization>(markable, null);
		}

		/// <summary>
		/// Mirrors the Plot2dPickInfo overload, using the pick's selection provider or a mask
		/// derived from its index set or marker rows.
		/// </summary>
		internal void HighlightObject<TVisualization>(PickResult markable, Snapshot<TVisualization> snapshot) where TVisualization : Visualization
		{
			if (markable == null || Data.DataTableReference == null)
			{
				return;
			}

			using (Timing.BeginBlock("Visualization.HighlightObject"))
			{
				HighlightOperation highlight = null;

				var openedForWriting = ReadSnapshotOrLive(snapshot, vis =>
				{
					vis = vis.GetInteractiveVisualization();
					if (vis == null)
					{
						return;
					}
					Selection selection;
					if (markable.IsSelectionProvider)
					{
						selection = markable.SelectionProvider.HighlightingSelection;
					}
					else
					{
						IMarkableTable dataTable = vis.GetMarkableTable(markable);
						if (dataTable == null)
						{
							return;
						}
						IndexSet mask = GetMarkableMask(dataTable, markable);
						selection = vis.CreateSymbolicSelectionForHighlight(dataTable, mask, vis.DataConfiguration);
					}
					highlight = new HighlightOperation(vis.Data.DataTableReference, selection);
				});

				if (highlight != null)
				{
					highlight.Apply(this, openedForWriting);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal IMarkableTable GetMarkableTable(Plot2dPickInfo markable)
		{
			IMarkableTable dataTable;

			// The provider's own markable table is preferred over the plot's view. A document-node
			// table is re-resolved through a DocumentNodeHandle, and the result is null if the
			// resolved node is not markable.
			if (markable != null && markable.HasIVisualizationTableSelectionProvider)
			{
				dataTable = markable.IVisualizationTableSelectionProvider.MarkableTable;
			}
			else
			{
				dataTable = PlotDataModel.View;
			}
			if (dataTable is DocumentNode)
			{
				dataTable = new DocumentNodeHandle((DocumentNode)dataTable).Node as IMarkableTable;
			}
			return dataTable;
		}

		[DoNotUseOutsideAssembly]
		internal IMarkableTable GetMarkableTable(PickResult markable)
		{
			IMarkableTable dataTable;

			// A marker pick supplies its own table; anything else falls back to the plot's view,
			// with the same document-node re-resolution.
			if (markable != null && markable.IsMarker)
			{
				dataTable = markable.Marker.DataTable;
			}
			else
			{
				dataTable = PlotDataModel.View;
			}
			if (dataTable is DocumentNode)
			{
				dataTable = new DocumentNodeHandle((DocumentNode)dataTable).Node as IMarkableTable;
			}
			return dataTable;
		}

		[DoNotUseOutsideAssembly]
		internal static IndexSet GetMarkableMask(IMarkableTable dataTable, Plot2dPickInfo markable)
		{
			// The provider's rows are used when present; otherwise the mask is empty and sized to
			// the table's row count.
			if (markable != null && markable.HasIVisualizationTableSelectionProvider)
			{
				IndexSet indexSet = markable.IVisualizationTableSelectionProvider.Rows;
				if (indexSet != null)
				{
					return indexSet;
				}
			}

			return new IndexSet(dataTable.GetRowCount(), false);
		}
		#endregion

		/// <summary>
		/// Gets and sets whether time series gaps should be filled.
		/// </summary>
		internal bool FillTimeSeriesGaps
		{
			get { return fillTimeSeriesGaps.Value; }
			set { fillTimeSeriesGaps.Value = value; }
		}

		/// <summary>
		/// Gap filling is unsupported by default, regardless of the FillTimeSeriesGaps value.
		/// </summary>
		internal virtual bool SupportsFillTimeSeriesGaps => false;

		/// <summary>
		/// Whether the user level setting should have effect. False by default.
		/// </summary>
		internal bool ShowMultipleTablesMismatchWarnings
		{
			get { return showMultipleTablesMismatchWarnings.Value; }
			set { showMultipleTablesMismatchWarnings.Value = value; }
		}

		/// <summary>
		/// If only supports multiple scales on trellis. False by default
		/// </summary>
		internal virtual bool OnlySupportsMultipleScalesOnTrellis => false;

		/// <summary>
		/// Gets wheter the configuration of a plot is correct or not. I.e. no missing configuration settings, faulty expressions etc.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsConfigurationValid()
		{
			// Layered visualizations always report a valid configuration here; all others are
			// valid only when the plot data model has no errors.
			if (this is ILayeredVisualization)
			{
				return true;
			}

			return !PlotDataModel.HasErrors;
		}

		/// <summary>
		/// Tries to access this visualizations filter rules.
		/// </summary>
		[ApiVersion("5.5.0")]
		public bool TryGetFilterRules(out FilterRuleCollection filterRules)
		{
			// The out parameter is null and the result false unless the subclass supports filter
			// rules.
			if (!SupportsFilterRulesCore())
			{
				filterRules = null;
				return false;
			}

			filterRules = this.filterRules;
			return true;
		}

		/// <summary>
		/// Requests data from the data engine for all OnDemand tables used in the visualization.
		/// <para/>
		/// This will also update LOD expressions and dependent columns, as these will need to recalculate after this update. 
		/// </summary>
		[ApiVersion("10.3.0")]
		public void RefreshOnDemandData()
		{
			// Refreshes on-demand data only for the tables this visualization references, through
			// the document's DataManager.
			Context.GetService<DataManager>().Tables.RefreshOnDemandData(ReferencedDataTables);
		}

		internal virtual bool SupportsFilterRulesCore() => false;

		/// <summary>
		/// Check if a call to <see cref="ChangeDataTableCore(DataTable)"/> can be expected to succeed.
		/// </summary>
		/// <param name="newDataTable"></param>
		/// <returns>True if the new table is compatible with the visualization and the existing configuration.</returns>
		protected virtual bool SupportsTryChangeDataTable(DataTable newDataTable)
		{
			// The base version accepts any table; subclasses narrow this.
			return true;
		}

		/// <summary>
		/// A best effort to change the input data table, without making any changes to the plot configuration.
		/// <para />
		/// Used by data partitions that once partitioning has been applied, should replace the
		/// original table with the partitions.
		/// </summary>
		/// <param name="newDataTable">New data table.</param>
		/// <returns>True if successful.</returns>
		protected virtual bool ChangeDataTableCore(DataTable newDataTable)
		{
			// The base change only swaps the table reference and always reports success; the axes
			// and other configuration are left as they are.
			Data.DataTableReference = newDataTable;
			return true;
		}

		/// <summary>
		/// If enabled, a call to <see cref="Visualization.ChangeDataTable(Elteno.Dxp.Data.DataTable)"/> (ex. by
		/// <see cref="Partition.Apply(Elteno.Dxp.Data.DataTable,System.Collections.Generic.IList{Elteno.Dxp.Data.DataTable})"/>
		/// ) will by default at first check if all axes and expression columns can be mapped to the new data table,
		/// before calling <see cref="Visualization.ChangeDataTableCore(Elteno.Dxp.Data.DataTable)"/> to change the
		/// input table.
		/// <para />
		/// If the method is overridden to return false, <see cref="Visualization.SupportsTryChangeDataTable(Elteno.Dxp.Data.DataTable)"/> has
		/// to be overridden to return true instead, to support changing the data table.
		/// </summary>
		protected virtual bool SupportsChangeDataTableByCheckingAxesAndExpressionColumns(DataTable newDataTable)
		{
			// Enabled by default, so the axis and expression-column mapping check runs before
			// ChangeDataTableCore.
			return true;
		}
	}
}
