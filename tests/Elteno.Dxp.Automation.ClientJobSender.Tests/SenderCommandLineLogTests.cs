using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Elteno.Dxp.Automation.ClientJobSender.Tests
{
	/// <summary>
	/// The sender logs its command line before it reads it; arguments with braces in them (a file
	/// name, a library id written as {guid}) are logged as they are and then read.
	/// </summary>
	public class SenderCommandLineLogTests : IDisposable
	{
		private static readonly string TestFolder = Path.GetDirectoryName(typeof(SenderCommandLineLogTests).Assembly.Location);
		private readonly string folder = Path.Combine(Path.GetTempPath(), "jobsender-log-" + Guid.NewGuid().ToString("N"));

		public SenderCommandLineLogTests()
		{
			string key = Path.Combine(folder, "registry", "LocalMachine", "software", "microsoft", "net framework setup", "ndp", "v4", "full");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"),
				"<values><value name=\"Version\" type=\"string\">4.8.04084</value><value name=\"Release\" type=\"int\">528040</value></values>");
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void JobPathWithBracesIsReadAfterBeingLogged()
		{
			string jobPath = Path.Combine(folder, "Q{1} sales.xml");
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestFolder, "Elteno.Dxp.Automation.ClientJobSender.exe") + "\" http://127.0.0.1:9/ \"" + jobPath + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry");
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(60000));

				// The file is missing: the sender says so and ends with its command line error.
				Assert.True(process.ExitCode == 1, output);
				Assert.Contains("The provided path '" + jobPath + "' was not found.", output);
			}
		}
	}
}
