/*
 * Connects the column-selection dialog to a plot axis expression adapter that can hold several
 * axis expressions. It reads the current expressions from the adapter, turns them into dialog
 * items, and builds each edit as a new immutable PlotExpressionParsed. Every edit ends with a
 * single call that writes the whole result back. Add and RemoveAll write back through the
 * heuristics path. Remove, the move methods and the aggregation and binning setters write back
 * directly. Dialog indices are positions in the adapter's current list of axis expressions.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
	/// <summary>
	/// Adapter for PlotAxisExpressionAdapter, which serves the SelectColumns dialog.
	/// </summary>
	internal class ExpressionSelectColumnsAdapter : ISelectColumns
	{
		private readonly string searchPattern;
		private readonly IDataTable dataTable;
		private readonly IExpressionAdapter expressionAdapter;
		private readonly IEnumerable<DataTable> secondaryTables;
		private readonly SelectColumnsAdapter.AxisAdapter axisAdapter;
		private readonly bool filterOutSelectedColumns;

		/// <summary>
		/// Passed to every item lookup and to the available-column query, so the same list is used
		/// for both.
		/// </summary>
		private readonly List<VirtualColumn> virtualColumns = new List<VirtualColumn>();

		/// <summary>
		/// Creates a new instance
		/// </summary>
		/// <param name="expressionAdapter">Origin expression adapter.</param>
		/// <param name="secondaryTables">Available extra data tables. (eg. Pie charts may add 'Total' data.)</param>
		/// <param name="axisAdapter">The axis characteristics.</param>
		/// <param name="searchPattern">Search pattern that can be used to filter the available fields.</param>
		/// <param name="filterOutSelectedColumns">If true, available columns will contain only those columns that are not already selected.</param>
		public ExpressionSelectColumnsAdapter(
			PlotAxisExpressionAdapter expressionAdapter,
			SelectColumnsAdapter.AxisAdapter axisAdapter,
			IEnumerable<DataTable> secondaryTables,
			string searchPattern,
			IDataTable dataTable,
			bool filterOutSelectedColumns
		)
		{
			// Rejects any axis that cannot hold more than one expression, because Add appends to
			// the existing expressions instead of replacing them.
			Robustness.Validate(axisAdapter.SupportsMultipleExpressions, "Only axis that support multiple expressions are supported.");
			this.expressionAdapter = expressionAdapter;
			this.searchPattern = searchPattern;
			this.secondaryTables = secondaryTables;
			this.axisAdapter = axisAdapter;
			this.dataTable = dataTable;
			this.filterOutSelectedColumns = filterOutSelectedColumns;
		}

		public bool IsAdditionalSettingsEnabled
		{
			get
			{
				// Unlike the parallel coordinate adapter, this does not depend on any plot
				// setting.
				return true;
			}
		}

		public Trigger GetUpdateTrigger()
		{
			return expressionAdapter.ModificationTrigger;
		}

		public IEnumerable<DataTableItem> GetAvailableColumns()
		{
			// When filtering is off, an empty set is passed, so no column is excluded.
			Set<DataTableItem> filteredColumns = filterOutSelectedColumns ? new Set<DataTableItem>(GetSelectedColumns()) : new Set<DataTableItem>();
			// Only columns whose data type the expression adapter supports are offered.
			// AllowCategorical is passed for both of the last two flags.
			return SelectColumnsAdapter.GetAvailableColumns(
				searchPattern,
				dataTable,
				column => expressionAdapter.SupportsDataType(column.Properties.DataType),
				new List<DataTableItem>(),
				new List<DataTableItem>(),
				filteredColumns,
				virtualColumns,
				false,
				expressionAdapter.AllowCategorical,
				expressionAdapter.AllowCategorical
			);
		}

		public IEnumerable<DataTableItem> GetSelectedColumns()
		{
			return SelectColumnsAdapter.GetDataTableItemsFromExpressions(expressionAdapter.InternalExpressions, expressionAdapter.DataTable, virtualColumns);
		}

		public IEnumerable<SelectColumnsAdapter.AggregationMethodWrapper> GetAdditionalSettings(int[] selectedColumnIndices, out string commonAggregationMethod, out DataTable commonSelectedDataTable, out SelectColumnsAdapter.AutoBinSettings autoBinSettings)
		{
			var selected = GetDataTableItems(selectedColumnIndices);
			// The aggregation query also fills commonSelectedDataTable, and the auto-bin query
			// then uses that value, so this call must come first.
			var aggregationMethods = SelectColumnsAdapter.GetAggregationMethods(axisAdapter, selected, out commonAggregationMethod, out commonSelectedDataTable);
			autoBinSettings = SelectColumnsAdapter.GetAutoBinSettings(axisAdapter, selected, expressionAdapter.DataTable, commonSelectedDataTable);
			return aggregationMethods;
		}

		public IEnumerable<DataTable> GetAvailableDataTables()
		{
			// With no secondary tables this yields nothing. When there are some, the primary table
			// is listed first.
			if (secondaryTables.Any())
			{
				yield return expressionAdapter.DataTable;
				foreach (DataTable extraItem in secondaryTables)
				{
					yield return extraItem;
				}
			}
		}

		public void Add(IEnumerable<DataTableItem> columns)
		{
			PlotExpressionParsed currentExpressions = expressionAdapter.InternalExpressions;
			// Records where the new expressions will start. For example, with 2 existing
			// expressions and 3 added, heuristics receive the range 2 to 4.
			int count = currentExpressions.AxisExpressions.Count;

			foreach (DataTableItem column in columns)
			{
				PlotExpressionParsed expression = column.Expression;
				currentExpressions = currentExpressions.Add(expression);
			}

			expressionAdapter.SetExpressionsWithHeuristics(currentExpressions, count, currentExpressions.AxisExpressions.Count - 1);
		}

		public void Remove(int[] columnIndices)
		{
			// Copy array and sort it.
			var columnIndicesList = new List<int>(columnIndices);
			// Removal goes from the highest index down, so each removal leaves the smaller indices
			// still to be removed in place. For example, [3, 1] becomes [1, 3], and index 3 is
			// removed before index 1.
			columnIndicesList.Sort();

			// Remove the selected items.
			PlotExpressionParsed expression = expressionAdapter.InternalExpressions;
			for (int i = columnIndicesList.Count - 1; i >= 0; i--)
			{
				expression = expression.RemoveAt(columnIndicesList[i]);
			}

			expressionAdapter.SetExpressionsWithoutHeuristics(expression);
		}

		public void RemoveAll()
		{
			PlotExpressionParsed expression = expressionAdapter.InternalExpressions.RemoveAll(a => true);
			// Every expression is removed, and -1 is passed for both range bounds instead of an
			// index range.
			expressionAdapter.SetExpressionsWithHeuristics(expression, -1, -1);
		}

		public void MoveUp(int[] columnIndices)
		{
			// Copy array and sort it.
			var columnIndicesList = new List<int>(columnIndices);
			columnIndicesList.Sort();

			// Move the selected items.
			PlotExpressionParsed expressions = expressionAdapter.InternalExpressions;
			// Ascending order lets a run of adjacent selections move together. For example, [1, 2]
			// on A,B,C gives B,A,C and then B,C,A. Each step is a swap through two replacements.
			foreach (int i in columnIndicesList)
			{
				ImmutableList<AxisExpressionParsed> allExpressions = expressions.AxisExpressions;
				AxisExpressionParsed current = allExpressions[i];
				AxisExpressionParsed prev = allExpressions[i - 1];

				expressions = expressions.ReplaceAxisExpression(current, i - 1);
				expressions = expressions.ReplaceAxisExpression(prev, i);
			}

			expressionAdapter.SetExpressionsWithoutHeuristics(expressions);
		}

		public void MoveDown(int[] columnIndices)
		{
			// Copy array and sort it.
			var columnIndicesList = new List<int>(columnIndices);
			columnIndicesList.Sort();

			// Move the selected items.
			PlotExpressionParsed expression = expressionAdapter.InternalExpressions;
			// Descending order mirrors MoveUp, so the lower item of a run never overtakes one that
			// has already moved.
			for (int i = columnIndicesList.Count - 1; i >= 0; i--)
			{
				ImmutableList<AxisExpressionParsed> allExpressions = expression.AxisExpressions;
				int index = columnIndicesList[i];
				AxisExpressionParsed current = allExpressions[index];
				AxisExpressionParsed next = allExpressions[index + 1];

				expression = expression.ReplaceAxisExpression(next, index);
				expression = expression.ReplaceAxisExpression(current, index + 1);
			}

			expressionAdapter.SetExpressionsWithoutHeuristics(expression);
		}

		public void SetAggregationMethod(int[] columnIndices, string aggregationMethod)
		{
			PlotExpressionParsed expression = expressionAdapter.InternalExpressions;
			// Items are rebuilt from the current expressions, so an index refers to the same
			// position in the expression list.
			var list = new List<DataTableItem>(GetSelectedColumns());
			foreach (int index in columnIndices)
			{
				var dataColumnDataTableItem = list[index] as DataColumnDataTableItem;
				// Items that are not plain data columns are skipped and keep their expression.
				if (dataColumnDataTableItem != null)
				{
					dataColumnDataTableItem.Aggregation = aggregationMethod;
					// The item's Expression is read after Aggregation has been changed, and it is
					// put back at the same position.
					expression = expression.ReplaceOrAdd(index, dataColumnDataTableItem.Expression);
				}
			}
			expressionAdapter.SetExpressionsWithoutHeuristics(expression);
		}

		public void SetAutoBinning(bool autoBinning, int numberOfBins, int[] columnIndices)
		{
			PlotExpressionParsed expression = expressionAdapter.InternalExpressions;
			var list = new List<DataTableItem>(GetSelectedColumns());
			foreach (int index in columnIndices)
			{
				var dataColumnDataTableItem = list[index] as DataColumnDataTableItem;
				if (dataColumnDataTableItem != null)
				{
					if (autoBinning)
					{
						dataColumnDataTableItem.Bins = numberOfBins;
					}
					else
					{
						// -1 is written when auto-binning is turned off; otherwise the requested
						// bin count is used.
						dataColumnDataTableItem.Bins = -1;
					}
					expression = expression.ReplaceOrAdd(index, dataColumnDataTableItem.Expression);
				}
			}
			expressionAdapter.SetExpressionsWithoutHeuristics(expression);
		}

		private IEnumerable<DataTableItem> GetDataTableItems(int[] selectedColumnIndices)
		{
			IEnumerable<DataTableItem> all = SelectColumnsAdapter.GetDataTableItemsFromExpressions(expressionAdapter.InternalExpressions, expressionAdapter.DataTable, virtualColumns);
			List<DataTableItem> selected = new List<DataTableItem> { };
			Set<int> selectedSet = new Set<int>(selectedColumnIndices);
			int index = 0;
			foreach (DataTableItem item in all)
			{
				// Results keep list order, not request order. Duplicate indices and out-of-range
				// indices add nothing. For example, [2, 0, 2] returns items 0 and 2.
				if (selectedSet.Contains(index))
				{
					selected.Add(item);
				}
				index += 1;
			}
			return selected;
		}
	}
}
