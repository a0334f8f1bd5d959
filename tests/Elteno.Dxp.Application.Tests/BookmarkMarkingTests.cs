using System.Linq;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A bookmark's marked records (<see cref="BookmarkComponentFlags.MarkedRecords"/>) bring back the
	/// marking as it was when the bookmark was saved.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class BookmarkMarkingTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\n";

		[Fact]
		public void Apply_RestoresTheMarkedRowsInPlaceOfTheLaterMarking()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				DataMarkingSelection marking = document.Data.Markings.DefaultMarkingReference;
				BookmarkManager bookmarks = document.Context.GetService<BookmarkManager>();

				// Rows 0 and 2 are added to the empty marking, and the bookmark is saved.
				document.Transactions.ExecuteTransaction(() => marking.SetSelection(new RowSelection(4, new[] { 0, 2 }), table, DataSelectionOperation.Add));
				AnalyticItems.Bookmark bookmark = null;
				document.Transactions.ExecuteTransaction(() => bookmark = bookmarks.AddNew("Marked", BookmarkComponentFlags.MarkedRecords));
				// Then row 1 alone is marked, and the bookmark is applied.
				document.Transactions.ExecuteTransaction(() => marking.SetSelection(new RowSelection(4, new[] { 1 }), table));
				document.Transactions.ExecuteTransaction(() => bookmarks.Apply(bookmark));

				Assert.Equal(new[] { 0, 2 }, marking.GetSelection(table).AsIndexSet().ToArray());
			});
		}
	}
}
