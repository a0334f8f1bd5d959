/*
 * Builds a document with a second marking that is used by a bar chart filtered by the default
 * marking. It then checks that FindDetailsMarking, starting from that default marking and given no
 * page, finds the second marking.
 */
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The details marking of a master marking is the marking of a visualization limited by it
	/// (<see cref="DataSelectionHelper.FindDetailsMarking"/>).
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class DetailsMarkingTests
	{
		/// <summary>
		/// Tab-separated text with a header row and three data rows.
		/// </summary>
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\n";

		[Fact]
		public void FindDetailsMarking_WithoutALikelyPage_SearchesTheDocument()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataMarkingSelection master = document.Data.Markings.DefaultMarkingReference;
				DataMarkingSelection details = null;
				// The marking, page and chart are all created inside one document transaction.
				document.Transactions.ExecuteTransaction(() =>
				{
					details = document.Data.Markings.Add("Details");
					BarChart bar = document.Pages.AddNew("Details").Visuals.AddNew<BarChart>();
					bar.Data.DataTableReference = document.Data.Tables.Single();
					// Filtering the chart by the master marking is what makes its own marking a
					// details marking of the master.
					bar.Data.Filterings.Add(master);
					bar.Data.MarkingReference = details;
				});

				// Passing null for the page leaves the helper to search the whole document.
				Assert.Same(details, DataSelectionHelper.FindDetailsMarking(master, null, document, false));
			});
		}
	}
}
