/*
 * Adds two range filters on the same Value column and sets a range on each. The test snapshots the
 * filtering scheme, resets the filters and applies the snapshot again. It checks that the filtered
 * rows come back exactly as the two filters together had left them.
 */
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A filter collection's settings taken as a snapshot, as a bookmark takes them, and applied again.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class FilterCollectionTests
	{
		/// <summary>
		/// Five rows whose Value runs from 1 to 5, at row indices 0 to 4.
		/// </summary>
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		[Fact]
		public void ApplySnapshot_RestoresTwoFiltersOnOneColumn()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				FilteringScheme scheme = document.FilteringSchemes.DefaultFilteringSchemeReference;
				RangeFilter low = null, high = null;
				// The filters are created in one transaction and given their ranges in a later
				// one.
				document.Transactions.ExecuteTransaction(() =>
				{
					low = scheme[table].AddNewFilter(FilterTypeIdentifiers.RangeFilter, table.Columns["Value"]).As<RangeFilter>();
					high = scheme[table].AddNewFilter(FilterTypeIdentifiers.RangeFilter, table.Columns["Value"]).As<RangeFilter>();
				});
				document.Transactions.ExecuteTransaction(() =>
				{
					// low keeps values 1 to 4 and high keeps 2 to 5, so together they keep values
					// 2, 3 and 4, which sit at row indices 1, 2 and 3.
					low.ValueRange = new ValueRange(1, 4);
					high.ValueRange = new ValueRange(2, 5);
				});
				FilteringSchemeSnapshot snapshot = scheme.TakeSnapshot();
				document.Transactions.ExecuteTransaction(() => scheme[table].ResetAllFilters());
				// After the reset all five rows are selected, so any narrowing afterward can only
				// come from the snapshot.
				Assert.Equal(5, scheme.FilteringSelectionReference.GetSelection(table).AsIndexSet().Count);

				Assert.True(scheme.ApplySnapshot(new Framework.ApplicationModel.ExecutionContext(), snapshot, true));
				// Both ranges must be restored for the result to be rows 1 to 3; restoring only
				// one of them would leave four rows.
				Assert.Equal(new[] { 1, 2, 3 }, scheme.FilteringSelectionReference.GetSelection(table).AsIndexSet().ToArray());
			});
		}
	}
}
