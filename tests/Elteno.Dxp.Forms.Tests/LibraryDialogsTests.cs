using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.Preferences;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The library's save and open dialogs on the library of the server stand-in, signed in as the
	/// loader signs in; the licence answer grants nothing, so the run begins behind the licence
	/// checks of the commands that show the dialogs.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class LibraryDialogsTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n";

		private const BindingFlags AnyAccess = BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>The server's client, whose classes the loader signs in with (internal to it).</summary>
		private static readonly Assembly Services = Assembly.Load("Elteno.Dxp.Services");

		private static object Call(string type, string method, params object[] args)
		{
			return Services.GetType(type, true).GetMethod(method, AnyAccess | BindingFlags.Static).Invoke(null, args);
		}

		private static object Create(string type, params object[] args)
		{
			return Activator.CreateInstance(Services.GetType(type, true), AnyAccess | BindingFlags.Instance, null, args, null);
		}

		/// <summary>
		/// Signs in as the loader's ProgramLoader does (its HTTP clients on one settings object, the
		/// server registered, the user's login) and gives the connectivity of that server.
		/// </summary>
		private static ConnectivityService SignIn(Uri server, string user, string password)
		{
			object settings = Create("Elteno.Dxp.Services.Http.HttpSettings", Enum.Parse(Services.GetType("Elteno.Dxp.Services.Http.EltenoHttpClient+ClientType", true), "Professional"));
			Call("Elteno.Dxp.Services.Http.EltenoHttpClient", "Create", settings);
			Call("Elteno.Dxp.Services.Http.HttpClient", "Create", settings);
			LoginInfo login = LoginInfo.CreateAndDownloadManifest(server);
			typeof(LoginInfo).GetProperty("Identity").SetValue(login, Create("Elteno.Dxp.Services.SerializableIdentity", user, null, password,
				Enum.Parse(Services.GetType("Elteno.Dxp.Services.AuthenticationScheme", true), "Basic")));
			Call("Elteno.Dxp.Services.Servers", "AddServer", login.Server, true);
			Thread.CurrentPrincipal = (System.Security.Principal.IPrincipal)typeof(LoginInfo).GetMethod("Login").Invoke(login, null);
			return ConnectivityService.CreateUnMonitoredService(login.Server);
		}

		/// <summary>The list of recently used items, which the Forms part registers and FileUserActions adds an opened analysis to.</summary>
		private sealed class RecentlyUsed : Elteno.Dxp.Application.Extension.AddIn
		{
			protected override void RegisterGlobalServices(ServiceRegistrar registrar) => registrar.Register<MRUListService>(new FormsMRUListService());

			protected override void OnGlobalServicesRegistered(ServiceProvider serviceProvider)
			{
				FormsMRUListService.RegisterPreference(serviceProvider.GetService<PreferenceRegistrationService>());
				// The data dialogs' views, the library's open dialog among them, as the Forms part registers them.
				Elteno.Dxp.Forms.Data.DataFormsServiceRegistryExtensions.UseGlobalServices(serviceProvider);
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

		private static T Named<T>(Form dialog, string name) where T : Control => All(dialog).OfType<T>().Single(c => c.Name == name);

		/// <summary>The explorer's list: its columns, then the rows it shows.</summary>
		private static string Listed(Form dialog)
		{
			ListView list = Named<ListView>(dialog, "contentListView");
			return string.Join("|", list.Columns.Cast<ColumnHeader>().Select(c => c.Text)) + ": " + string.Join(", ", list.Items.Cast<ListViewItem>().Select(i => i.Text));
		}

		/// <summary>Selects the explorer's row <paramref name="text"/>, and activates it as a double-click does when <paramref name="activate"/>.</summary>
		private static void Choose(Form dialog, string text, bool activate)
		{
			ListView list = Named<ListView>(dialog, "contentListView");
			ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => i.Text == text);
			item.Selected = true;
			item.Focused = true;
			if (activate)
				typeof(ListView).GetMethod("OnItemActivate", AnyAccess | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Shows <paramref name="dialog"/> modally and takes a step on each tick of a timer (a click
		/// is made after the tick returns, as a timer does not tick again while its own handler
		/// runs); a step that fails is noted, and the dialog left open after the last step is closed.
		/// </summary>
		private static DialogResult Show(Form dialog, List<string> notes, params Action[] steps)
		{
			using (var timer = new System.Windows.Forms.Timer { Interval = 400 })
			{
				int tick = 0;
				timer.Tick += delegate
				{
					try
					{
						if (tick < steps.Length)
							steps[tick++]();
						else
						{
							timer.Stop();
							dialog.Close();
						}
					}
					catch (Exception e)
					{
						notes.Add("error: " + e.GetBaseException().Message);
						timer.Stop();
						dialog.Close();
					}
				};
				timer.Start();
				return dialog.ShowDialog();
			}
		}

		private static string OnOff(Control control) => control.Enabled ? "on" : "off";

		/// <summary>
		/// The save dialog opens on the library's root, refuses an empty name, and saves the open
		/// analysis into the folder opened with a double-click under the name typed. The open dialog,
		/// shown as File > Open From > Library shows it, opens on the root, lists the analysis in that
		/// folder and hands it back on Open, and the analysis opens with its data; opened again, the
		/// dialog starts in that folder.
		/// </summary>
		[Fact]
		public void AnalysisSavedThroughTheSaveDialog_IsListedByTheOpenDialogAndOpens()
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				var prompts = new AnalysisHost.Prompts();
				var notes = new List<string>();
				try
				{
					AnalysisHost.Run(application =>
					{
						Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
						Document document = application.Document;
						// Saved with its data and no preview (the main window renders one of the page).
						document.Data.SaveSettings = new DataSaveSettings(document.Data, document.Data.SaveSettings);
						foreach (DataTableSaveSettings settings in document.Data.SaveSettings.DataTableSettings)
							settings.UseLinkedData = false;
						var library = application.GetService<InternalLibraryManager>();
						library.Save(LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder), library.GetRoot().Id, "Sales", string.Empty), LibraryEntry.Fields.None);

						LibraryEntry entry;
						using (var dialog = new SaveLibraryEntryDialog(application, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Analysis), string.Empty))
						{
							Button save = Named<Button>(dialog, "SaveButton");
							Assert.Equal(DialogResult.OK, Show(dialog, notes,
								() => { notes.Add("save dialog " + Listed(dialog) + "; save " + OnOff(save)); Choose(dialog, "Sales", true); },
								() => { notes.Add("in Sales " + Listed(dialog)); Named<TextBox>(dialog, "NameTextBox").Text = "Sales by category"; notes.Add("named: save " + OnOff(save)); },
								() => dialog.BeginInvoke((Action)save.PerformClick)));
							entry = dialog.SelectedLibraryEntry;
						}
						application.SaveAs(entry, new LibraryItemMetadataSettings(), new DocumentSaveSettings());
						Assert.True(application.Close());

						// The prompt's dialog, made for its model by the view registry and shown modally, as the Forms part's prompt service shows it.
						List<Func<Form, Action>> openSteps = null;
						prompts.Answer = model =>
						{
							using (Form dialog = application.GetService<ViewRegistry>().CreatePromptView(model, model.GetType()))
							{
								DialogResult result = Show(dialog, notes, openSteps.Select(step => step(dialog)).ToArray());
								notes.Add("closed " + result + ", handed back " + ((LibraryOpenDialogPromptModel)model).NotLoadedDocumentEntry?.Title);
								return result == DialogResult.OK ? PromptResult.Ok : PromptResult.Cancel;
							}
						};
						openSteps = new List<Func<Form, Action>>
						{
							dialog => () => { notes.Add("open dialog " + Listed(dialog)); Choose(dialog, "Sales", true); },
							dialog => () => { notes.Add("in Sales " + Listed(dialog)); Choose(dialog, "Sales by category", false); },
							dialog => () => notes.Add("chosen: open " + OnOff(Named<Button>(dialog, "openButton"))),
							dialog => () => dialog.BeginInvoke((Action)Named<Button>(dialog, "openButton").PerformClick),
						};
						var fileActions = new FileUserActions(application);
						fileActions.OpenFromLibraryWithPrompt(null, false, "test");
						DataTable table = application.Document.Data.Tables.Single();
						notes.Add("opened " + table.Name + ": " + table.RowCount + " rows");

						openSteps = new List<Func<Form, Action>> { dialog => () => notes.Add("again " + Listed(dialog)) };
						fileActions.OpenFromLibraryWithPrompt(null, false, "test");
					}, addIns: new IAddIn[] { new RecentlyUsed() }, connectivity: SignIn(server.Address, "analyst", "s3cret"), prompts: prompts);
				}
				finally
				{
					Call("Elteno.Dxp.Services.Http.EltenoHttpClient", "DisposeGlobalResources");
				}
				Assert.Equal(new[]
				{
					"save dialog Name|Description|Modified|Modified by|Size: Sales; save off",
					"in Sales Name|Description|Modified|Modified by|Size: ..",
					"named: save on",
					"open dialog Name|Description|Modified|Modified by|Size: Sales",
					"in Sales Name|Description|Modified|Modified by|Size: .., Sales by category",
					"chosen: open on",
					"closed OK, handed back Sales by category",
					"opened Data Table: 5 rows",
					"again Name|Description|Modified|Modified by|Size: Sales by category",
					"closed Cancel, handed back ",
				}, notes);
			}
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
	}
}
