using System;
using System.Diagnostics;
using System.IO;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Tests
{
	/// <summary>
	/// The Essbase client process started with -run, to answer a single command.
	/// </summary>
	public class SingleCommandRunTests
	{
		[Fact]
		public void TheOneCommandIsAnsweredBeforeTheProcessEnds()
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elteno.Dxp.Data.Adapters.Essbase.Client.exe");
			bool onMono = Type.GetType("Mono.Runtime") != null;
			// With debug logging the handler logs before it answers. Whether the answer is written
			// before the process closes its output is a race, so the process is run several times.
			for (int run = 0; run < 8; run++)
			{
				var startInfo = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" -run -d" : "-run -d")
				{
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
				};
				using (Process process = Process.Start(startInfo))
				{
					process.StandardError.BaseStream.CopyToAsync(Stream.Null);
					var requests = new BinaryWriter(process.StandardInput.BaseStream);
					var responses = new MemoryStream();
					var reading = process.StandardOutput.BaseStream.CopyToAsync(responses);

					new IsApiInitializedRequest(10000).Write(requests);
					requests.Flush();

					Assert.True(process.WaitForExit(60000));
					Assert.True(reading.Wait(10000));
					Assert.Equal(0, process.ExitCode);
					Assert.Equal(new[] { TrueResponse.HeaderByte }, responses.ToArray());
				}
			}
		}
	}
}
