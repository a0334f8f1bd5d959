using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// The sub processes that <see cref="SubprocessService"/> starts for the data engine's callers.
	/// </summary>
	public class SubprocessTests
	{
		[Fact]
		public void StartedSubprocessGetsTheTypeAndArgumentsAndReportsItsExitCode()
		{
			string dir = Path.Combine(Path.GetTempPath(), "subprocess-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// A stand-in sub process: a script under the sub process file name that records its
				// command line and exits with 3.
				string argsFile = Path.Combine(dir, "args.txt");
				string program = Path.Combine(dir, "Elteno.Dxp.SubProcess.exe");
				File.WriteAllText(program, "#!/bin/sh\necho \"$@\" > '" + argsFile + "'\nexit 3\n");
				System.Diagnostics.Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();

				using (var global = new SubprocessServiceGlobal(new string[0], TargetFramework.NetFramework, dir))
				{
					var service = new SubprocessService(global);
					string error;
					using (Subprocess subprocess = service.StartSubprocess(typeof(SubprocessTests), new List<string> { "17", "with space" }, false, out error))
					{
						Assert.NotNull(subprocess);
						Assert.Equal(string.Empty, error);
						subprocess.WaitForExit();
						Assert.True(subprocess.HasExited);
						Assert.Equal(3, subprocess.ExitCode);
					}

					string commandLine = File.ReadAllText(argsFile);
					Assert.Contains(typeof(SubprocessTests).FullName, commandLine);
					Assert.EndsWith("17 with space", commandLine.TrimEnd());
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void MissingSubprocessFileGivesNoProcessButAReason()
		{
			string dir = Path.Combine(Path.GetTempPath(), "subprocess-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				using (var global = new SubprocessServiceGlobal(new string[0], TargetFramework.NetFramework, dir))
				{
					var service = new SubprocessService(global);
					string error;
					Assert.Null(service.StartSubprocess(typeof(SubprocessTests), new List<string>(), false, out error));
					Assert.Contains("Elteno.Dxp.SubProcess", error);
					Assert.Null(service.StartSubprocess32(typeof(SubprocessTests), new List<string>(), out error));
					Assert.NotEqual(string.Empty, error);
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
