using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Which columns depend on others, as a tool asks before it recalculates its result columns.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class ColumnDependencyTests
	{
		/// <summary>Every column calculated from a column is found, not only the first one looked at.</summary>
		[Fact]
		public void EveryColumnCalculatedFromAColumnDependsOnIt()
		{
			DataDocument.Run(document =>
			{
				DataTable table = DataTableTests.AddTable(document, "T", DataTableTests.TextSource("Count\r\n1\r\n2\r\n"));
				DataColumn twice = null, thrice = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					twice = table.Columns.AddCalculatedColumn("Twice", "[Count] * 2");
					thrice = table.Columns.AddCalculatedColumn("Thrice", "[Count] * 3");
				});

				HashSet<DataColumn> dependents = Utilities.FindTheseAndDependentsOnThem(
					new HashSet<DataColumn> { table.Columns["Count"] }, new HashSet<DataColumn> { twice, thrice }, true);

				Assert.Equal(2, dependents.Count);
				Assert.Contains(twice, dependents);
				Assert.Contains(thrice, dependents);
			});
		}
	}
}
