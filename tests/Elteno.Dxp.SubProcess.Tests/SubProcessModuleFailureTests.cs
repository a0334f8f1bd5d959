using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Elteno.Dxp.SubProcess.Tests
{
	/// <summary>A module whose Execute fails.</summary>
	public class FailingModule
	{
		public FailingModule(string[] args)
		{
		}

		public void Execute(object[] context)
		{
			throw new InvalidOperationException("The module failed.");
		}
	}

	/// <summary>
	/// A module that fails while it runs makes the sub process exit with -1 (255), as a failure
	/// to start it does, so its caller does not take it for success.
	/// </summary>
	public class SubProcessModuleFailureTests
	{
		private static readonly string TestFolder = Path.GetDirectoryName(typeof(SubProcessModuleFailureTests).Assembly.Location);

		[Fact]
		public void ModuleThatThrowsInExecuteGivesAFailingExitCode()
		{
			string program = Path.Combine(TestFolder, "Elteno.Dxp.SubProcess.exe");
			string args = string.Join(" ", Array.ConvertAll(new[] { "Elteno.Dxp.SubProcess.Tests", typeof(FailingModule).FullName, "en-US", TestFolder, "1", TestFolder, "false", "session", "session" }, a => "\"" + a + "\""));
			var start = new ProcessStartInfo("mono", "\"" + program + "\" " + args) { UseShellExecute = false, WorkingDirectory = TestFolder };

			using (var process = Process.Start(start))
			{
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(255, process.ExitCode);
			}
		}
	}
}
