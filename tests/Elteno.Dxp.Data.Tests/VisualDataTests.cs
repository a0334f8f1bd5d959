using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions;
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
		/// A bar chart's aggregated data: one row a category, with the sum and count of its values.
		/// </summary>
		[Fact]
		public void AnAggregatedViewGivesEachCategoryItsSumAndCount()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));

				var source = new QuerySourceFromTable(table, new QualifiedTypeCheckContext(table, null));
				QueryBuilder builder = QueryBuilder.CreateAggregated("Bars", source);
				builder.AddColumn(table.Columns["Category"].QualifiedName, "Category");
				builder.AddExpression("Sum([Price])", "Total", out ColumnOrigin _);
				builder.AddExpression("Count([Price])", "N", out ColumnOrigin _);
				builder.AddGroupByColumn(table.Columns["Category"].QualifiedName);
				builder.AddOrderBySpecification("Category", SortOrder.Ascending);
				DataView2 view = builder.Build().CreateView(table, new List<DataSelection>(), DataViewType.Outer);
				view.ForceComputation();

				Assert.Equal(3, view.GetRowCount());
				Assert.Equal(new object[] { "A", "B", "C" }, Values(view, "Category"));
				Assert.Equal(new object[] { 4.5, 7.0, null }, Values(view, "Total"));
				Assert.Equal(new object[] { 3, 2, 0 }, Values(view, "N"));
			});
		}
	}
}
