using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Visuals.Plots;
using Xunit;
using SortOrder = Elteno.Dxp.Data.SortOrder;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The Sort page of a summary table's properties, as the table's Properties dialog builds it.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class SummaryTableSortPageTests
	{
		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in All(child))
					yield return grandChild;
			}
		}

		/// <summary>
		/// A table sorted by Median that also shows MedianAbsoluteDeviation, listed first: the page
		/// shows Median as the sort column, and choosing Descending sorts by Median downwards.
		/// </summary>
		[Fact]
		public void SortPage_MethodNameStartingAnother_ShowsAndKeepsThatMethod()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Category\tValue\r\nA\t1\r\nB\t2\r\n")));
				Document document = application.Document;
				SummaryTable table = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					table = document.Pages.AddNew("Summary").Visuals.AddNew<SummaryTable>();
					table.Aggregations.Clear();
					table.Aggregations.AddNew("MedianAbsoluteDeviation");
					table.SortColumns.Set(table.Aggregations.AddNew("Median"), SortOrder.Ascending);
				});

				using (var page = new SummaryTableSortPropertyPage(table, "110011"))
				{
					Assert.Equal("Median", ((ComboBox)All(page).Single(c => c.Name == "SortByColumn")).SelectedItem);
					document.Transactions.ExecuteTransaction(() => ((RadioButton)All(page).Single(c => c.Name == "Descending")).PerformClick());
					Assert.Equal("Median", table.SortColumns[0].SortColumn.MethodName);
					Assert.Equal(SortOrder.Descending, table.SortColumns[0].SortOrder);
				}
			});
		}
	}
}
