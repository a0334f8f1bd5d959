using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Automation.ClientJobSender.Tests
{
	/// <summary>
	/// The job sender as a user runs it: its program with its settings file filled in, .NET
	/// Framework 4.8 named in the machine's registry (Mono's, under MONO_REGISTRY_PATH), sending a
	/// job file to the server stand-in.
	/// </summary>
	public class SenderProcessTests : IDisposable
	{
		private const string Program = "Elteno.Dxp.Automation.ClientJobSender.exe";
		private static readonly string TestFolder = Path.GetDirectoryName(typeof(SenderProcessTests).Assembly.Location);
		private readonly string folder = Path.Combine(Path.GetTempPath(), "jobsender-" + Guid.NewGuid().ToString("N"));
		private readonly StandInServer server;

		public SenderProcessTests()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			server = new StandInServer(port, "analyst", "secret");

			// The registry value the sender's check for .NET Framework 4.8 reads, kept by Mono as
			// a file under the lower-case key path.
			string key = Path.Combine(folder, "registry", "LocalMachine", "software", "microsoft", "net framework setup", "ndp", "v4", "full");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"),
				"<values><value name=\"Version\" type=\"string\">4.8.04084</value><value name=\"Release\" type=\"int\">528040</value></values>");
			File.WriteAllText(Path.Combine(folder, "job.xml"), "<as:Job xmlns:as=\"urn:tibco:elteno.dxp.automation\"><as:Tasks /></as:Job>");
		}

		public void Dispose()
		{
			server.Dispose();
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Runs the sender from the test folder's copy with its shipped settings file, the user name
		/// and password filled in; its other assemblies are found in the test folder.
		/// </summary>
		private int Send(string password, string options, out string output)
		{
			File.Copy(Path.Combine(TestFolder, Program), Path.Combine(folder, Program), true);
			XDocument config = XDocument.Load(Path.Combine(TestFolder, Program + ".config"));
			foreach (XElement setting in config.Descendants("appSettings").Elements("add"))
			{
				if ((string)setting.Attribute("key") == "Elteno.Authentication.Basic.UserName")
					setting.SetAttributeValue("value", "analyst");
				if ((string)setting.Attribute("key") == "Elteno.Authentication.Basic.Password")
					setting.SetAttributeValue("value", password);
			}
			config.Save(Path.Combine(folder, Program + ".config"));

			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, Program) + "\" " + server.Address + " \"" + Path.Combine(folder, "job.xml") + "\" " + options)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			start.EnvironmentVariables["MONO_PATH"] = TestFolder;
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry");
			using (Process process = Process.Start(start))
			{
				output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(60000));
				return process.ExitCode;
			}
		}

		[Fact]
		public void JobFileIsPostedToTheServerWhichRecordsIt()
		{
			int exitCode = Send("secret", "-async", out string output);

			Assert.True(exitCode == 0, output);
			StandInServer.Job job = Assert.Single(server.Jobs);
			Assert.Equal(Path.Combine(folder, "job.xml"), job.Path);
			Assert.Contains("urn:tibco:elteno.dxp.automation", job.Content);
			Assert.False(job.FromLibrary);
			Assert.Contains("Starting job: '" + Path.Combine(folder, "job.xml") + "'.", output);
			Assert.Contains("Ctrl+C: Cancel Job", output);
		}

		[Fact]
		public void WrongPasswordIsRefusedWithTheSendersOwnError()
		{
			int exitCode = Send("wrong", string.Empty, out string output);

			Assert.Equal(3, exitCode);
			Assert.Empty(server.Jobs);
			Assert.Equal(1, server.RefusedLogins);
			Assert.Contains("Error executing job: '" + Path.Combine(folder, "job.xml") + "'.", output);
			Assert.Contains("(401) Unauthorized", output);
		}
	}
}
