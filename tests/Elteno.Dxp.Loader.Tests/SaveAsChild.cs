using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Loader.Tests
{
	/// <summary>
	/// Run in a child process by the Save As test: starts the client as the starter does and, once
	/// its main window is up, opens a data file behind the open-file licence check (as a data
	/// source), then clicks the main window's File &gt; Save As as its web page does: a POST of
	/// <c>MenuItemClicked</c> to <c>/AjaxService.asmx/Modify</c> on the application web view, whose
	/// address is the one the main window hands its browser. It answers the dialogs as a user would
	/// (the data access settings with OK, the save dialog with the file name typed and Save), and
	/// prints "saved: " and the file's size once it is written, then closes the main window.
	/// </summary>
	internal static class SaveAsChild
	{
		internal static int Run(string dataFile, string target, string[] commandLine)
		{
			Type configurator = Type.GetType("log4net.Config.BasicConfigurator, log4net", true);
			configurator.GetMethod("Configure", Type.EmptyTypes).Invoke(null, null);
			Form mainForm = null;
			int ticks = 0;
			var answered = new HashSet<Form>();
			var watcher = new System.Windows.Forms.Timer { Interval = 500 };
			watcher.Tick += delegate
			{
				if (++ticks > 240)
				{
					Console.WriteLine("timed out");
					watcher.Stop();
					mainForm?.Close();
					return;
				}
				foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
				{
					string type = form.GetType().FullName;
					if (type == StarterChild.MainFormTypeName && form.Visible && mainForm == null)
					{
						mainForm = form;
						OpenAndClickSaveAs(form, dataFile);
					}
					else if (type.EndsWith("DataAccessSettingsDialog", StringComparison.Ordinal) && form.Visible && answered.Add(form))
					{
						Console.WriteLine("dialog: data access settings -> OK");
						form.BeginInvoke((Action)(() => form.DialogResult = DialogResult.OK));
					}
					else if (type == "System.Windows.Forms.CommonDialog+DialogForm" && form.Visible && answered.Add(form))
					{
						// The save dialog: the file name typed into its name box, then Save.
						Console.WriteLine("dialog: " + form.Text + " -> " + target);
						Control name = All(form).OfType<ComboBox>().Last(c => c.DropDownStyle == ComboBoxStyle.DropDown);
						name.Text = target;
						form.BeginInvoke((Action)(() => ((IButtonControl)form.AcceptButton).PerformClick()));
					}
				}
				if (mainForm != null && File.Exists(target) && new FileInfo(target).Length > 0 && !System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f != mainForm && f.Visible))
				{
					Thread.Sleep(500);
					Console.WriteLine("saved: " + new FileInfo(target).Length);
					watcher.Stop();
					Reopen(mainForm, target);
					Console.Out.Flush();
					mainForm.Close();
				}
			};
			watcher.Start();
			StarterChild.TrustTheServerWhenAsked();

			Type program = typeof(LoginResult).Assembly.GetType("Elteno.Dxp.Loader.Program", true);
			Activator.CreateInstance(program, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { commandLine, null, new Version(2, 7, 0, 0), true, new List<string> { AppDomain.CurrentDomain.BaseDirectory }, null, null }, null);
			watcher.Stop();
			Console.WriteLine("closed");
			Console.Out.Flush();
			return 0;
		}

		/// <summary>
		/// Opens <paramref name="dataFile"/> in the main window's application and sends the Save As
		/// menu item from another thread, as the page does.
		/// </summary>
		private static void OpenAndClickSaveAs(Form mainForm, string dataFile)
		{
			var application = (AnalysisApplication)mainForm.GetType().GetProperty("AnalysisApplication").GetValue(mainForm, null);
			var view = (AnalysisView)mainForm.GetType().GetProperty("AnalysisView").GetValue(mainForm, null);
			// Opened in the main window's analysis view, as its own open actions run.
			using (AnalysisView.BeginUse(view))
			{
				if (!application.Open(new TextFileDataSource(File.OpenRead(dataFile))))
				{
					Console.WriteLine("not opened");
					return;
				}
			}
			Console.WriteLine("opened: " + application.Document.Data.Tables.Single().RowCount + " rows");
			object browser = mainForm.GetType().GetMethod("GetCurrentBrowser").Invoke(mainForm, null);
			var address = new Uri((string)browser.GetType().GetProperty("Url").GetValue(browser, null));
			string viewId = address.Query.Substring(address.Query.IndexOf("view=", StringComparison.Ordinal) + 5);
			Console.WriteLine("web view: " + address.GetLeftPart(UriPartial.Authority));
			new Thread(() =>
			{
				using (var client = new WebClient())
				{
					client.Headers[HttpRequestHeader.ContentType] = "application/json";
					client.UploadString(new Uri(address, "/AjaxService.asmx/Modify"),
						"{\"viewId\":\"" + viewId + "\",\"method\":\"MenuItemClicked\",\"args\":\"{\\\"id\\\":\\\"Elteno.SaveAsFile\\\"}\"}");
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Opens the saved file again in the main window's application, just behind the licence
		/// check of opening a file (the .dxp reader is offered only when the open-file licence is
		/// granted; from the reader on, the file is read as the application's Open does), and prints
		/// its table's columns.
		/// </summary>
		private static void Reopen(Form mainForm, string file)
		{
			var application = (AnalysisApplication)mainForm.GetType().GetProperty("AnalysisApplication").GetValue(mainForm, null);
			var view = (AnalysisView)mainForm.GetType().GetProperty("AnalysisView").GetValue(mainForm, null);
			using (AnalysisView.BeginUse(view))
			{
				PersistenceManager persistence = application.GetService<UserLevelPersistenceManager>().GlobalPersistenceManager;
				using (IDocumentFile documentFile = new DxpDocumentFileReader(persistence).Open(new LocalFileHandle(file)))
				{
					ApplicationThread.ApplicationThreadOfCurrentThread.ExecutePromptingOperation("Open", file,
						() => application.OpenDocumentFile(documentFile, new DocumentLocation(DocumentLocationType.FilePath, file), new DocumentOpenSettings()));
				}
				DataTable table = application.Document.Data.Tables.Single();
				foreach (DataColumn column in table.Columns)
				{
					DataValueCollection values = column.RowValues;
					Console.WriteLine("reopened " + column.Name + ": " + string.Join(",", Enumerable.Range(0, values.Count).Select(i => values.GetValue(i).ValidValue)));
				}
			}
		}

		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in All(child))
					yield return grandChild;
			}
		}
	}
}
