using System;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Export;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A table visual's data exported to a file as the export dialog does it: the dialog offers the
	/// writers of the licensed writer registry and hands the chosen one to
	/// <see cref="ExportHandler.ExportTablePlotToDisk"/>, which reads the rows of the table plot.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class TableExportTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		/// <summary>
		/// Opens the sales data and shows the given columns in a table plot on a page, marked by the
		/// document's default marking as the application's new visualizations are.
		/// </summary>
		private static TablePlot OpenTablePlot(AnalysisApplication application, params string[] columns)
		{
			Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
			Document document = application.Document;
			DataTable table = document.Data.Tables.Single();
			TablePlot plot = null;
			document.Transactions.ExecuteTransaction(() =>
			{
				plot = document.Pages.AddNew("Table").Visuals.AddNew<TablePlot>();
				plot.Data.DataTableReference = table;
				plot.Data.MarkingReference = document.Data.Markings.DefaultMarkingReference;
				plot.TableColumns.Clear();
				foreach (string column in columns)
				{
					plot.TableColumns.Add(table.Columns[column]);
				}
			});
			return plot;
		}

		/// <summary>Exports the plot with the tab separated UTF-8 text writer and reads the file's lines.</summary>
		private static string[] ExportToTextFile(TablePlot plot, bool onlyMarked)
		{
			string file = Path.Combine(Path.GetTempPath(), "a4-table-export-" + Guid.NewGuid().ToString("N") + ".txt");
			try
			{
				ExportHandler.ExportTablePlotToDisk(new SpreadsheetUtf8DataWriterFactory(), plot,
					plot.TableColumns.Select(c => c.Name).ToList(), onlyMarked, file, (rows, maxRows, columns, maxColumns) => { });
				return File.ReadAllText(file, Encoding.UTF8).Split(new[] { "\r\n" }, StringSplitOptions.None);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// The table plot exported to a text file keeps every row of its table, under a header of
		/// the shown columns in the plot's order.
		/// </summary>
		[Fact]
		public void TablePlot_ExportedToATextFile_KeepsItsRows()
		{
			AnalysisHost.Run(application =>
			{
				TablePlot plot = OpenTablePlot(application, "Value", "Category");
				Assert.Equal(new[] { "Value\tCategory", "1\tA", "2\tB", "3\tA", "4\tC", "5\tB" }, ExportToTextFile(plot, false));
			});
		}

		/// <summary>
		/// Exporting only the marked rows writes the rows marked in the plot's marking; with no
		/// marked row only the header is written.
		/// </summary>
		[Fact]
		public void TablePlot_ExportOfMarkedRows_KeepsOnlyTheMarkedRows()
		{
			AnalysisHost.Run(application =>
			{
				TablePlot plot = OpenTablePlot(application, "Category", "Value");
				DataTable table = plot.Data.DataTableReference;
				Assert.Equal(new[] { "Category\tValue" }, ExportToTextFile(plot, true));

				application.Document.Transactions.ExecuteTransaction(() =>
					plot.Data.MarkingReference.SetSelection(new RowSelection(table.RowCount, new[] { 1, 3 }), table));
				Assert.Equal(new[] { "Category\tValue", "B\t2", "C\t4" }, ExportToTextFile(plot, true));
			});
		}

		/// <summary>
		/// The licence stays in force: the application runs with a licence answer that grants
		/// nothing, so no data writer is offered and the visual's own export refuses.
		/// </summary>
		[Fact]
		public void TablePlot_ExportData_WithoutTheExportLicence_IsRefused()
		{
			AnalysisHost.Run(application =>
			{
				TablePlot plot = OpenTablePlot(application, "Category", "Value");
				var registry = application.GetService<LicensedDataWriterRegistry>();
				Assert.Empty(registry.GetOrderDataWriters());
				Assert.Null(registry.CreateDataWriter(DataWriterTypeIdentifiers.SpreadsheetUtf8DataWriter));
				Assert.Throws<NotSupportedException>(() =>
					plot.ExportData(DataWriterTypeIdentifiers.SpreadsheetUtf8DataWriter, new MemoryStream()));
			});
		}
	}
}
