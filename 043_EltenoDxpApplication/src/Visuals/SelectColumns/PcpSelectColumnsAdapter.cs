/*
 * Connects the column-selection dialog to a parallel coordinate plot. Each plot column holds one
 * axis expression, and the plot's columns stand for the selected list. Selected items are built by
 * chaining every column's expression in collection order. The available list offers only
 * simple-typed columns that are not already selected. Edits go straight to plot.Columns, and Add
 * and SetAggregationMethod each run inside one plot transaction. When the plot has no data table
 * reference, every query returns an empty result.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
	/// <summary>
	/// Adapter for ParallelCoordinatePlot, which serves the SelectColumns dialog.
	/// </summary>
	/// <remarks>
	/// Only categorical and continuous axis expressions are supported. Other
	/// expressions such as points and vectors will cause errors. </remarks>
	internal class PcpSelectColumnsAdapter : ISelectColumns
	{
		private readonly string searchPattern;
		private readonly ParallelCoordinatePlot plot;

		/// <summary>
		/// Creates a new instance
		/// </summary>
		/// <param name="searchPattern">Search pattern that can be used to filter the available fields.</param>
		/// <param name="plot">The plot to add or remove columns for.</param>
		public PcpSelectColumnsAdapter(ParallelCoordinatePlot plot, string searchPattern)
		{
			this.plot = plot;
			this.searchPattern = searchPattern;
		}

		public bool IsAdditionalSettingsEnabled
		{
			get
			{
				// The aggregation settings are shown only when the plot itself has aggregation
				// turned on.
				return this.plot.IsAggregationEnabled();
			}
		}

		public Trigger GetUpdateTrigger()
		{
			// The dialog refreshes when items are added to or removed from the collection, when
			// any column's data configuration changes, or when the plot's appearance changes.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(this.plot.Columns, typeof(ParallelCoordinatePlotColumnCollection), ParallelCoordinatePlotColumnCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(this.plot.Columns, typeof(ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration),
				this.plot.AppearanceTrigger
			);
		}

		public IEnumerable<DataTableItem> GetAvailableColumns()
		{
			if (this.plot.Data.DataTableReference != null)
			{
				// Columns that are already selected are always excluded. No virtual columns are
				// passed, and all three trailing flags are false.
				var filteredColumns = new Set<DataTableItem>(this.GetSelectedColumns());
				return SelectColumnsAdapter.GetAvailableColumns(
					this.searchPattern,
					this.plot.Data.DataTableReference,
					dataColumn => dataColumn.Properties.DataType.IsSimple, // Only simple data types available
					new List<DataTableItem>(),
					new List<DataTableItem>(),
					filteredColumns,
					new List<Elteno.Dxp.Data.VirtualColumns.VirtualColumn>(),
					false,
					false,
					false
				);
			}
			else
			{
				return new List<DataTableItem>();
			}
		}

		public IEnumerable<DataTableItem> GetSelectedColumns()
		{
			if (this.plot.Data.DataTableReference != null)
			{
				return SelectColumnsAdapter.GetDataTableItemsFromExpressions(this.PlotExpressions, this.plot.Data.DataTableReference, new List<Elteno.Dxp.Data.VirtualColumns.VirtualColumn>());
			}
			else
			{
				return new List<DataTableItem>();
			}
		}

		/// <summary>
		/// Gets the additional settings for the adapter.
		/// </summary>
		/// <param name="selectedColumnIndices">array containing indices to selected columns</param>
		/// <param name="commonAggregationMethod">returned common aggregation method</param>
		/// <param name="commonSelectedDataTable">returned common data table</param>
		/// <param name="autoBinSettings">not used for plots.</param>
		/// <returns>array containing specified aggregation expressions</returns>
		public IEnumerable<SelectColumnsAdapter.AggregationMethodWrapper> GetAdditionalSettings(int[] selectedColumnIndices, out string commonAggregationMethod, out DataTable commonSelectedDataTable, out SelectColumnsAdapter.AutoBinSettings autoBinSettings)
		{
			// All out values are assigned first, so they are set even when there is no data table
			// reference.
			commonAggregationMethod = null;
			commonSelectedDataTable = null;
			autoBinSettings = new SelectColumnsAdapter.AutoBinSettings(false, false, 0, 0, 0);

			if (this.plot.Data.DataTableReference != null)
			{
				PlotExpressionParsed selectedPlotExpressions = GetSelectedPlotExpressions(this.plot, selectedColumnIndices);
				// The axis description is built for each call, and only aggregation support
				// follows the plot's current setting.
				var axisAdapter = new SelectColumnsAdapter.AxisAdapter(
						shouldIncludeColumnNamesExpression: false,
						supportsSplit: true,
						supportsAggregation: this.plot.IsAggregationEnabled(),
						shouldIncludeRowNumberExpression: false,
						supportsMultipleExpressions: false,
						supportsNoExpressions: false,
						aggregationTypeSupport: SelectColumnsAdapter.AggregationTypeSupport.All,
						supportsCategorical: true);

				// Only the selected columns are turned into items, in the order their indices were
				// given.
				IEnumerable<DataTableItem> selectedColumns = SelectColumnsAdapter.GetDataTableItemsFromExpressions(selectedPlotExpressions, this.plot.Data.DataTableReference, new List<Elteno.Dxp.Data.VirtualColumns.VirtualColumn>());
				return SelectColumnsAdapter.GetAggregationMethods(axisAdapter, selectedColumns, out commonAggregationMethod, out commonSelectedDataTable);
			}

			return new List<SelectColumnsAdapter.AggregationMethodWrapper>();
		}

		public IEnumerable<DataTable> GetAvailableDataTables()
		{
			yield break;
		}

		public void Add(IEnumerable<DataTableItem> columns)
		{
			// Grouping the loop in one transaction applies the additions as a single change.
			this.plot.Transactions.ExecuteTransaction(() =>
			{

				foreach (DataTableItem item in columns)
				{
					// Only the first axis expression of each item is used.
					AxisExpressionParsed expr = item.Expression.AxisExpressions.First();
					var column = new ParallelCoordinatePlotColumn(expr);
					// The column is added to the plot before heuristics are applied to its
					// expression.
					this.plot.Columns.Add(column);
					PlotHeuristics.ChangeColumnExpression(column, expr);
				}
			});
		}

		public void Remove(int[] columnIndices)
		{
			// Indices are used directly as plot.Columns positions. This matches how
			// GetSelectedColumns orders its items.
			this.plot.Columns.RemoveSubset(columnIndices);
		}

		public void RemoveAll()
		{
			this.plot.Columns.Clear();
		}

		public void MoveUp(int[] columnIndices)
		{
			this.plot.Columns.MoveUp(columnIndices);
		}

		public void MoveDown(int[] columnIndices)
		{
			this.plot.Columns.MoveDown(columnIndices);
		}

		public void SetAggregationMethod(int[] columnIndices, string aggregationMethod)
		{
			this.plot.Transactions.ExecuteTransaction(() =>
			{
				foreach (int index in columnIndices)
				{
					ParallelCoordinatePlotColumn column = this.plot.Columns[index];
					// Only the first qualified column name is kept, and any earlier aggregation on
					// the column is replaced.
					QualifiedName name = (column.PlotExpressionParsed).ColumnNamesQualified.First();
					// A null or empty method gives a plain continuous column. Otherwise the named
					// method is applied to that single column.
					column.PlotExpressionParsed = string.IsNullOrEmpty(aggregationMethod) ? PlotExpressionParsed.ColumnContinuous(name) : PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethod, name);
				}
			});
		}

		public void SetAutoBinning(bool autoBinning, int numberOfBins, int[] columnIndices)
		{
			// Auto-binning is not available for this plot, and any call throws.
			throw new System.NotSupportedException();
		}

		private PlotExpressionParsed PlotExpressions
		{
			get
			{
				var expr = PlotExpressionParsed.EmptyContinuous;
				foreach (ParallelCoordinatePlotColumn col in this.plot.Columns)
				{
					// Each column's expression is added in collection order, so item positions
					// match plot.Columns indices.
					expr = expr.Add(col.PlotExpressionParsed);
				}

				return expr;
			}
		}

		private static PlotExpressionParsed GetSelectedPlotExpressions(ParallelCoordinatePlot plot, int[] columnIndices)
		{
			var expr = PlotExpressionParsed.EmptyContinuous;
			foreach (int index in columnIndices)
			{
				// Indices are followed in the order given, and a repeated index adds its
				// expression again.
				expr = expr.Add(plot.Columns[index].PlotExpressionParsed);
			}
			return expr;
		}
	}
}
