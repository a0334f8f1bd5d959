using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The data of a visual as the visuals ask the data layer for it: a query built by
	/// <see cref="QueryBuilder"/> over a data table, its view computed by the data engine.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class VisualDataTests
	{
		private const string Sales = "Category\tPrice\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t\r\nB\t5\r\nA\t0.5\r\n";

		internal static object[] Values(DataView2 view, string column)
		{
			DataValueCollection values = view.GetColumn(column).RowValues;
			return Enumerable.Range(0, values.Count).Select(i => values.GetValue(i).HasValidValue ? values.GetValue(i).ValidValue : null).ToArray();
		}

		/// <summary>
		/// The bar chart's query: the categories in order, with the sum, count, mean and median of the
		/// prices. With a
		/// where-expression (the visual's filterings), over the filtered table as the plot's query
		/// generator builds it: a sub-query of the rows the expression keeps.
		/// </summary>
		private static QueryBuilder Bars(DataTable table, string where, string orderBy = "Category", SortOrder order = SortOrder.Ascending)
		{
			QuerySource source = new QuerySourceFromTable(table, new QualifiedTypeCheckContext(table, null));
			if (where != null)
			{
				var filtered = new QueryBuilder(table.Name, source, ColumnExpressionParsed.Create(where).QualifyNames(table.Name).Expression, false, false);
				filtered.PropagateAllSourceColumns();
				source = new QuerySourceFromSubQuery(null, filtered.Build());
			}
			QueryBuilder builder = QueryBuilder.CreateAggregated("Bars", source);
			var category = new QualifiedName("Category", source.TableName);
			string price = ExpressionUtilities.EscapeQualifiedName(new QualifiedName("Price", source.TableName));
			builder.AddGroupByColumn(category);
			builder.AddColumn(category, "Category");
			builder.AddExpression("Sum(" + price + ")", "Total", out ColumnOrigin _);
			builder.AddExpression("Count(" + price + ")", "N", out ColumnOrigin _);
			builder.AddExpression("Avg(" + price + ")", "Mean", out ColumnOrigin _);
			builder.AddExpression("Median(" + price + ")", "Median", out ColumnOrigin _);
			builder.AddOrderBySpecification(orderBy, order);
			return builder;
		}

		/// <summary>A visual's query with the column that tells which of its rows hold marked rows.</summary>
		private static QueryBuilder Marked(QueryBuilder builder, DataMarkingSelection marking, DataTable table)
		{
			builder.AddMarkingColumn(marking, table.Name);
			return builder;
		}

		/// <summary>The view of a query, as a visual's plot data model holds it, computed.</summary>
		private static DataView2 View(DataDocument document, DataTable table, QueryBuilder builder)
		{
			DataView2 view = builder.Build().CreateView(table, new List<DataSelection>(), DataViewType.Outer);
			document.Transactions.ExecuteTransaction(() => document.Nodes.Add("View" + document.Nodes.Count, view));
			view.ForceComputation();
			return view;
		}

		/// <summary>
		/// A bar chart's aggregated data: one row a category, with the sum, count, mean and median of
		/// its values; a category without values keeps its bar, with a count of 0.
		/// </summary>
		[Fact]
		public void AnAggregatedViewGivesEachCategoryItsSumAndCount()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));

				DataView2 view = View(document, table, Bars(table, null));

				Assert.Equal(3, view.GetRowCount());
				Assert.Equal(new object[] { "A", "B", "C" }, Values(view, "Category"));
				Assert.Equal(new object[] { 4.5, 7.0, null }, Values(view, "Total"));
				Assert.Equal(new object[] { 3, 2, 0 }, Values(view, "N"));
				Assert.Equal(new object[] { 1.5, 3.5, null }, Values(view, "Mean"));
				Assert.Equal(new object[] { 1.0, 3.5, null }, Values(view, "Median"));
			});
		}
	
		/// <summary>
		/// A filter keeps the rows its where-expression selects, and the visual over the filtering
		/// aggregates only those rows.
		/// </summary>
		[Fact]
		public void AFilterKeepsTheSelectedRowsAndTheVisualAggregatesOnlyThose()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				DataFilteringSelection filtering = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					var filter = new WhereFilterProvider("[Price] >= 1 and [Price] <= 3", table);
					document.Nodes["Filter"] = filter;
					filtering = document.Data.Filterings.Add("Filter");
					filtering.AddSelectionProvider(filter, table);
				});

				Assert.Equal(new[] { 0, 1, 2 }, filtering.GetSelection(table).AsIndexSet().ToArray());

				DataView2 view = View(document, table, Bars(table, ExpressionUtilities.CreateSelectionExpression("Filter", table.Name)));
				Assert.Equal(new object[] { "A", "B" }, Values(view, "Category"));
				Assert.Equal(new object[] { 4.0, 2.0 }, Values(view, "Total"));
				Assert.Equal(new object[] { 2, 1 }, Values(view, "N"));
			});
		}

		/// <summary>
		/// A marking from a where-expression marks the rows it selects, in place of or added to the
		/// rows marked before, and the visual shows which of its bars hold a marked row.
		/// </summary>
		[Fact]
		public void AMarkingMarksTheSelectedRowsAndTheirBars()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				DataMarkingSelection marking = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					marking = document.Data.Markings.Add("Marking");
					marking.SetSelection(new WhereSelection("[Price] > 2", table, false), table, DataSelectionOperation.Replace);
				});
				Assert.Equal(new[] { 2, 4 }, marking.GetSelection(table).AsIndexSet().ToArray());

				document.Transactions.ExecuteTransaction(() =>
					marking.SetSelection(new WhereSelection("[Category] = \"B\"", table, false), table, DataSelectionOperation.Add));
				Assert.Equal(new[] { 1, 2, 4 }, marking.GetSelection(table).AsIndexSet().ToArray());
				Assert.Equal(3, marking.GetSelection(table).IncludedRowCount);

				// Marked bars, as a visual marks them: the rows whose values are those of a marked bar.
				document.Transactions.ExecuteTransaction(() => marking.SetSelection(
					new WhereSelection("{[Category], [Price]} IN ({\"A\", 1}, {\"C\", null}, {\"B\", 9})", table, false), table, DataSelectionOperation.Replace));
				Assert.Equal(new[] { 0, 3 }, marking.GetSelection(table).AsIndexSet().ToArray());
				DataView2 view = View(document, table, Marked(Bars(table, null), marking, table));
				Assert.Equal(new object[] { true, false, true }, Values(view, "__Marking__"));

				// Rows marked by their indexes, as a script or a table visual marks them.
				document.Transactions.ExecuteTransaction(() => marking.SetSelection(new RowSelection(table.RowCount, new[] { 1, 3 }), table));
				Assert.Equal(new[] { 1, 3 }, marking.GetSelection(table).AsIndexSet().ToArray());
				DataView2 rowsView = View(document, table, Marked(Bars(table, null), marking, table));
				Assert.Equal(new object[] { false, true, true }, Values(rowsView, "__Marking__"));
			});
		}
	
		/// <summary>
		/// Bars sorted by their totals, largest first: a bar without a total comes last, and a
		/// visual that shows the top bars gets the first of them.
		/// </summary>
		[Fact]
		public void BarsSortByTheirTotalsWithEmptyTotalsLastAndTheTopKeepsTheFirst()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));

				DataView2 sorted = View(document, table, Bars(table, null, "Total", SortOrder.Descending));
				Assert.Equal(new object[] { "B", "A", "C" }, Values(sorted, "Category"));
				Assert.Equal(new object[] { 7.0, 4.5, null }, Values(sorted, "Total"));

				QueryBuilder top = Bars(table, null, "Total", SortOrder.Descending);
				top.TopClause = 1;
				Assert.Equal(new object[] { "B" }, Values(View(document, table, top), "Category"));
			});
		}

		/// <summary>
		/// A view that keeps every row (a smeared one, as the visuals' base maps build) gives each
		/// row the aggregation over all rows, beside the row's own values.
		/// </summary>
		[Fact]
		public void ASmearedViewGivesEveryRowTheAggregationOverAllRows()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				var source = new QuerySourceFromTable(table, new QualifiedTypeCheckContext(table, null));
				QueryBuilder builder = QueryBuilder.CreateSmeared("Rows", source);
				builder.AddColumn(table.Columns["Category"].QualifiedName, "Category");
				builder.AddExpression("Sum(" + ExpressionUtilities.EscapeQualifiedName(table.Columns["Price"].QualifiedName) + ")", "All", out ColumnOrigin _);

				DataView2 view = View(document, table, builder);
				Assert.Equal(new object[] { "A", "B", "A", "C", "B", "A" }, Values(view, "Category"));
				Assert.Equal(Enumerable.Repeat((object)11.5, 6), Values(view, "All"));
			});
		}
	
		/// <summary>
		/// A category axis: the plot's query generator joins every row to the axis' hierarchy table
		/// (the categories in order, numbered), so the row gets the index of its category's bar; a
		/// row whose category the hierarchy lacks gets none.
		/// </summary>
		[Fact]
		public void ACategoryAxisGivesEveryRowTheIndexOfItsCategory()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				QuerySource source = new QuerySourceFromTable(table, new QualifiedTypeCheckContext(table, null));
				string category = ExpressionUtilities.EscapeQualifiedName(table.Columns["Category"].QualifiedName);

				// The axis' hierarchy table: the categories but C, in order, each with its index.
				QueryBuilder levels = QueryBuilder.CreateAggregatedFiltered("Levels", source, category + " != \"C\"");
				levels.AddGroupByColumn(table.Columns["Category"].QualifiedName);
				levels.AddColumn(table.Columns["Category"].QualifiedName, "Level0");
				levels.AddOrderBySpecification("Level0", SortOrder.Descending);
				var levelsSource = new QuerySourceFromSubQuery(null, levels.Build());
				QueryBuilder indexed = QueryBuilder.CreateNonAggregated("XHierarchy", levelsSource);
				indexed.PropagateAllSourceColumns();
				indexed.AddExpression("_InternalRowIndex()", "Index", out ColumnOrigin _);
				QuerySource hierarchy = new QuerySourceFromSubQuery(null, indexed.Build());

				// The rows with the axis' level column, as the plot's filtered table has them.
				QueryBuilder rows = QueryBuilder.CreateNonAggregated("Rows", source);
				rows.PropagateAllSourceColumns();
				rows.AddExpression(category, "X_Level0", out ColumnOrigin _);
				QuerySource main = new QuerySourceFromSubQuery(null, rows.Build());

				QuerySource withIndex = PlotDataQueryGenerator.AddHierarchyIndex(main, "X", HierarchyExpressionParsed.Create("CREATE NESTED HIERARCHY [X] " + category + " AS [Category]"),
					new ColumnExpressionParsed[] { null }, hierarchy, false, false, false);
				QueryBuilder view = QueryBuilder.CreateNonAggregated("Indexed", withIndex);
				view.PropagateAllSourceColumns();

				DataView2 indexes = View(document, table, view);
				Assert.Equal(new object[] { "A", "B", "A", "C", "B", "A" }, Values(indexes, "Category"));
				Assert.Equal(new object[] { 1, 0, 1, null, 0, 1 }, Values(indexes, "X_Index"));
			});
		}
	}
}
