/*
 * Runs the whole update path against a StandInServer on a free local port. Module 1.0 is installed
 * on disk, and a package of the same module at 2.0 sits in the server's deployment folder. After
 * login, ProgramLoader.DownloadServerModules is expected to offer the newer version and download
 * it. A Windows Forms timer stands in for the user: it clicks Update now on the offer and closes
 * any other dialog. The test then compares the downloaded archive and setup launcher byte for byte
 * with what the server holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Deployment;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Services;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Loader.Tests
{
	/// <summary>
	/// The client's update after login: the server's deployment area holds a newer version of an
	/// installed module; the loader offers it and downloads the package's archive with the setup
	/// launcher.
	/// </summary>
	public partial class LoaderTests
	{
		/// <summary>
		/// Both the installed copy and the packaged copy carry this id, so they count as one module
		/// in two versions.
		/// </summary>
		private const string ModuleId = "1d7a9c3e-5b2f-4e8a-b6c1-9f0e2d4a7b35";

		/// <summary>
		/// Writes a module.xml with the shared id and the given version into the folder, creating
		/// the folder, and returns the file's path.
		/// </summary>
		private static string WriteModule(string moduleFolder, string version)
		{
			Directory.CreateDirectory(moduleFolder);
			string file = Path.Combine(moduleFolder, "module.xml");
			File.WriteAllText(file, "<module><id>" + ModuleId + "</id><name>UpdateTest</name><version>" + version + "</version><intendedClient>Forms</intendedClient></module>");
			return file;
		}

		[Fact]
		public void DownloadServerModules_AfterLoginToAServerWithANewerModule_DownloadsThePackagedArchive()
		{
			string folder = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
			try
			{
				// Installed: the module at 1.0; the server's area: a zip package of it at 2.0.
				string modules = Path.Combine(folder, "Modules");
				WriteModule(Path.Combine(modules, "UpdateTest_1.0"), "1.0.0.0");
				string deployment = Path.Combine(folder, "Deployment");
				Directory.CreateDirectory(deployment);
				using (var package = new Package("UpdateTest", "2.0", true, CabCompressionLevel.Normal, CompressionLevel.Fastest))
				{
					package.AddFile(WriteModule(Path.Combine(folder, "New"), "2.0.0.0"), "module.xml");
					package.Save(Path.Combine(deployment, "UpdateTest.package"));
				}

				using (var server = new StandInServer(FreePort(), "analyst", "s3cret") { DeploymentFolder = deployment })
				{
					LoginInfo login = LoginInfo.CreateAndDownloadManifest(server.Address);
					login.Identity = new SerializableIdentity("analyst", null, "s3cret", AuthenticationScheme.Basic);
					Assert.Equal(LoginResult.Login, ProgramLoader.Login(login, out EltenoPrincipal principal, out LoginError error));
					// The principal from the login is placed on the current thread before the
					// installed modules are read and the download runs.
					Thread.CurrentPrincipal = principal;
					var folders = new List<string> { modules };
					ClientModuleCollection.ReadClientModules(folders, null, out ClientModuleCollection installed);

					// The user answers the offer with Update now.
					string offer = null;
					var dialogs = new List<string>();
					// A Windows Forms timer ticks on the thread's message loop, so every 200 ms it
					// can act on the forms shown while DownloadServerModules runs.
					var answer = new System.Windows.Forms.Timer { Interval = 200 };
					answer.Tick += delegate
					{
						// The open forms are copied into a list first, since closing a form
						// changes Application.OpenForms while it is being walked.
						foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
						{
							if (form is UpdateAvailableForm && form.Visible)
							{
								offer = form.Controls.Find("updateAvailableLabel", true)[0].Text;
								((Button)form.Controls.Find("nowButton", true)[0]).PerformClick();
							}
							else if (!(form is DownloaderForm) && form.Visible)
							{
								// An error the download ran into: noted and closed.
								dialogs.Add(form.Text);
								form.Close();
							}
						}
					};
					answer.Start();
					string upgrade = Path.Combine(folder, "Upgrade");
					bool downloaded = ProgramLoader.DownloadServerModules(login, new ModulesService(installed, folders), folders, upgrade, null);
					answer.Stop();

					// If the download reports false, the titles of the closed dialogs become the
					// failure message.
					Assert.True(downloaded, string.Join(", ", dialogs));
					Assert.NotNull(offer);
					using (ZipArchive served = System.IO.Compression.ZipFile.OpenRead(Path.Combine(deployment, "UpdateTest.package")))
					using (var archive = new MemoryStream())
					{
						// The package is opened as a zip, and its entry for the module archive is
						// matched after backslashes are turned into slashes, so either separator
						// matches.
						using (Stream entry = served.Entries.Single(e => e.FullName.Replace('\\', '/') == "Contents/UpdateTest.zip").Open())
							entry.CopyTo(archive);
						Assert.Equal(archive.ToArray(), File.ReadAllBytes(Path.Combine(upgrade, "UpdateTest.zip")));
					}
					// The expected launcher is the file beside the server's executable, found by
					// replacing the executable's name in its path.
					Assert.Equal(File.ReadAllBytes(typeof(StandInServer).Assembly.Location.Replace("EltenoServer.exe", "Elteno.Dxp.SetupLauncher.exe")),
						File.ReadAllBytes(Path.Combine(upgrade, "Elteno.Dxp.SetupLauncher.exe")));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
