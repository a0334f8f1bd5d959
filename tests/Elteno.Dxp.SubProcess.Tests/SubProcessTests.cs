/*
 * Starts the sub process program under mono with an assembly name, a class name and further
 * arguments. The test checks the exit code, and reads a file written from inside to see that the
 * named class was built with the trailing arguments and that Execute was called. RecordingModule
 * writes its arguments, the context length and the type name of the second context item to the
 * file named by its first argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Elteno.Dxp.SubProcess.Tests
{
	/// <summary>
	/// A module class as the sub process program starts it: built with the trailing arguments,
	/// then Execute is called with the probing paths and the resolver.
	/// </summary>
	public class RecordingModule
	{
		private readonly string[] args;

		public RecordingModule(string[] args)
		{
			this.args = args;
		}

		public void Execute(object[] context)
		{
			File.WriteAllText(args[0], string.Join("|", args) + "|" + context.Length + "|" + context[1].GetType().Name);
		}
	}

	public class SubProcessTests
	{
		private static readonly string TestFolder = Path.GetDirectoryName(typeof(SubProcessTests).Assembly.Location);
		private static readonly string Program = Path.Combine(TestFolder, "Elteno.Dxp.SubProcess.exe");

		private static int Run(params string[] args)
		{
			// Each argument is wrapped in double quotes, so a path with spaces stays one argument.
			var start = new ProcessStartInfo("mono", "\"" + Program + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
			{
				UseShellExecute = false,
				WorkingDirectory = TestFolder,
			};
			using (var process = System.Diagnostics.Process.Start(start))
			{
				// The one-minute limit makes a hung child fail the test instead of blocking it.
				Assert.True(process.WaitForExit(60000));
				return process.ExitCode;
			}
		}

		[Fact]
		public void StartsTheModuleClassFoundThroughTheProbingPath()
		{
			string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			try
			{
				int exitCode = Run("Elteno.Dxp.SubProcess.Tests", typeof(RecordingModule).FullName, "en-US", TestFolder, "1", TestFolder, "false", "session", "session", output, "second");

				Assert.Equal(0, exitCode);
				// Of the eleven arguments, only the last two reach the module, so it records the
				// output path and "second".
				Assert.Equal(output + "|second|2|AssemblyResolver", File.ReadAllText(output));
			}
			finally
			{
				File.Delete(output);
			}
		}

		[Fact]
		public void TooFewArgumentsOrAnUnknownClassFail()
		{
			// A class name alone, and seven arguments naming an unknown class, both end with exit
			// code 255.
			Assert.Equal(255, Run("Elteno.Dxp.SubProcess.Tests", "NoSuchClass"));
			Assert.Equal(255, Run("Elteno.Dxp.SubProcess.Tests", "NoSuchClass", "en-US", TestFolder, "0", "a", "b"));
		}
	}
}
