using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Loader;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The library of the server stand-in, through the application's own library code, signed in
	/// as the loader signs in (its HTTP clients, its login, a monitored connectivity). The licence
	/// answer grants nothing; saving to and opening from the library run from behind the licence
	/// checks of the commands that call them.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class LibraryTests : IClassFixture<LibraryTests.HttpClients>
	{
		/// <summary>
		/// The process's HTTP clients, created once as the loader creates them. The server availability
		/// monitor of a monitored connectivity listens to network changes for as long as the program
		/// runs; here each test's application disposes it while the process goes on. Mono's network
		/// change listener then closes its netlink socket's descriptor natively but leaves the socket's
		/// handle to the finalizer, which closes the number again once a file or socket has reused it
		/// (LinuxNetworkChange.MaybeCloseSocket). A listener held for the whole process keeps that
		/// socket open, as in the program, so the monitor's unsubscribing never closes it.
		/// </summary>
		public sealed class HttpClients : IDisposable
		{
			private static bool created;

			public HttpClients()
			{
				// Made once a process (a second Create throws), by the first class that uses them.
				if (!created)
					ProgramLoader.CreateHttpClients();
				created = true;
				// Each class signs in anew, and its library manager loads the item types again as the program's one login
				// does, on the application thread before the application's own threads call the library: a client's first
				// channel is opened by one thread at a time (Mono's ClientBase opens it unguarded).
				typeof(InternalLibraryItemType).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
				NetworkChange.NetworkAvailabilityChanged += KeepNetworkChangeListening;
			}

			private static void KeepNetworkChangeListening(object sender, NetworkAvailabilityEventArgs e) { }

			public void Dispose() => EltenoHttpClient.DisposeGlobalResources();
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// An analysis saved into a new library folder is listed in it and found by its title, and
		/// opens again with its page, chart and rows; once deleted, opening it gives the library's
		/// "does not exist" error.
		/// </summary>
		[Fact]
		public void AnalysisSavedToALibraryFolder_IsListedAndOpensAgainWithItsData()
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				LoginInfo login = LoginInfo.CreateAndDownloadManifest(server.Address);
				login.Identity = new SerializableIdentity("analyst", null, "s3cret", AuthenticationScheme.Basic);
				LoginResult result = ProgramLoader.Login(login, out EltenoPrincipal principal, out LoginError error);
				Assert.True(result == LoginResult.Login, error?.Exception?.ToString());
				Thread.CurrentPrincipal = principal;

				AnalysisHost.Run(application =>
				{
					LibraryManager library = application.GetService<LibraryManager>();
					Assert.True(library.TryGetItem("/", LibraryItemType.Folder, out LibraryItem root));
					LibraryItem folder = library.CreateFolder(root, "Sales", new LibraryItemMetadataSettings());
					Assert.Equal("/Sales", folder.Path);

					// Saved embedded: linked data asks for the licence to open linked data.
					LibraryItem saved = null;
					SaveLoadTests.SaveSales(application, () => saved = application.SaveAs(folder, "Sales by category", new LibraryItemMetadataSettings(), new DocumentSaveSettings()), embedded: true);

					LibraryItem listed = Assert.Single(library.GetFolderItems(folder, new[] { LibraryItemType.Analysis }));
					Assert.Equal(saved.Id, listed.Id);
					Assert.Equal("Sales by category", listed.Title);
					Assert.Equal(saved.Id, Assert.Single(library.Search("title:\"Sales by category\"")).Id);
					Assert.True(library.TryGetItem("/Sales/Sales by category", LibraryItemType.Analysis, out LibraryItem byPath));
					Assert.Equal(saved.Id, byPath.Id);

					application.Open(listed, new DocumentOpenSettings());
					SaveLoadTests.AssertSales(application.Document);
					Assert.True(application.Close());

					library.Delete(listed);
					Assert.Empty(library.GetFolderItems(folder, new[] { LibraryItemType.Analysis }));
					var missing = Assert.Throws<LibraryException>(() => application.Open(listed, new DocumentOpenSettings()));
					Assert.Equal(LibraryExceptionFaultCode.EntryDoesNotExist, missing.FaultCode);
				}, connectivity: ConnectivityService.CreateMonitoredService(login.Server, principal, login));
			}
		}
	}
}
