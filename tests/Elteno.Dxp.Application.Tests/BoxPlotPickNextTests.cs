using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Stepping to an outlier of a box plot with the arrow keys selects that outlier's row of the
	/// plot's scatter view; a row index the view does not have selects nothing.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class BoxPlotPickNextTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\n";

		[Fact]
		public void OutlierPastTheLastRow_SelectsNothing()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				BoxPlot plot = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					plot = document.Pages.AddNew("Box").Visuals.AddNew<BoxPlot>();
					plot.Data.DataTableReference = document.Data.Tables.Single();
				});
				DataView2WithHierarchies view = plot.PlotDataModel.View;
				int rows = view.GetRowCount();
				Assert.Equal(3, rows);
				// The outlier branch reads only the outlier and the view, not the box it belongs to.
				var box = (BoxPlot.BoxElement)FormatterServices.GetUninitializedObject(typeof(BoxPlot.BoxElement));

				var last = new Plot2dPickNextInfo(PickDirection.Right);
				box.SetPickNextInfo(plot, new BoxPlot.PickedItem(box, null, new BoxPlot.Outlier(3, false, rows - 1, view)), last, view, false);
				Assert.Equal(new[] { rows - 1 }, last.Result.IndexSet.ToArray());

				var past = new Plot2dPickNextInfo(PickDirection.Right);
				box.SetPickNextInfo(plot, new BoxPlot.PickedItem(box, null, new BoxPlot.Outlier(3, false, rows, view)), past, view, false);
				Assert.Null(past.Result);
			});
		}
	}
}
