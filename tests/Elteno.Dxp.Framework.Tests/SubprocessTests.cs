using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A module class as the sub process program creates it: built with the module's arguments, then
	/// Execute is called with the probing paths and the resolver; it writes its arguments back.
	/// </summary>
	public class EchoModule
	{
		private readonly string[] args;

		public EchoModule(string[] args)
		{
			this.args = args;
		}

		public void Execute(object[] context)
		{
			Console.WriteLine(string.Join("|", args) + "|" + context.Length);
		}
	}

	/// <summary>
	/// The sub processes that <see cref="SubprocessService"/> starts for the data engine's callers.
	/// </summary>
	public class SubprocessTests
	{
		[Fact]
		public void ModuleClassRunsInTheSubProcessAndHandsBackItsResult()
		{
			// The sub process program beside the tests, started as the program starts it; under the
			// invariant culture its name is empty and must still hold its place in the arguments.
			string dir = Path.GetDirectoryName(typeof(SubprocessTests).Assembly.Location);
			CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			try
			{
				using (var global = new SubprocessServiceGlobal(new string[0], TargetFramework.NetFramework, dir))
				{
					var service = new SubprocessService(global);
					string error;
					using (Subprocess subprocess = service.StartSubprocess(typeof(EchoModule), new List<string> { "17", "with space" }, true, out error))
					{
						Assert.NotNull(subprocess);
						Assert.Equal(string.Empty, error);
						Assert.True(subprocess.Process.WaitForExit(60000));
						subprocess.WaitForExit();
						Assert.Equal(0, subprocess.ExitCode);
						Assert.Equal("17|with space|2", subprocess.RedirectedStandardOutput.Trim());
					}
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = culture;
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
