using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// A table visual rendered for the web keeps its content. The table's web view lays the
	/// visual out and its GetCells answer (JsonGetCellsResponse) carries the cells to the browser,
	/// their text HTML encoded.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class TableWebRenderingTests
	{
		private const string Sales = "Category\tValue\r\nEast\t1\r\nR&D\t2\r\nNorth\t3\r\n";

		/// <summary>
		/// The JSON the table's web view sends for the value cells in <paramref name="values"/> (all of
		/// them where null) and the whole header areas; <paramref name="export"/> as an export sheet sets it.
		/// </summary>
		private static JsonBundle GetCells(TablePlot plot, PixelRectangle? values = null, TabularWebViewExportSettings export = null)
		{
			using (var view = new TablePlotWebView(plot) { ExportSettings = export })
			{
				// The box the visual's content hangs in, with its path of containing boxes up to the document.
				view.Layout(Box.CreatePath(ContainmentModel.VisualContent, plot), new Size(600, 400));
				var layout = view.CreateLayout(plot);
				var all = new PixelRectangle(0, 0, 10000, 10000);
				using (var response = new JsonGetCellsResponse(layout, 1, values ?? all, all, all, all, new PixelPoint(0, 0), "render",
					(l, cell, generation) => new Uri("http://127.0.0.1/image/" + cell.ColumnIndex + "/" + cell.RowIndex)))
				using (var content = response.GetContent())
				using (var sent = new MemoryStream())
				{
					content.CopyTo(sent);
					return JsonBundle.Deserialize(Encoding.UTF8.GetString(sent.ToArray()));
				}
			}
		}

		/// <summary>The texts of the cells of one area of the answer, row by row.</summary>
		private static string[] Texts(JsonBundle cells, string area)
		{
			return ((JsonBundle)cells[area]).GetObjects("cells").Cast<JsonBundle>()
				.OrderBy(c => c.GetInt("r")).ThenBy(c => c.GetInt("c"))
				.Select(c => c.GetString("text")).ToArray();
		}

		/// <summary>A table visual of all the columns of the data table, on a new page, as DataRelationshipsTool adds one.</summary>
		private static TablePlot AddTable(Document document, DataTable table)
		{
			TablePlot plot = null;
			document.Transactions.ExecuteTransaction(() =>
			{
				// A new page takes the document's filtering scheme, as Document gives its first page.
				Page page = document.Pages.AddNew("Table");
				page.AutoConfigure(null);
				plot = page.Visuals.AddNew<TablePlot>();
				plot.Data.DataTableReference = table;
				plot.AutoConfigure();
			});
			return plot;
		}

		[Fact]
		public void TableVisualRenderedForTheWebKeepsItsHeadersAndValues()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				TablePlot plot = AddTable(application.Document, application.Document.Data.Tables.Single());

				JsonBundle cells = GetCells(plot);

				// The column headers stay frozen above the values; the values keep the data's rows.
				Assert.Equal(new[] { "Category", "Value" }, Texts(cells, "frozenRowsCells"));
				Assert.Equal(new[] { "East", "1", "R&amp;D", "2", "North", "3" }, Texts(cells, "valueCells"));
				Assert.Equal(1, cells.GetInt("generation"));
			});
		}

		[Fact]
		public void TableVisualRenderedForTheWebShowsOnlyTheFilteredRows()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				TablePlot plot = AddTable(document, table);
				FilteringScheme scheme = document.FilteringSchemes.DefaultFilteringSchemeReference;
				document.Transactions.ExecuteTransaction(() =>
					scheme[table].AddNewFilter(FilterTypeIdentifiers.RangeFilter, table.Columns["Value"]).As<RangeFilter>().ValueRange = new ValueRange(2, 3));

				JsonBundle cells = GetCells(plot);

				Assert.Equal(new[] { "Category", "Value" }, Texts(cells, "frozenRowsCells"));
				Assert.Equal(new[] { "R&amp;D", "2", "North", "3" }, Texts(cells, "valueCells"));
			});
		}
	
		[Fact]
		public void ExportedTablePageRepeatsTheColumnHeadersOnlyWhenAskedTo()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				TablePlot plot = AddTable(application.Document, application.Document.Data.Tables.Single());
				// The second sheet of an unfolded export: two rows high, scrolled past the first row.
				var secondSheet = new PixelRectangle(0, 19, 600, 38);

				JsonBundle repeated = GetCells(plot, secondSheet, new TabularWebViewExportSettings(new Size(600, 57), new PixelPoint(0, 19), true, true));
				Assert.Equal(new[] { "Category", "Value" }, Texts(repeated, "frozenRowsCells"));
				Assert.Equal(new[] { "R&amp;D", "2", "North", "3" }, Texts(repeated, "valueCells"));

				// Without repeated headers the header row scrolls away with the first row.
				JsonBundle once = GetCells(plot, secondSheet, new TabularWebViewExportSettings(new Size(600, 57), new PixelPoint(0, 19), false, true));
				Assert.Empty(Texts(once, "frozenRowsCells"));
				Assert.Equal(new[] { "East", "1", "R&amp;D", "2" }, Texts(once, "valueCells"));
			});
		}
	}
}
