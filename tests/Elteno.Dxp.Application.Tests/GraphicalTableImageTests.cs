using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Styles;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The chart images the web page of a graphical table fetches for its cells.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class GraphicalTableImageTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		/// <summary>
		/// A sparkline image asked for a cell with a green background is drawn on that green.
		/// </summary>
		[Fact]
		public void SparklineImage_IsDrawnOnTheCellsBackground()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				GraphicalTable plot = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					plot = document.Pages.AddNew("Graphical table").Visuals.AddNew<GraphicalTable>();
					plot.Data.DataTableReference = table;
					plot.RowAxis.Expression = "<[Category]>";
					plot.Columns.InsertNew(0, out SparklineMiniatureVisualization _);
				});

				using (var view = new GraphicalTableWebView(plot))
				{
					view.LiveContainerBox = Box.CreatePath(ContainmentModel.VisualContent, plot);
					view.CreateLayout(plot);
					var producers = (MiniatureVisualizationCellProducerCollection)typeof(GraphicalTableWebView)
						.GetField("cellProducers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
					producers.WaitForCurrentJobsToFinish();
					var layout = view.CreateLayout(plot);
					TableCell cell = layout.GetCells().First(c => c.MiniatureVisualizationCellProducer != null && c.SortedDataRowIndex >= 0);
					MethodInfo arguments = typeof(GraphicalTableWebView).GetMethod("CreateImageArguments", BindingFlags.Instance | BindingFlags.NonPublic);
					string key = (string)arguments.Invoke(view, new object[] { layout, cell, 0 });
					string green = Color.FromArgb(255, 0, 160, 0).ToArgb().ToString("X", CultureInfo.InvariantCulture);
					key = key.Substring(0, key.LastIndexOf(',') + 1) + green;

					using (var image = new Bitmap(view.GetImageData(key).RawStream))
					{
						Assert.Equal(Color.FromArgb(255, 0, 160, 0).ToArgb(), image.GetPixel(0, 0).ToArgb());
					}
				}
			});
		}
	}
}
