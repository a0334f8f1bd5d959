/*
 * Starts the SAP BW client executable as a child process, writes binary requests to its standard
 * input and reads responses from its standard output. Start runs it directly, or through the mono
 * host when the tests run on Mono, and Finish waits up to a minute for it to end and returns its
 * exit code. After each request the writer is flushed so the bytes reach the child, and the
 * reply's one-byte header is read before the response body. The BAPI test also serves two named
 * pipes, named after the process id, for the operations handler that connection requests go
 * through.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.SapBw.Client.Tests
{
	/// <summary>
	/// The client process as the adapter starts it: requests on its standard input, responses on its
	/// standard output; with the ODBO provider its driver is missing, with the BAPI provider the SAP
	/// library (its stand-in) reaches no server.
	/// </summary>
	public class ClientProcessTests
	{
		private static Process Start(string arguments)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elteno.Dxp.Data.Adapters.SapBw.Client.exe");
			// On Mono the executable is run by the mono host, with its quoted path placed ahead of
			// the test's arguments.
			bool onMono = Type.GetType("Mono.Runtime") != null;
			// UseShellExecute has to be false for .NET to redirect the standard streams.
			var startInfo = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\" " + arguments : arguments)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			return Process.Start(startInfo);
		}

		private static int Finish(Process process)
		{
			// WaitForExit returns false if the process is still running after 60000 ms, which
			// fails the test instead of leaving it hanging.
			Assert.True(process.WaitForExit(60000), "the client process did not end");
			return process.ExitCode;
		}

		[Fact]
		public void AnswersRequestsUntilTheExitCommand()
		{
			using (var process = Start("-odbo -s"))
			{
				var requests = new BinaryWriter(process.StandardInput.BaseStream);
				var responses = new BinaryReader(process.StandardOutput.BaseStream);

				new GetApiVersionRequest(0).Write(requests);
				requests.Flush();
				// The header byte is consumed here, and the response object then reads only the
				// bytes that follow it.
				Assert.Equal(GetApiVersionResponse.HeaderByte, responses.ReadByte());
				Assert.StartsWith("Failed to install ODBO Core Library", new GetApiVersionResponse(responses).VersionMessage);

				// Answered on a worker thread when a timeout is given.
				new IsApiInitializedRequest(10000).Write(requests);
				requests.Flush();
				Assert.Equal(ErrorResponse.HeaderByte, responses.ReadByte());
				Assert.Equal(ErrorCategory.SapBwClient, new ErrorResponse(responses).Category);

				// The exit command is sent as a bare header byte with no body.
				requests.Write((byte)RequestHeaders.Exit);
				requests.Flush();
				Assert.Equal(0, Finish(process));
			}
		}

		[Fact]
		public void BapiProviderAnswersAndReportsTheRefusedConnection()
		{
			// The SAP library (its stand-in) loads and initialises; no SAP BW server is reachable.
			using (var process = Start("-bapi -s"))
			using (var operations = new NamedPipeServerStream("sapbw-requests-" + process.Id, PipeDirection.Out))
			using (var answers = new NamedPipeServerStream("sapbw-responses-" + process.Id, PipeDirection.In))
			{
				// Standard error is drained in the background so that a full error pipe cannot
				// stall the child.
				process.StandardError.BaseStream.CopyToAsync(Stream.Null);
				var requests = new BinaryWriter(process.StandardInput.BaseStream);
				var responses = new BinaryReader(process.StandardOutput.BaseStream);

				new IsApiInitializedRequest(0).Write(requests);
				requests.Flush();
				Assert.Equal(TrueResponse.HeaderByte, responses.ReadByte());
				new GetApiVersionRequest(0).Write(requests);
				requests.Flush();
				Assert.Equal(GetApiVersionResponse.HeaderByte, responses.ReadByte());
				Assert.Equal("SAP NetWeaver RFC SDK SapBwNative stand-in (no SAP BW server reachable) (64 bit)", new GetApiVersionResponse(responses).VersionMessage);

				// Connections are opened through an operations handler on pipes of their own.
				new CreateOperationsHandlerRequest("sapbw-requests-" + process.Id, "sapbw-responses-" + process.Id).Write(requests);
				requests.Flush();
				// Both pipe servers wait for the client to connect before anything is written on
				// them. Their names match those in the request above.
				operations.WaitForConnection();
				answers.WaitForConnection();
				var operationRequests = new BinaryWriter(operations);
				var operationAnswers = new BinaryReader(answers);
				new OpenApplicationServerConnectionRequest("sapbw.invalid", "100", "00", string.Empty, "EN", new AuthenticationSettings(false, "analyst", "secret"), 10000).Write(operationRequests);
				operationRequests.Flush();
				Assert.Equal(ErrorResponse.HeaderByte, operationAnswers.ReadByte());
				var refused = new ErrorResponse(operationAnswers);
				Assert.Equal(ErrorCategory.CommunicationFailure, refused.Category);
				Assert.Equal(111, refused.ErrorCode);
				Assert.Contains("SAP server", refused.ErrorMessage);

				requests.Write((byte)RequestHeaders.Exit);
				requests.Flush();
				Assert.Equal(0, Finish(process));
			}
		}

		[Fact]
		public void StopsOnArgumentsOrHeadersItCannotRead()
		{
			using (var process = Start("-odbo -p"))
			{
				// With arguments it cannot read, the client answers with a text line instead of
				// binary responses, then exits with code 1.
				Assert.Equal("The command line arguments are not valid.", process.StandardOutput.ReadLine());
				Assert.Equal(1, Finish(process));
			}

			using (var process = Start("-odbo -s"))
			{
				// This byte is not a request header the client can read, and it makes the client
				// exit with code 112.
				process.StandardInput.BaseStream.WriteByte(200);
				process.StandardInput.BaseStream.Flush();
				Assert.Equal(112, Finish(process));
			}

			// The adapter closing the request stream is a normal end.
			using (var process = Start("-odbo -s"))
			{
				// Closing standard input gives the client end of stream, and it ends with exit
				// code 0.
				process.StandardInput.Close();
				Assert.Equal(0, Finish(process));
			}
		}
	}
}
