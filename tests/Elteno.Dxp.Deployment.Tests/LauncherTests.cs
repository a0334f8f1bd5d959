using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Elteno.Dxp.Deployment.Tests
{
	/// <summary>
	/// The setup launcher as a program, with its progress window (the tests run under Xvfb):
	/// the client hands it the folder of the archives it downloaded and the module folder.
	/// </summary>
	public sealed class LauncherTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));

		public LauncherTests()
		{
			Directory.CreateDirectory(folder);
			// Mono's registry (for this folder's runs) records .NET Framework 4.8, whose release
			// number the launcher checks before it installs.
			string key = Path.Combine(folder, "registry", "LocalMachine", "software", "microsoft", "net framework setup", "ndp", "v4", "full");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Release\" type=\"int\">528040</value></values>");
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Runs the launcher in <see cref="folder"/> (paths relative to it); its exit code and the
		/// dialogs it showed. A <paramref name="copy"/> of the launcher runs as its own program, as
		/// the client starts it: the child would load it beside the assemblies of the tests.
		/// </summary>
		private (int, string) RunLauncher(string switches, string copy = null)
		{
			string child = typeof(LauncherTests).Assembly.Location;
			string launcher = Path.Combine(Path.GetDirectoryName(child), "Elteno.Dxp.SetupLauncher.exe");
			var start = new ProcessStartInfo("mono", (copy == null ? "\"" + child + "\" \"" + launcher + "\" " : "\"" + copy + "\" ") + switches)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = folder
			};
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry");
			using (Process process = Process.Start(start))
			{
				var output = new System.Text.StringBuilder();
				process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
				process.BeginOutputReadLine();
				bool exited = process.WaitForExit(120000);
				if (!exited)
					process.Kill();
				process.WaitForExit();
				lock (output)
				{
					Assert.True(exited, "the launcher did not end: " + output);
					return (process.ExitCode, output.ToString());
				}
			}
		}

		[Fact]
		public void Launcher_InstallsTheModuleOfAZipPackageAndExits()
		{
			// The zip package as the deployment part saves it; the client downloads its contents
			// archive (what the server serves for the module) into the source folder.
			File.WriteAllText(Path.Combine(folder, "module.xml"), "<module><id>6f1f7d1a-3b1e-4c2a-9d55-0a7e4f8b2c11</id><name>ZipModule</name><version>2.1.0.0</version></module>");
			File.WriteAllText(Path.Combine(folder, "data.txt"), "module data");
			string packageFile = Path.Combine(folder, "ZipModule.package");
			using (var package = new Package("ZipModule", "2.1", true, CabCompressionLevel.Normal, CompressionLevel.Fastest))
			{
				package.AddFile(Path.Combine(folder, "module.xml"), "module.xml");
				package.AddFile(Path.Combine(folder, "data.txt"), "data.txt");
				package.Save(packageFile);
			}
			Directory.CreateDirectory(Path.Combine(folder, "download"));
			using (ZipArchive saved = System.IO.Compression.ZipFile.OpenRead(packageFile))
				saved.Entries.Single(e => e.FullName.Replace('\\', '/') == "Contents/ZipModule.zip").ExtractToFile(Path.Combine(folder, "download", "ZipModule.zip"));

			// The client downloads the launcher and its config alone, without the assemblies it
			// references: it runs from a folder that holds nothing else.
			string launcherFolder = Directory.CreateDirectory(Path.Combine(folder, "launcher")).FullName;
			string built = Path.Combine(Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location), "Elteno.Dxp.SetupLauncher.exe");
			File.Copy(built, Path.Combine(launcherFolder, "Elteno.Dxp.SetupLauncher.exe"));
			File.Copy(built + ".config", Path.Combine(launcherFolder, "Elteno.Dxp.SetupLauncher.exe.config"));

			(int exitCode, string output) = RunLauncher("/source:download /target:client/Modules /server:http://127.0.0.1:8099/", Path.Combine(launcherFolder, "Elteno.Dxp.SetupLauncher.exe"));

			Assert.True(exitCode == 0, output);
			Assert.DoesNotContain("dialog:", output);
			string installed = Path.Combine(folder, "client", "Modules", "ZipModule_2.1.0.0");
			Assert.Equal("module data", File.ReadAllText(Path.Combine(installed, "data.txt")));
			Assert.True(File.Exists(Path.Combine(installed, "module.xml")));
			// The server the client connects to is written beside the module folder.
			Assert.Equal("http://127.0.0.1:8099/", File.ReadAllText(Path.Combine(folder, "client", "DefaultServer.data")));
		}

		[Fact]
		public void Launcher_WithAWrongSwitch_ShowsItsErrorDialogAndExits()
		{
			(int exitCode, string output) = RunLauncher("/target:client/Modules /nosuchswitch");

			Assert.Equal(255, exitCode);
			Assert.Equal(1, output.Split('\n').Count(line => line.StartsWith("dialog: ", StringComparison.Ordinal)));
		}
	}
}
