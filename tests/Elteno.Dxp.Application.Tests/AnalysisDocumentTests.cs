using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The analysis document as the application opens it from data: its table, a bar chart on a
	/// page over the table, and a filter of the document's filtering scheme. The application runs
	/// behind the licence check of a server that granted nothing (see <see cref="AnalysisHost"/>).
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class AnalysisDocumentTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		private static object[] Values(DataTable table, string column)
		{
			return Values(table.Columns[column]);
		}

		private static object[] Values(IDataColumn column)
		{
			DataValueCollection values = column.RowValues;
			return Enumerable.Range(0, values.Count).Select(i => values.GetValue(i).HasValidValue ? values.GetValue(i).ValidValue : null).ToArray();
		}

		[Fact]
		public void OpeningTextData_GivesADocumentWithItsTable()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));

				DataTable table = application.Document.Data.Tables.Single();
				Assert.Equal(5, table.RowCount);
				Assert.Equal(new object[] { "A", "B", "A", "C", "B" }, Values(table, "Category"));
				Assert.Equal(new object[] { 1, 2, 3, 4, 5 }, Values(table, "Value"));
			});
		}

		/// <summary>
		/// A bar chart added to a page over the table, with a category axis and a sum, gets a valid
		/// data configuration and its plot data model builds its views without errors, its view
		/// holding each category's sum; without a data table the configuration says so.
		/// </summary>
		[Fact]
		public void BarChart_OnAPage_BuildsItsPlotDataOverTheTable()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				BarChart bar = null, empty = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					Page page = document.Pages.AddNew("Bars");
					bar = page.Visuals.AddNew<BarChart>();
					bar.Data.DataTableReference = table;
					bar.XAxis.Expression = "<[Category]>";
					bar.YAxis.Expression = "Sum([Value])";
					empty = page.Visuals.AddNew<BarChart>();
					empty.Data.DataTableReference = null;
				});

				Assert.Equal(2, document.Pages.Single().Visuals.Count);
				Assert.True(bar.DataConfiguration.IsValid);
				Assert.Empty(bar.DataConfiguration.Errors);
				Assert.Empty(bar.PlotDataModel.BuildResult.Errors);
				// The plot's view, as the renderer reads it: one row a category with its sum.
				bar.PlotDataModel.EvaluateViews();
				var viewErrors = new System.Collections.Generic.List<Elteno.Dxp.Data.Hub.ViewHandleError>();
				bar.PlotDataModel.GetViewEvaluationErrors(viewErrors);
				Assert.Empty(viewErrors);
				DataView2 view = bar.PlotDataModel.View;
				Assert.Equal(new object[] { "A", "B", "C" }, Values(view.GetColumn("X_Level0")));
				Assert.Equal(new object[] { 4.0, 7.0, 4.0 }, Values(view.GetColumn("Y")));

				Assert.False(empty.DataConfiguration.IsValid);
				Assert.Equal(Properties.Resources.ConfigurationError_NoDataTable, empty.DataConfiguration.Errors["View"]);
			});
		}

		/// <summary>
		/// A map chart added to a page over a table with Lat and Long columns and auto-configured:
		/// in the display default, Web Mercator, a marker layer on Long and Lat in WGS 84 (both from
		/// the projection list, the module resource elteno.projectionlist), which draws; the data's
		/// extent is its points projected to Web Mercator (lon 10, lat 50 to 1113194.9, 6446275.8).
		/// </summary>
		[Fact]
		public void MapChart_OnLatitudeAndLongitude_ProjectsItsMarkersToWebMercator()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("City\tLat\tLong\r\nA\t50\t10\r\nB\t60\t20\r\n")));
				Document document = application.Document;
				Visual visual = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					visual = document.Pages.AddNew("Map").Visuals.AddNew(VisualTypeIdentifiers.MapChart2);
					visual.AutoConfigure();
				});

				var map = (Visuals.Maps.MapChart)visual.InternalContent;
				MapChartDataLayer layer = map.DataLayers.Single();
				var markers = (MarkerLayerVisualization)layer.Visualization;
				Assert.Equal(Projection.WebMercator, map.Projection);
				Assert.Equal(Projection.Wgs84, layer.Projection);
				Assert.Equal("[Long]", markers.XAxis.Expression);
				Assert.Equal("[Lat]", markers.YAxis.Expression);
				using (var image = new Bitmap(400, 300))
				using (Graphics graphics = Graphics.FromImage(image))
#pragma warning disable CS0618 // the renderer that page exports draw with
					map.Render(graphics, new Rectangle(0, 0, 400, 300));
#pragma warning restore CS0618

				GeographicExtent extent = map.Extent;
				Assert.Equal(1113194.9, extent.West, 1);
				Assert.Equal(6446275.8, extent.South, 1);
				Assert.Equal(2226389.8, extent.East, 1);
				Assert.Equal(8399737.9, extent.North, 1);
			});
		}

		/// <summary>
		/// A range filter of the document's filtering scheme keeps the rows whose values lie in its
		/// range; resetting the filters keeps every row again.
		/// </summary>
		[Fact]
		public void RangeFilter_KeepsTheRowsInItsRange_AndResetKeepsAll()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				FilteringScheme scheme = document.FilteringSchemes.DefaultFilteringSchemeReference;
				RangeFilter range = null;
				document.Transactions.ExecuteTransaction(() =>
					range = scheme[table].AddNewFilter(FilterTypeIdentifiers.RangeFilter, table.Columns["Value"]).As<RangeFilter>());

				document.Transactions.ExecuteTransaction(() => range.ValueRange = new ValueRange(2, 4));
				Assert.Equal(new[] { 1, 2, 3 }, scheme.FilteringSelectionReference.GetSelection(table).AsIndexSet().ToArray());

				document.Transactions.ExecuteTransaction(() => scheme[table].ResetAllFilters());
				Assert.Equal(5, scheme.FilteringSelectionReference.GetSelection(table).AsIndexSet().Count);
			});
		}
	}
}
