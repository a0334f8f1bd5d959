/*
 * Tests the job sender's command-line parsing and its HTTP retry rules, with no network access.
 * The arguments go to CommandLineManager.ParseAndLoadImpl, which returns one object. Its IsValid
 * gates everything else, and for a local job path it holds the file's text in JobFileContent.
 * HttpRetryContext is asked through ShouldRetry with the failing exception and keeps its own
 * count. So the first retry case reuses one instance, while the later cases each build a new one.
 */
using System;
using System.IO;
using System.Net;
using Elteno.Dxp.Automation.ClientJobSender;
using Elteno.Dxp.Services.Http;
using Xunit;

namespace Elteno.Dxp.Automation.ClientJobSender.Tests
{
	/// <summary>
	/// The sender's command line, as a batch script gives it, and the rules for retrying a failed call.
	/// </summary>
	public class CommandLineTests
	{
		/// <summary>
		/// Used both as the first argument and as the expected ServerUrl, so the parser must hand
		/// the address back unchanged, trailing slash included.
		/// </summary>
		private const string Server = "http://127.0.0.1:8080/elteno/";

		[Fact]
		public void LocalJobFileIsLoadedForTheServer()
		{
			// A new GUID name under the temp folder gives each run its own job file, and the
			// finally block deletes it even when an assertion fails.
			string job = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(job, "<as:Job xmlns:as=\"urn:tibco:elteno.dxp.automation\"><as:Tasks /></as:Job>");
			try
			{
				CommandLineManager cmd = CommandLineManager.ParseAndLoadImpl(new[] { Server, job, "-async" });

				Assert.True(cmd.IsValid);
				Assert.Equal(Server, cmd.ServerUrl);
				Assert.True(cmd.MakeCallAsynchronous);
				Assert.Contains("urn:tibco:elteno.dxp.automation", cmd.JobFileContent);
			}
			finally
			{
				File.Delete(job);
			}
		}

		[Fact]
		public void FlagsLibraryJobsAndErrors()
		{
			// The job argument here is a library path, not a file, so nothing is read and
			// JobFileContent is empty rather than null. Flags are accepted with a slash and, as
			// WAITBEFOREEXIT shows, bare and in upper case.
			CommandLineManager library = CommandLineManager.ParseAndLoadImpl(new[] { Server, "/Jobs/My Job", "/useLibraryPath", "WAITBEFOREEXIT" });
			Assert.True(library.IsValid);
			Assert.True(library.UseLibraryPath);
			Assert.True(library.WaitBeforeExit);
			Assert.Equal(string.Empty, library.JobFileContent);

			// The invalid cases in order: no arguments, a server without a job, an unrecognised
			// flag, a job file that does not exist, and the help switch, which also yields an
			// object that is not valid.
			Assert.False(CommandLineManager.ParseAndLoadImpl(new string[0]).IsValid);
			Assert.False(CommandLineManager.ParseAndLoadImpl(new[] { Server }).IsValid);
			Assert.False(CommandLineManager.ParseAndLoadImpl(new[] { Server, "/Jobs/x", "-useLibraryPath", "-bogus" }).IsValid);
			Assert.False(CommandLineManager.ParseAndLoadImpl(new[] { Server, Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N") + ".xml") }).IsValid);
			Assert.False(CommandLineManager.ParseAndLoadImpl(new[] { "-?" }).IsValid);
		}

		[Fact]
		public void OnlyTransientFailuresAreRetriedAndOnlyAFewTimes()
		{
			// Reused on purpose, so the count kept inside this instance carries across the four
			// calls below.
			var once = new HttpRetryContext(false, () => { });
			// Never reached the server: safe to send again, up to three times.
			var connect = new WebException("down", WebExceptionStatus.ConnectFailure);
			Assert.True(once.ShouldRetry(null, connect));
			Assert.True(once.ShouldRetry(null, connect));
			Assert.True(once.ShouldRetry(null, connect));
			Assert.False(once.ShouldRetry(null, connect));

			// A timeout may have reached the server: only when duplicates are allowed.
			var timeout = new WebException("slow", WebExceptionStatus.Timeout);
			Assert.False(new HttpRetryContext(false, () => { }).ShouldRetry(null, timeout));
			Assert.True(new HttpRetryContext(true, () => { }).ShouldRetry(null, timeout));
			// An exception that is not a WebException is refused even when duplicates are allowed.
			Assert.False(new HttpRetryContext(true, () => { }).ShouldRetry(null, new InvalidOperationException()));

			// The wait stops as soon as the cancel check throws.
			var cancelled = new HttpRetryContext(false, () => throw new OperationCanceledException());
			// A retry is granted first. Then the wait calls the cancel delegate, and its exception
			// leaves WaitBeforeNextRetry unchanged.
			cancelled.ShouldRetry(null, connect);
			Assert.Throws<OperationCanceledException>(() => cancelled.WaitBeforeNextRetry());
		}
	}
}
