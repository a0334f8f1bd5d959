using System.Linq;
using Elteno.Dxp.Data.Transformations;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The result columns of a pivot, ordered by the sort rules the user set on it.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class PivotSortRuleTests
	{
		private const string Sales = "Category\tRegion\tSales\r\nA\tEast\t10\r\nB\tWest\t20\r\nA\tWest\t30\r\n";

		/// <summary>
		/// A sum pivot (the general pivot, not the special one) with the rule Name descending: the
		/// columns come in reverse order of their names.
		/// </summary>
		[Fact]
		public void PivotOrdersItsColumnsByTheSetSortRule()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource(Sales));
				var pivot = new PivotTransformation
				{
					IdentityColumns = new[] { new DataColumnSignature(table.Columns["Category"]) },
					CategoryColumns = new[] { new DataColumnSignature(table.Columns["Region"]) },
					ValueColumns = new[] { new ColumnAggregation(new DataColumnSignature(table.Columns["Sales"]), "Sum") },
					SortRules = new[] { new SortRule("Name", SortOrder.Descending) },
				};

				document.Transactions.ExecuteTransaction(() => table.AddTransformations(new[] { pivot }));

				Assert.Equal(new[] { "Sum(Sales) for West", "Sum(Sales) for East", "Category" }, table.Columns.Select(c => c.Name).ToArray());
			});
		}
	}
}
