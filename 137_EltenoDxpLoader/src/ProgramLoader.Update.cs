using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Loader.Properties;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// The client's update after login: the modules of the server's deployment area that the
	/// client lacks are offered (<see cref="UpdateAvailableForm"/>), downloaded with the setup
	/// launcher into the upgrade folder (<see cref="DownloaderForm"/>) and handed to the setup
	/// launcher, which installs them once the client has ended and starts it again.
	/// </summary>
	internal static partial class ProgramLoader
	{
		private const string SetupLauncherFileName = "Elteno.Dxp.SetupLauncher.exe";

		/// <summary>
		/// Downloads the server's new modules into <paramref name="upgradePath"/> and starts the
		/// setup launcher on them. True when the launcher was started, and the client ends; false
		/// when there is nothing new, the user chose to go on without it or the download failed.
		/// </summary>
		private static bool UpdateFromServer(LoginInfo loginInfo, ModulesService modulesService, IList<string> moduleFolders, string upgradePath, string[] args, ISplash splash)
		{
			if (loginInfo == null || string.IsNullOrEmpty(upgradePath))
				return false;
			splash.SetProgressMessage(Resources.Progress_LookingForUpdates);
			if (!DownloadServerModules(loginInfo, modulesService, moduleFolders, upgradePath, splash.GetForm()))
				return false;

			// The launcher waits for this process to end, installs into the first module folder and
			// starts the client again with its command line. It runs in the upgrade folder and is
			// given paths relative to it, since a value that starts with '/' reads as a switch.
			const string restartFile = "restart.txt";
			File.WriteAllLines(Path.Combine(upgradePath, restartFile), new[] { Assembly.GetEntryAssembly()?.Location, string.Join(" ", args.Select(arg => "\"" + arg + "\"")) });
			string arguments = string.Format(System.Globalization.CultureInfo.InvariantCulture, "/source:. /target:\"{0}\" /pid:{1} /restart:{2} /removesourcefolder",
				RelativePath(upgradePath, moduleFolders[0]), Process.GetCurrentProcess().Id, restartFile);
			Log.InfoFormat("Starting the setup launcher: {0}", arguments);
			Process.Start(new ProcessStartInfo(Path.Combine(upgradePath, SetupLauncherFileName), arguments) { UseShellExecute = false, WorkingDirectory = upgradePath });
			return true;
		}

		/// <summary>The path of <paramref name="path"/> seen from <paramref name="folder"/>; the full path when it has none (another drive).</summary>
		private static string RelativePath(string folder, string path)
		{
			Uri relative = new Uri(Path.GetFullPath(folder) + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(Path.GetFullPath(path)));
			return relative.IsAbsoluteUri ? Path.GetFullPath(path) : Uri.UnescapeDataString(relative.OriginalString).Replace('/', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Finds the modules of the server's deployment area that are not installed, and when there
		/// are, asks the user and downloads them with the setup launcher into the empty folder
		/// <paramref name="upgradePath"/>. True when they were downloaded.
		/// </summary>
		internal static bool DownloadServerModules(LoginInfo loginInfo, ModulesService modulesService, IList<string> moduleFolders, string upgradePath, IWin32Window owner)
		{
			ServerModules serverModules = new ServerModules(loginInfo, IntendedClient.Forms, IntendedPlatform.MyPlatform, TargetFramework.MyFramework);
			ServerModules newModules = modulesService.GetNewServerModules(serverModules, false, loginInfo.Server.TechnicalVersion);
			if (newModules.Count == 0)
				return false;

			// The running version is the one of the module that holds the framework; the area
			// brings the same version unless it holds a core module.
			ClientModule running = modulesService.GetModule(typeof(ModulesService).Assembly);
			Version myVersion = running?.Version ?? typeof(ModulesService).Assembly.GetName().Version;
			HashSet<Version> versionsOnDisk = new HashSet<Version>(ClientModuleCollection.GetAllModules(moduleFolders).Where(module => module.Id == running?.Id).Select(module => module.Version));
			using (UpdateAvailableForm updateAvailable = new UpdateAvailableForm(newModules, loginInfo.Server.IsOfflineAllowed, false, myVersion, newModules.GetEltenoVersion() ?? myVersion, versionsOnDisk))
			{
				if (updateAvailable.ShowDialog(owner) != DialogResult.Yes)
					return false;
			}

			if (Directory.Exists(upgradePath))
				Directory.Delete(upgradePath, true);
			Directory.CreateDirectory(upgradePath);
			using (DownloaderForm downloader = new DownloaderForm(newModules, loginInfo, upgradePath))
			{
				return downloader.ShowDialog(owner) == DialogResult.OK;
			}
		}
	}
}
