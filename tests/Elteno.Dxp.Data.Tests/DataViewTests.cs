using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Rows of a table carried over to a data view of the table by the view's base map, as a
	/// marking or filtering of the table is shown in the view.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class DataViewTests
	{
		/// <summary>A view that totals the whole table has its one row for some rows of the table, and none for none.</summary>
		[Fact]
		public void ATotalOfTheTableHasItsRowOnlyForSomeRows()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "Sales", DataTableTests.TextSource("Category\tPrice\r\nA\t1\r\nB\t2\r\n"));
				DataView total = DataView.CreateView("Total", new[] { "Sum([Price]) as [Total]" }, null, null, table,
					new List<DataSelection>(), DataSelectionCombinationMethod.Intersection, document.Data);
				document.Transactions.ExecuteTransaction(() => document.Nodes.Add("Total", total));

				Assert.Equal(new[] { 0 }, total.BaseMap.GetDerivedRowIndexes(new IndexSet(2, new[] { 1 })).ToArray());
				Assert.Empty(total.BaseMap.GetDerivedRowIndexes(new IndexSet(2, false)));
			});
		}
	}
}
