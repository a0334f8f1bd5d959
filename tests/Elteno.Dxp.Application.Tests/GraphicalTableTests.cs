using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Export;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A graphical table on the sales data, one row per category, edited and exported as its
	/// menus do it.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class GraphicalTableTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		private static GraphicalTable OpenGraphicalTable(AnalysisApplication application)
		{
			Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
			Document document = application.Document;
			DataTable table = document.Data.Tables.Single();
			GraphicalTable plot = null;
			document.Transactions.ExecuteTransaction(() =>
			{
				plot = document.Pages.AddNew("Graphical table").Visuals.AddNew<GraphicalTable>();
				plot.Data.DataTableReference = table;
				plot.Data.MarkingReference = document.Data.Markings.DefaultMarkingReference;
				plot.RowAxis.Expression = "<[Category]>";
			});
			return plot;
		}

		/// <summary>
		/// Switching a column to another chart type keeps the title the user gave the column; a
		/// column titled by auto-configuration after its chart type takes the new type's name.
		/// </summary>
		[Fact]
		public void SwitchingAColumnsChartType_KeepsTheUsersTitle()
		{
			AnalysisHost.Run(application =>
			{
				GraphicalTable plot = OpenGraphicalTable(application);
				application.Document.Transactions.ExecuteTransaction(() =>
				{
					plot.Columns.InsertNew(0, out SparklineMiniatureVisualization _);
					plot.Columns.InsertNew(1, out SparklineMiniatureVisualization _);
				});
				Assert.Equal(plot.Columns[1].Visualization.TypeId.DisplayName, plot.Columns[1].Title);
				application.Document.Transactions.ExecuteTransaction(() => plot.Columns[0].Title = "Trend");

				application.Document.Transactions.ExecuteTransaction(() =>
				{
					plot.Columns.SwitchVisualization<IconMiniatureVisualization>(plot.Columns[0]);
					plot.Columns.SwitchVisualization<IconMiniatureVisualization>(plot.Columns[1]);
				});

				Assert.All(plot.Columns, column => Assert.IsType<IconMiniatureVisualization>(column.Visualization));
				Assert.Equal(new[] { "Trend", plot.Columns[1].Visualization.TypeId.DisplayName }, plot.Columns.Select(column => column.Title));
			});
		}

		/// <summary>
		/// Exporting only the marked rows writes the header and the rows of the marked categories.
		/// </summary>
		[Fact]
		public void ExportOfMarkedRows_KeepsOnlyTheMarkedRows()
		{
			AnalysisHost.Run(application =>
			{
				GraphicalTable plot = OpenGraphicalTable(application);
				DataTable table = plot.Data.DataTableReference;
				application.Document.Transactions.ExecuteTransaction(() =>
					plot.Data.MarkingReference.SetSelection(new RowSelection(table.RowCount, new[] { 1, 3 }), table));

				var exported = new MemoryStream();
				((IExportableTabularVisualization)plot).ExportDataByTypeIdentifier(
					DataWriterTypeIdentifiers.SpreadsheetDataWriter, exported, false, true);
				string[] lines = Encoding.Unicode.GetString(exported.ToArray()).TrimStart('\uFEFF')
					.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

				Assert.Equal(new[] { "Category", "B", "C" }, lines);
			});
		}
	}
}
