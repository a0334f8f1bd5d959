using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Loader;
using Elteno.Dxp.Services;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Data functions as Tools > Register Data Functions makes them, from the model the
	/// form creates for the chosen type (named "Untitled") with the name typed into the form as its
	/// display name: saved as to the library of the server stand-in and loaded back as Open and the
	/// Insert list load them, and exported to and imported from a script function definition file.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class DataFunctionLibraryTests : IClassFixture<LibraryTests.HttpClients>
	{
		private static FunctionDefinitionModel RegisterFormModel(AnalysisApplication application, string name, string script)
		{
			Assert.True(application.GetService<FunctionExecutorRegistry>().TryCreateFunctionDefinitionModel(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor, application.ImportContext, out FunctionDefinitionModel model));
			model.DisplayName = name;
			model.Settings[DataFunctionConstants.ScriptKey] = script;
			return model;
		}

		/// <summary>
		/// A function saved as into the library's root loads back from its item with its name and
		/// script (the library hands the content over as a downloaded file).
		/// </summary>
		[Fact]
		public void DataFunctionSavedAsToTheLibrary_LoadsBackWithItsNameAndScript()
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
					RegisterFormModel(application, "sumfx", "out <- x + 1").Build().SaveAs(root, new string[0], library, out DataFunctionDefinition saved);

					Assert.True(library.TryGetItem("/sumfx", LibraryItemType.DataFunction, out LibraryItem item));
					DataFunctionDefinition loaded = DataFunctionDefinition.Load(item, library);
					Assert.Equal("sumfx", loaded.DisplayName);
					Assert.Equal("out <- x + 1", loaded.Settings[DataFunctionConstants.ScriptKey]);
					Assert.Equal(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor, loaded.ServiceType);
					Assert.Equal(saved.LibraryIdentifier, loaded.LibraryIdentifier);
				}, connectivity: ConnectivityService.CreateMonitoredService(login.Server, principal, login));
			}
		}

		/// <summary>
		/// Export... writes the name typed into the form into the file, and Import... reads it back
		/// as the function's name.
		/// </summary>
		[Fact]
		public void DataFunctionExportedToAFile_CarriesTheNameTypedAndImportsWithIt()
		{
			AnalysisHost.Run(application =>
			{
				using (var file = new MemoryStream())
				{
					RegisterFormModel(application, "twice", "out <- x * 2").Build().SaveScriptFile(file);
					file.Position = 0;
					Assert.Equal("twice", XDocument.Load(file).Root.Element("Name").Value);
					file.Position = 0;
					DataFunctionDefinition imported = DataFunctionDefinition.LoadScriptFile(file);
					Assert.Equal("twice", imported.DisplayName);
					Assert.Equal("out <- x * 2", imported.Settings[DataFunctionConstants.ScriptKey]);
				}
			});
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
