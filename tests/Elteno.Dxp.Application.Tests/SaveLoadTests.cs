using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Cxx.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A document saved to a file through the application's own save: the document goes into a zip
	/// archive, and the data engine adds its table to it, which the engine reads back as the
	/// document's loading does. Opening the file asks for the licence to open files, which the
	/// licence answer here does not grant.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class SaveLoadTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		private static object[] Values(DataValueCollection values)
		{
			return Enumerable.Range(0, values.Count).Select(i => values.GetValue(i).HasValidValue ? values.GetValue(i).ValidValue : null).ToArray();
		}

		/// <summary>
		/// Opens the sales table, adds the page "Bars" with a bar chart of it, saves the document
		/// with <paramref name="save"/> and closes it; returns the table's engine columns. With
		/// <paramref name="embedded"/> the table is saved as embedded data (the save dialog's choice),
		/// else by its default settings (linked, each source keeping its own caching).
		/// </summary>
		internal static CxxDataColumn[] SaveSales(AnalysisApplication application, Action save, bool embedded = false)
		{
			Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
			Document document = application.Document;
			DataTable table = document.Data.Tables.Single();
			document.Transactions.ExecuteTransaction(() =>
			{
				BarChart bar = document.Pages.AddNew("Bars").Visuals.AddNew<BarChart>();
				bar.Title = "Sales by category";
				bar.Data.DataTableReference = table;
				bar.XAxis.Expression = "<[Category]>";
				bar.YAxis.Expression = "Sum([Value])";
				// The preview of a page is rendered by the Forms part; this build saves without one.
				LibraryPreviews.SetPreviewDocumentProperties(document, LibraryPreviews.Mode.NotAllowed, null);
			});
			CxxDataColumn[] columns = table.Columns.Select(DataColumn.GetImplementationColumn).ToArray();
			if (embedded)
			{
				document.Data.SaveSettings = new DataSaveSettings(document.Data, document.Data.SaveSettings);
				foreach (DataTableSaveSettings settings in document.Data.SaveSettings.DataTableSettings)
					settings.UseLinkedData = false;
			}

			save();
			Assert.True(application.Close());
			return columns;
		}

		/// <summary>
		/// The saved file loads back into the running application's document: its page, the bar
		/// chart with its axes and the table's rows.
		/// </summary>
		[Fact]
		public void SavedDocument_LoadsBackBehindTheLicenceCheck()
		{
			string file = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Path.GetRandomFileName() + ".dxp");
			try
			{
				AnalysisHost.Run(application =>
				{
					// Saved embedded: a table saved linked asks for the licence to open linked data
					// (DataTable.ValidateOpenLinkedDataLicense), which stays refused here.
					SaveSales(application, () => application.SaveAs(file, new DocumentSaveSettings()), embedded: true);

					// Starts behind the licence check of opening a file: PersistenceManager offers the
					// .dxp reader only when DxpDocumentFileReader.IsLicensed grants
					// LicensedFeatures.OpenFile, which the licence answer here does not. From the
					// reader on, the file is read as RichAnalysisApplication.Open does once it passes.
					PersistenceManager persistence = application.GetService<UserLevelPersistenceManager>().GlobalPersistenceManager;
					using (IDocumentFile documentFile = new DxpDocumentFileReader(persistence).Open(new LocalFileHandle(file)))
					{
						ApplicationThread.ApplicationThreadOfCurrentThread.ExecutePromptingOperation("Open", file,
							() => application.OpenDocumentFile(documentFile, new DocumentLocation(DocumentLocationType.FilePath, file), new DocumentOpenSettings()));
					}

					AssertSales(application.Document);
				});
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// The document that <see cref="SaveSales"/> saved, as it loads back: its page, the bar chart
		/// with its axes and the table's rows.
		/// </summary>
		internal static void AssertSales(Document document)
		{
			Page page = document.Pages.Single(p => p.Title == "Bars");
			BarChart bar = page.Visuals.Single().As<BarChart>();
			Assert.Equal("Sales by category", bar.Title);
			Assert.Equal("<[Category]>", bar.XAxis.Expression);
			Assert.Equal("Sum([Value])", bar.YAxis.Expression);
			DataTable table = document.Data.Tables.Single();
			Assert.Same(table, bar.Data.DataTableReference);
			Assert.Equal(new object[] { "A", "B", "A", "C", "B" }, Values(table.Columns["Category"].RowValues));
			Assert.Equal(new object[] { 1, 2, 3, 4, 5 }, Values(table.Columns["Value"].RowValues));
		}

		/// <summary>
		/// The saved file holds the page and its bar chart with its axes, and the table's rows, which
		/// the engine reads back from the file; without the licence to
		/// open files the file is not opened.
		/// </summary>
		[Fact]
		public void SavedDocument_KeepsItsPageVisualAndRows()
		{
			string file = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Path.GetRandomFileName() + ".dxp");
			try
			{
				AnalysisHost.Run(application =>
				{
					CxxDataColumn[] columns = SaveSales(application, () => application.SaveAs(file, new DocumentSaveSettings()));

					string tableEntry;
					using (var archive = new ZipArchive(File.OpenRead(file)))
					{
						string xml = new StreamReader(archive.GetEntry("AnalysisDocument.xml").Open()).ReadToEnd();
						Assert.Contains("Bars", xml);
						Assert.Contains("Sales by category", xml);
						Assert.Contains("Sum([Value])", xml);
						tableEntry = archive.Entries.Single(e => e.FullName.StartsWith("DataTables/")).FullName;
					}

					// The engine forgets the table, as a new session would not know it, and reads it
					// from the file under the same ids.
					CxxSession session = columns[0].CxxSession;
					foreach (CxxDataColumn column in columns)
					{
						while (NativeMethods.Instance.ColumnManagerColumnExists(session.Handle, column.Id))
							NativeMethods.Instance.ColumnManagerRemoveColumn(session.Handle, column.Id.LowLevelRepresentation);
					}
					while (NativeMethods.Instance.ColumnManagerRemoveTable(session.Handle, tableEntry.Substring("DataTables/".Length))) { }
					CxxTableId loaded = session.ColumnManager.ReadTableFromZip(file, CxxReadTableSettings.Default, tableEntry, null, new HashSet<CxxColumnId>());
					var values = columns.Select(c => Values(CxxDataColumn.Create(session, c.GlobalMethodRegistry, c.Properties, c.Id, loaded, c.Name, c.ColumnOrigin).RowValues)).ToArray();
					Assert.Equal(new object[] { "A", "B", "A", "C", "B" }, values[0]);
					Assert.Equal(new object[] { 1, 2, 3, 4, 5 }, values[1]);

					var refused = Assert.Throws<FileLoadException>(() => application.Open(file));
					Assert.Contains("licensed", refused.Message);
				});
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
