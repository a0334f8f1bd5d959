/*
 * Opens a four-row tab-separated table, sets its Region column's category to Categories in a
 * transaction, and checks that ColumnSelection.Create then lists Region among the categorical
 * columns and the numeric Value column among the numerical ones.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The columns a user selects for visualization suggestions are sorted by kind
	/// (<see cref="ColumnSelection.Create"/>).
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ColumnSelectionTests
	{
		private const string Sales = "Region\tValue\r\nNorth\t1\r\nSouth\t2\r\nNorth\t3\r\nSouth\t4\r\n";

		[Fact]
		public void Create_PutsACategoriesColumnAmongTheCategoricalColumns()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				DataColumn region = table.Columns["Region"];
				// The category change runs in a transaction like any document edit, and the next
				// assert confirms it took hold before the selection is built, so a failure further
				// down points at Create and not at the setup.
				document.Transactions.ExecuteTransaction(() => region.Category = ColumnCategory.Categories);
				Assert.Equal(ColumnCategory.Categories, region.Category);

				ColumnSelection selection = ColumnSelection.Create(table, new List<DataColumn> { region, table.Columns["Value"] });

				Assert.Equal(new[] { region }, selection.CategoricalColumns);
				Assert.Equal(new[] { table.Columns["Value"] }, selection.NumericalColumns);
			});
		}
	}
}
