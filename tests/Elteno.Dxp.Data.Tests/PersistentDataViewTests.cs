using System.Collections.Generic;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Persistent data views, as an extension keeps a grouped view of a table or of another view.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class PersistentDataViewTests
	{
		/// <summary>A view of another view is grouped again when its grouping changes.</summary>
		[Fact]
		public void AViewOfAViewIsGroupedAgainWhenItsGroupingChanges()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource("Category\tPrice\r\nA\t1\r\nB\t2\r\nA\t3\r\n"));
				var byRow = new PersistentDataView("Rows", new[] { "[Category]", "[Price]" }, null, table, null);
				document.Transactions.ExecuteTransaction(() => document.Nodes.Add("Rows", byRow));
				var view = new PersistentDataView("Sums", new[] { "[Category]", "Sum([Price]) as [Total]" }, null, byRow.DataView, null);
				document.Transactions.ExecuteTransaction(() => document.Nodes.Add("Sums", view));
				Assert.Equal(1, view.DataView.RowCount);

				document.Transactions.ExecuteTransaction(() => view.GroupByColumns = new List<DataColumn> { byRow.DataView.Columns["Category"] });

				Assert.Equal(2, view.DataView.RowCount);
			});
		}
	}
}
