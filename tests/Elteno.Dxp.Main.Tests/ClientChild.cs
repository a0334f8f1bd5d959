using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Main.Tests
{
	/// <summary>
	/// Run in a child process by ClientJobsTests: starts the client as the starter
	/// does (the loader's Program, which signs in and calls StartMain) and, once its main window is
	/// up, runs on its application the jobs a user runs through the main window's menus, behind the
	/// licence checks (the licence answer grants nothing): opens a CSV file as a data source, adds a
	/// bar chart, filters, marks, adds a calculated column (and a malformed one), saves the analysis
	/// and opens the file again, exports the table's rows to a text file and its page to a PDF and
	/// to HTML, a bar chart page to a PDF and to a PowerPoint .pptx and the bar chart to a PNG, runs
	/// Line Similarity and K-means on a line chart, works in the Information Designer and opens the information link it saved as data, then opens the
	/// same rows from an .xlsx workbook. Each job prints one line, "job: result" or "job: error: message", then the main
	/// window is closed, which ends the start.
	/// </summary>
	internal static partial class ClientChild
	{
		[STAThread]
		private static int Main(string[] args)
		{
			string csv = args[0], folder = args[1];
			Form mainForm = null;
			int ticks = 0;
			var watcher = new System.Windows.Forms.Timer { Interval = 500 };
			watcher.Tick += delegate
			{
				if (++ticks > 360)
				{
					Console.WriteLine("timed out");
					watcher.Stop();
					Environment.Exit(2);
				}
				foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
				{
					string type = form.GetType().FullName;
					if (type == "Elteno.Dxp.Forms.MainForm" && form.Visible && mainForm == null)
					{
						mainForm = form;
						watcher.Stop();
						form.BeginInvoke((Action)(() =>
						{
							RunJobs(form, csv, folder);
							Console.Out.Flush();
							form.Close();
						}));
					}
				}
			};
			watcher.Start();
			// The connect prompt shows on the splash's thread while this one waits in the loader: a
			// thread of its own answers it there (the user trusts the stand-in on 127.0.0.1).
			new System.Threading.Thread(() =>
			{
				while (true)
				{
					System.Threading.Thread.Sleep(300);
					Form confirm;
					try
					{
						confirm = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.GetType().FullName == "Elteno.Dxp.Loader.ConfirmUnknownServerDialog" && f.Visible);
					}
					catch (InvalidOperationException)
					{
						// A form opened or closed while the forms were read: the next look finds it.
						continue;
					}
					if (confirm == null)
						continue;
					confirm.Invoke((Action)(() => confirm.DialogResult = DialogResult.Yes));
					return;
				}
			}) { IsBackground = true }.Start();

			Type program = Assembly.Load("Elteno.Dxp.Loader").GetType("Elteno.Dxp.Loader.Program", true);
			Activator.CreateInstance(program, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { args.Skip(2).ToArray(), null, new Version(2, 7, 0, 0), true, new List<string> { AppDomain.CurrentDomain.BaseDirectory }, null, null }, null);
			Console.WriteLine("closed");
			Console.Out.Flush();
			return mainForm == null ? 1 : 0;
		}

		private static void Job(string name, Func<string> job)
		{
			string result;
			try
			{
				result = job();
			}
			catch (Exception e)
			{
				result = "error: " + e.GetType().Name + ": " + e.Message.Replace('\n', ' ') + " @ " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
			}
			Console.WriteLine(name + ": " + result);
			Console.Out.Flush();
		}

		private static string Values(IDataColumn column)
		{
			DataValueCollection values = column.RowValues;
			return string.Join(",", Enumerable.Range(0, values.Count).Select(i => values.GetValue(i).HasValidValue ? Convert.ToString(values.GetValue(i).ValidValue, System.Globalization.CultureInfo.InvariantCulture) : ""));
		}

		private static void RunJobs(Form form, string csv, string folder)
		{
			var application = (AnalysisApplication)form.GetType().GetProperty("AnalysisApplication").GetValue(form, null);
			var view = (AnalysisView)form.GetType().GetProperty("AnalysisView").GetValue(form, null);
			using (AnalysisView.BeginUse(view))
			{
				Document document = null;
				DataTable table = null;
				BarChart bar = null;
				Job("open", () =>
				{
					if (!application.Open(new TextFileDataSource(File.OpenRead(csv))))
						return "not opened";
					document = application.Document;
					table = document.Data.Tables.Single();
					return table.RowCount + " rows, columns " + string.Join(",", table.Columns.Select(c => c.Name));
				});
				if (table == null)
					return;
				Job("bar chart", () =>
				{
					document.Transactions.ExecuteTransaction(() =>
					{
						// A new page takes the document's filtering scheme, as the page menu's new page does.
						Page page = document.Pages.AddNew("Bars");
						page.AutoConfigure(null);
						bar = page.Visuals.AddNew<BarChart>();
						bar.Data.DataTableReference = table;
						bar.XAxis.Expression = "<[Category]>";
						bar.YAxis.Expression = "Sum([Sales])";
					});
					bar.PlotDataModel.EvaluateViews();
					DataView2 plot = bar.PlotDataModel.View;
					return Values(plot.GetColumn("X_Level0")) + " = " + Values(plot.GetColumn("Y"));
				});
				Job("filter", () =>
				{
					FilteringScheme scheme = document.FilteringSchemes.DefaultFilteringSchemeReference;
					RangeFilter range = null;
					document.Transactions.ExecuteTransaction(() =>
						range = scheme[table].AddNewFilter(FilterTypeIdentifiers.RangeFilter, table.Columns["Sales"]).As<RangeFilter>());
					document.Transactions.ExecuteTransaction(() => range.ValueRange = new ValueRange(20, 40));
					string rows = string.Join(",", scheme.FilteringSelectionReference.GetSelection(table).AsIndexSet());
					document.Transactions.ExecuteTransaction(() => scheme[table].ResetAllFilters());
					return "rows " + rows;
				});
				Job("mark", () =>
				{
					DataMarkingSelection marking = document.Data.Markings.DefaultMarkingReference;
					document.Transactions.ExecuteTransaction(() => marking.SetSelection(new RowSelection(table.RowCount, new[] { 1, 3 }), table));
					return "rows " + string.Join(",", marking.GetSelection(table).AsIndexSet());
				});
				Job("calculated column", () =>
				{
					DataColumn doubled = null;
					document.Transactions.ExecuteTransaction(() => doubled = table.Columns.AddCalculatedColumn("Doubled", "[Sales] * 2"));
					return Values(doubled);
				});
				Job("malformed column", () =>
				{
					document.Transactions.ExecuteTransaction(() => table.Columns.AddCalculatedColumn("Broken", "[Sales] *"));
					return "added";
				});
				string saved = Path.Combine(folder, "sales.dxp");
				Job("save and open", () =>
				{
					LibraryPreviews.SetPreviewDocumentProperties(document, LibraryPreviews.Mode.NotAllowed, null);
					document.Data.SaveSettings = new DataSaveSettings(document.Data, document.Data.SaveSettings);
					foreach (DataTableSaveSettings settings in document.Data.SaveSettings.DataTableSettings)
						settings.UseLinkedData = false;
					application.SaveAs(saved, new DocumentSaveSettings());
					// Behind the licence check of opening a file: from the .dxp reader on, as
					// RichAnalysisApplication.Open reads the file once that check passes.
					PersistenceManager persistence = application.GetService<UserLevelPersistenceManager>().GlobalPersistenceManager;
					using (IDocumentFile file = new DxpDocumentFileReader(persistence).Open(new LocalFileHandle(saved)))
					{
						ApplicationThread.ApplicationThreadOfCurrentThread.ExecutePromptingOperation("Open", saved,
							() => application.OpenDocumentFile(file, new DocumentLocation(DocumentLocationType.FilePath, saved), new DocumentOpenSettings()));
					}
					document = application.Document;
					table = document.Data.Tables.Single();
					bar = document.Pages.Single(p => p.Title == "Bars").Visuals.Single().As<BarChart>();
					return document.Pages.Count + " page, " + bar.YAxis.Expression + ", " + table.RowCount + " rows, Doubled " + Values(table.Columns["Doubled"]);
				});
				Job("export text", () =>
				{
					TablePlot plot = null;
					document.Transactions.ExecuteTransaction(() =>
					{
						Page page = document.Pages.AddNew("Rows");
						page.AutoConfigure(null);
						plot = page.Visuals.AddNew<TablePlot>();
						plot.Data.DataTableReference = table;
						plot.AutoConfigure();
					});
					string text = Path.Combine(folder, "rows.txt");
					ExportHandler.ExportTablePlotToDisk(new SpreadsheetUtf8DataWriterFactory(), plot,
						plot.TableColumns.Select(c => c.Name).ToList(), false, text, (rows, maxRows, columns, maxColumns) => { });
					return string.Join("|", File.ReadAllLines(text));
				});
				Job("export pdf", () =>
				{
					// The active page, the table of the text export.
					document.Transactions.ExecuteTransaction(() => document.ActivePageReference = document.Pages.Single(p => p.Title == "Rows"));
					string pdf = Path.Combine(folder, "sales.pdf");
#pragma warning disable CS0618 // the export the main window's File > Export > PDF runs
					document.Export(new PdfExportSettings { Scope = ExportScope.ActivePage }, pdf);
#pragma warning restore CS0618
					return new FileInfo(pdf).Length + " bytes";
				});
				ExportHtml(application, folder);
				ExportChartPage(document, table, folder);
				ExportPowerPoint(application, folder);
				ExportImage(bar, folder);
				KMeans(application);
				InformationDesigner(form, application);
				Job("open xlsx", () =>
				{
					if (!application.Open(new Excel2FileDataSource(Path.ChangeExtension(csv, ".xlsx"))))
						return "not opened";
					DataTable workbook = application.Document.Data.Tables.Single();
					return workbook.RowCount + " rows, columns " + string.Join(",", workbook.Columns.Select(c => c.Name)) + ", Sales " + Values(workbook.Columns["Sales"]);
				});
			}
		}
	}
}
