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
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Forms.Application.Library;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Login;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The dialogs of the Tools menu that ask the server's user directory (Administration Manager,
	/// Library Administration, Manage Data Connections), made as their menu items make them, on the
	/// server stand-in, signed in as the loader signs in; the licence answer grants nothing, so the
	/// run begins behind the licence checks of the menu items.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class UserDirectoryDialogsTests
	{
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
		/// server registered, the user's login) and gives the connectivity of that server. The HTTP
		/// clients are made once a process, as the loader makes them: another test of this process
		/// may have made them.
		/// </summary>
		private static ConnectivityService SignIn(Uri server, string user, string password)
		{
			if (Services.GetType("Elteno.Dxp.Services.Http.EltenoHttpClient", true).GetField("instance", AnyAccess | BindingFlags.Static).GetValue(null) == null)
			{
				object settings = Create("Elteno.Dxp.Services.Http.HttpSettings", Enum.Parse(Services.GetType("Elteno.Dxp.Services.Http.EltenoHttpClient+ClientType", true), "Professional"));
				Call("Elteno.Dxp.Services.Http.EltenoHttpClient", "Create", settings);
				Call("Elteno.Dxp.Services.Http.HttpClient", "Create", settings);
			}
			LoginInfo login = LoginInfo.CreateAndDownloadManifest(server);
			typeof(LoginInfo).GetProperty("Identity").SetValue(login, Create("Elteno.Dxp.Services.SerializableIdentity", user, null, password,
				Enum.Parse(Services.GetType("Elteno.Dxp.Services.AuthenticationScheme", true), "Basic")));
			Call("Elteno.Dxp.Services.Servers", "AddServer", login.Server, true);
			var principal = (System.Security.Principal.IPrincipal)typeof(LoginInfo).GetMethod("Login").Invoke(login, null);
			Thread.CurrentPrincipal = principal;
			// The application's start searches the library from a task of its own while a test makes
			// its first library call, and Mono's channel factory does not guard its first opening
			// against a second thread: the user's library client is opened here, before the start
			// (as the first start of a process does when it loads the library's types).
			Type library = Services.GetType("Elteno.Dxp.Services.Library.LibraryService", true);
			object service = principal.GetType().GetMethod("GetWebService", Type.EmptyTypes).MakeGenericMethod(library).Invoke(principal, null);
			library.GetMethod("SafeIdToPath").Invoke(service, new object[] { Guid.Empty.ToString() });
			return ConnectivityService.CreateUnMonitoredService(login.Server);
		}

		/// <summary>Runs <paramref name="test"/> in the application signed in to a new stand-in as analyst.</summary>
		private static void OnStandIn(Action<AnalysisApplication> test)
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				try
				{
					AnalysisHost.Run(test, connectivity: SignIn(server.Address, "analyst", "s3cret"));
				}
				finally
				{
					Call("Elteno.Dxp.Services.Http.EltenoHttpClient", "DisposeGlobalResources");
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

		private static T Named<T>(Form dialog, string name) where T : Control => All(dialog).OfType<T>().Single(c => c.Name == name);

		/// <summary>The form's own control <paramref name="name"/> (its property controls have controls of the same names).</summary>
		private static T Own<T>(Form form, string name) => (T)form.GetType().GetField(name, AnyAccess | BindingFlags.Instance).GetValue(form);

		/// <summary>The texts of a tree's nodes, those below a node in brackets after it.</summary>
		private static string Nodes(TreeNodeCollection nodes)
		{
			return string.Join(", ", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? " (" + Nodes(n.Nodes) + ")" : string.Empty)));
		}

		/// <summary>The library explorer's list: its columns, then the rows it shows.</summary>
		private static string Listed(Form dialog)
		{
			ListView list = Named<ListView>(dialog, "contentListView");
			return string.Join("|", list.Columns.Cast<ColumnHeader>().Select(c => c.Text)) + ": " + string.Join(", ", list.Items.Cast<ListViewItem>().Select(i => i.Text));
		}

		/// <summary>
		/// Shows <paramref name="dialog"/> modally and takes a step on each tick of a timer; a step
		/// that fails is noted, and the dialog is closed after the last step.
		/// </summary>
		private static void Show(Form dialog, List<string> notes, params Action[] steps)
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
				dialog.ShowDialog();
			}
		}

		/// <summary>A folder in the stand-in's library, which the library dialogs list.</summary>
		private static void AddFolder(AnalysisApplication application, string title)
		{
			var library = application.GetService<InternalLibraryManager>();
			library.Save(LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder), library.GetRoot().Id, title, string.Empty), LibraryEntry.Fields.None);
		}

		/// <summary>
		/// Tools > Administration Manager: analyst is an administrator, and the manager opens; a
		/// search for * lists analyst, and the Groups tab lists Administrators and Everyone (in
		/// the hierarchical view, where neither has member groups).
		/// </summary>
		[Fact]
		public void AdministrationManager_Opens_ListingTheUserAndTheTwoGroups()
		{
			var notes = new List<string>();
			OnStandIn(application =>
			{
				var handler = new AdministrationHandler(application);
				notes.Add("administrator " + handler.IsAdministrator);
				using (var form = new AdministrationForm(handler))
				{
					Show(form, notes,
						() =>
						{
							Own<TextBox>(form, "searchUserTextBox").Text = "*";
							Own<Button>(form, "searchUserButton").PerformClick();
							notes.Add("users: " + Nodes(Own<TreeView>(form, "userTree").Nodes));
							Own<TabControl>(form, "tabControl").SelectedTab = Own<TabPage>(form, "groupsTabPage");
						},
						() => notes.Add("groups: " + Nodes(Own<TreeView>(form, "groupTree").Nodes)));
				}
			});
			Assert.Equal(new[] { "administrator True", "users: analyst (analyst@EltenoServer)", "groups: Administrators@EltenoServer, Everyone@EltenoServer" }, notes);
		}

		/// <summary>
		/// The Administration Manager's New User refuses an empty name: OK keeps the dialog open and
		/// shows the client's own message beside the name box.
		/// </summary>
		[Fact]
		public void NewUser_WithAnEmptyName_StaysOpenWithTheClientsMessage()
		{
			var notes = new List<string>();
			OnStandIn(application =>
			{
				using (var dialog = new NewUserDialog(new AdministrationHandler(application)))
				{
					Show(dialog, notes,
						() => Own<Button>(dialog, "okButton").PerformClick(),
						() => notes.Add((dialog.Visible ? "open: " : "closed: ") + Own<ErrorProvider>(dialog, "errorProvider").GetError(Own<TextBox>(dialog, "nameTextBox"))));
				}
			});
			Assert.Equal(new[] { "open: Type a name." }, notes);
		}

		/// <summary>A user created through the Administration Manager's connection is found by a search for its name.</summary>
		[Fact]
		public void UserCreatedThroughTheAdministrationManager_IsFoundByASearchForItsName()
		{
			var found = new List<string>();
			OnStandIn(application =>
			{
				var handler = new AdministrationHandler(application);
				handler.CreateUser("bea", "b3a");
				PrincipalSearchResult search = handler.SearchPrincipals(PrincipalType.Users, "bea");
				found.AddRange(handler.GetSearchResult(search.SearchId, 1, 100).Select(p => p.Name));
				handler.DiscardSearchResults(search);
			});
			Assert.Equal(new[] { "bea" }, found);
		}

		/// <summary>Tools > Library Administration opens on the stand-in's library, listing its folder.</summary>
		[Fact]
		public void LibraryAdministration_OpensOnTheLibrary()
		{
			var notes = new List<string>();
			OnStandIn(application =>
			{
				AddFolder(application, "Sales");
				using (var dialog = new LibraryAdminDialog(new UserDirectoryHandler(application), application.GetService<InternalLibraryManager>(), application))
					Show(dialog, notes, () => notes.Add(Listed(dialog)));
			});
			Assert.Equal(new[] { "Name|Description|Modified|Modified by|Created|Created by|Last accessed|Size: Sales" }, notes);
		}

		/// <summary>Tools > Manage Data Connections opens on the stand-in's library, listing its folder.</summary>
		[Fact]
		public void ManageDataConnections_OpensOnTheLibrary()
		{
			var notes = new List<string>();
			OnStandIn(application =>
			{
				AddFolder(application, "Sales");
				using (var dialog = new LibraryStoredDataAccess(new UserDirectoryHandler(application), application.GetService<InternalLibraryManager>(), application))
				{
					dialog.Size = new System.Drawing.Size(dialog.Width, 550);
					Show(dialog, notes, () => notes.Add(Listed(dialog)));
				}
			});
			Assert.Equal(new[] { "Name|Description|Modified|Modified by|Created|Created by|Last accessed|Size: Sales" }, notes);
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
