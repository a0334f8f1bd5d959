/*
 * Runs a helper process that serves an SAP BW data provider, BAPI or ODBO as chosen on the command
 * line, over binary request and response streams. Main parses the arguments, initializes the
 * provider and connects any named pipes, falling back to standard input, output and error. It
 * routes log entries to the error stream and then reads one-byte command headers, looping only
 * when -s was given. Commands with a handler run inline or on a worker thread limited by a
 * timeout, and each result is written back. Other commands start OperationHandler threads, which
 * are tracked in a shared list and disposed on exit, and an optional watchdog ends the process
 * when a given parent process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Elteno.Dxp.Data.Adapters.SapBw.Client.Properties;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Bapi;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw.Client
{
	internal class Program
	{
		/// <summary>
		/// This is set only when ELTENO_SAPBW_REPORT_CSE exists. Otherwise it stays null and the
		/// environment report shows it empty.
		/// </summary>
		private static string unhandledExceptionFileName;
		/// <summary>
		/// Set in Main's finally and read through Stopped by the parent watchdog loop, so that loop
		/// ends once Main is leaving.
		/// </summary>
		private static volatile bool stopped;
		/// <summary>
		/// Serializes writes from both logging callbacks to the shared error writer, so entries
		/// from different threads don't interleave in the error stream.
		/// </summary>
		private static readonly object LogWriterLock = new object();
		/// <summary>
		/// Guards OperationHandlers, which gets additions on the main thread and removals on
		/// whichever thread raises a handler's Stopped event.
		/// </summary>
		private static readonly object OperationHandlerLock = new object();
		private static readonly object ClassLock = new object();
		private static readonly List<OperationHandler> OperationHandlers = new List<OperationHandler>();

		private static bool Stopped
		{
			get
			{
				lock (ClassLock)
				{
					return stopped;
				}
			}
			set
			{
				lock (ClassLock)
				{
					stopped = value;
				}
			}
		}
		/// <summary>
		/// Assigned before the watchdog thread starts; if the lookup fails it is reset to null and
		/// no watchdog runs.
		/// </summary>
		private static Process parentProcess;

		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine(Resources.MissingCommandLineArguments);
				return 1;
			}

			// Runs before any command; GlobalSettings.OperationTimeout later replaces negative
			// request timeouts, and PipeConnectTimeout is handed to each new operation handler.
			GlobalSettings.Initialize();

			try
			{
				NamedPipeClientStream responsePipe = null;
				bool initialized = false;
				// The process id in invariant culture; it prefixes log messages, goes to Logger
				// and every LogEntry, and is part of the crash log file name.
				string clientId = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);

				// Unhandled exception in .NET cannot be caught by "try-catch" 
				// As Elteno will never unhandled exit process, 
				// there are some really unexpected exit happened on the user side. 
				// This will activate a logging file in extreme situation on client to
				// log the time when it happens. 
				if (Environment.GetEnvironmentVariable("ELTENO_SAPBW_REPORT_CSE") != null) {
					string logFile_DIR = (Environment.GetEnvironmentVariable("ELTENO_SAPBW_CSE_DIR") ?? string.Empty);
					// For example, process 1234 with no ELTENO_SAPBW_CSE_DIR writes to
					// "<temp>\SapBwClient_1234_UnhandledException.log".
					unhandledExceptionFileName = Path.Combine((logFile_DIR.Length > 0 ? logFile_DIR : Path.GetTempPath()), "SapBwClient_" + clientId + "_UnhandledException.log");
					AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandlerFile;
				}

				// Without -odbo the BAPI provider is used; debug is on whenever ELTENO_SAPBW_DEBUG
				// is defined, and -d can also turn it on.
				bool useBapi = true;
				bool debug = Environment.GetEnvironmentVariable("ELTENO_SAPBW_DEBUG") != null;
				bool startedThroughConsole = false, testStartedThroughConsole = false;
				// Milliseconds that test mode waits for its writer thread, unless -test is
				// followed by an integer.
				int testTimeout = 3000;
				bool reportEnvironment = false;
				bool reportVersion = false;
				string requestPipe = null;
				string responsePipeName = null;
				string errorPipe = null;
				int? parentProcessId = null;

				// Arguments are read left to right, so a later -bapi or -odbo overrides an earlier
				// one, and options with a value consume the next argument through ++i. An unknown
				// argument or a missing value prints IllegalCommandLineArguments and returns 1,
				// while -_ is accepted and ignored.
				for (int i = 0; i < args.Length; i++)
				{
					var arg = args[i];
					switch (arg)
					{
						case "-bapi":
							useBapi = true;
							break;
						case "-odbo":
							useBapi = false;
							break;
						case "-run":
							startedThroughConsole = false;
							break;
						case "-test":
							testStartedThroughConsole = true;
							if (i < args.Length - 1)
							{
								int tmp;

								// The next argument is consumed even when it is not an integer;
								// for example, "-test -s" swallows "-s" and keeps the 3000 ms
								// timeout.
								if (int.TryParse(args[++i], out tmp))
								{
									testTimeout = tmp;
								}
							}
							break;
						case "-in":
							if (i < args.Length - 1)
							{
								requestPipe = args[++i].Trim();
							}
							else
							{
								Console.WriteLine(Resources.IllegalCommandLineArguments);
								return 1;
							}
							break;
						case "-re":
							reportEnvironment = true;
							break;
						case "-log":
							if (i < args.Length - 1)
							{
								errorPipe = args[++i].Trim();
							}
							else
							{
								Console.WriteLine(Resources.IllegalCommandLineArguments);
								return 1;
							}
							break;
						case "-out":
							if (i < args.Length - 1)
							{
								responsePipeName = args[++i].Trim();
							}
							else
							{
								Console.WriteLine(Resources.IllegalCommandLineArguments);
								return 1;
							}
							break;
						case "-p":
							int tmp1;
							// The short-circuit keeps ++i from running past the end, and a value
							// that is not an integer returns 1.
							if (i < args.Length - 1 && int.TryParse(args[++i], out tmp1))
							{
								parentProcessId = tmp1;
							}
							else
							{
								Console.WriteLine(Resources.IllegalCommandLineArguments);
								return 1;
							}
							break;
						case "-s":
							startedThroughConsole = true;
							break;
						case "-d":
							debug = true;
							break;
						case "-v":
							reportVersion = true;
							break;
						case "-_":
							break;

						default:
							Console.WriteLine(Resources.IllegalCommandLineArguments);
							return 1;
					}
				}

				DataProvider driver;
				if (useBapi)
				{
					driver = new BapiProvider();
				}
				else
				{
					driver = new OdboProvider();
				}

				// The result is only recorded; a failed Initialize skips logging setup later and
				// is the value written in test mode.
				initialized = driver.Initialize();

				NamedPipeClientStream requestPipeReader = null;
				// Each pipe is a client on the local machine, and Connect without a timeout blocks
				// until the server side offers the pipe; request, response and error pipes connect
				// in that order.
				if (!string.IsNullOrEmpty(requestPipe))
				{
					requestPipeReader = new NamedPipeClientStream(".", requestPipe, PipeDirection.In);
					requestPipeReader.Connect();
				}

				if (!string.IsNullOrEmpty(responsePipeName))
				{
					responsePipe = new NamedPipeClientStream(".", responsePipeName, PipeDirection.Out);
					responsePipe.Connect();
				}

				NamedPipeClientStream errorPipeWriter = null;
				if (!string.IsNullOrEmpty(errorPipe))
				{
					errorPipeWriter = new NamedPipeClientStream(".", errorPipe, PipeDirection.Out);
					errorPipeWriter.Connect();
				}

				// Test mode writes only the initialized flag, waits up to testTimeout, pauses one
				// second and returns 40032 without entering the command loop.
				if (testStartedThroughConsole)
				{
					// Note: This will intentionally leak a thread.
					var testThread = new Thread(
						() =>
						{
							try
							{
								using (var bw = new BinaryWriter(responsePipe ?? Console.OpenStandardOutput()))
								{
									bw.Write(initialized);
								}
							}
							catch(Exception e) {
								Logger.Crash(e);
							}
						}
					);

					testThread.Start();
					testThread.Join(testTimeout);
					Thread.Sleep(1000);	// Give the async error logger a chance to output its message.
					return 40032;
				}

				// Declared outside the using so the logging lambdas can capture it; disposing the
				// writers at the end of the block closes their pipes or console streams, including
				// on every return inside it.
				var errorWriter = new BinaryWriter(errorPipeWriter ?? Console.OpenStandardError());
				using (errorWriter)
				using (var responseWriter = new BinaryWriter(responsePipe ?? Console.OpenStandardOutput()))
				using (var commandReader = new BinaryReader(requestPipeReader ?? Console.OpenStandardInput()))
				{
					// If the command line argument -re is passed, we should report the environment.
					if (reportEnvironment)
					{
						// The report goes to the console rather than the response stream, and the
						// method returns 0 here unless -v also asks for the version.
						Console.WriteLine(ReportEnvironment(driver));
						if (!reportVersion)
						{
							return 0;
						}
					}
					if (reportVersion) {
						Console.WriteLine(driver.ApiVersion);
						return 0;
					}
					// Initialize logging if the provider was initialized.
					if (initialized)
					{
						// Both this sink and the provider's log method take LogWriterLock and
						// flush after each entry, so every entry reaches the error stream whole.
						Logger.Initialize(clientId, debug,
							logEntry =>
							{
								lock (LogWriterLock)
								{
									logEntry.Write(errorWriter);
									errorWriter.Flush();
								}
							});

						// If the provider refuses the log method, an error is logged and the
						// process returns 2.
						if (!driver.SetLogMethod(
							(loggerName, logLevel, message) =>
							{
								lock (LogWriterLock)
								{
									LogEntry logEntry = null;

									try
									{
										logEntry = new LogEntry(clientId, loggerName, logLevel, message);
										logEntry.Write(errorWriter);
										errorWriter.Flush();
									}
									catch (Exception exception)
									{
										// A failure building or writing the entry is reported
										// through Logger.LoggingFailed, so the exception does not
										// propagate back into the provider.
										Logger.LoggingFailed(exception, logEntry);
									}
								}
							})
						)
						{
							Logger.Error("Unable to set log method");
							return 2;
						}
					}

					// The watchdog runs only when -p was given; GetProcessById throws when no such
					// process exists, which is logged at debug level.
					if (parentProcessId.HasValue)
					{
						try
						{
							parentProcess = Process.GetProcessById(parentProcessId.Value);
							new Thread(CheckParentProcessAlive).Start();
						}
						catch(Exception e)
						{
							Logger.Debug("GetProcessById("+parentProcessId.Value.ToString()+") - Exception: "+e);
							parentProcess = null;
						}
					}

					do
					{
						// ReadByte throws EndOfStreamException at end of stream, which Main
						// catches and turns into exit code 0, so closing the request side ends the
						// process normally.
						var command = commandReader.ReadByte();
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("Read command byte:" + command);
						}

						int timeout;
						Func<Response> handler;
						Response response;

						// Headers that set timeout and handler fall through to execution and a
						// response. CreateOperationsHandler, CacheMetadata and SettingsDefined are
						// handled inline, and continue skips the response but still checks the
						// loop condition, so without -s the process ends after one of them. Exit
						// returns 0, and an unknown byte is logged as a crash and returns 112.
						switch (command)
						{
							case (byte) RequestHeaders.ConfigureLogging:
								var configureLoggingRequest = new ConfigureLoggingRequest(commandReader);
								timeout = configureLoggingRequest.OperationTimeout;
								handler = () => { return driver.ConfigureLogging(configureLoggingRequest); };
								break;
							case (byte) RequestHeaders.CreateOperationsHandler:
								var createOperationsHandler =
									new CreateOperationsHandlerRequest(commandReader);
								CreateOperationsHandler(clientId, driver, createOperationsHandler);
								continue;
							case (byte) RequestHeaders.CacheMetadata:
								var cacheMetadataRequest = new CacheMetadataRequest(commandReader);
								driver.CacheMetadata(cacheMetadataRequest);
								continue;
							case (byte) RequestHeaders.SettingsDefined:
								var settingsDefinedRequest = new SettingsDefinedRequest(commandReader);
								DefineSettings(driver, settingsDefinedRequest);
								continue;
							case (byte) RequestHeaders.GetApiVersion:
								var getApiVersionRequest =
									new GetApiVersionRequest(commandReader);
								timeout = getApiVersionRequest.OperationTimeout;
								handler = () => { return new GetApiVersionResponse(driver.ApiVersion); };
								break;
							case (byte) RequestHeaders.IsApiInitialized:
								var isApiInitializedRequest = new IsApiInitializedRequest(commandReader);
								timeout = isApiInitializedRequest.OperationTimeout;
								handler = () => { return driver.IsApiInstalled(); };
								break;
							case (byte) RequestHeaders.GetEnvironmentReport:
								var getEnvironmentReportRequest = new GetEnvironmentReportRequest(commandReader);
								timeout = getEnvironmentReportRequest.OperationTimeout;
								handler = () => { return new GetEnvironmentReportResponse(ReportEnvironment(driver)); };
								break;
							case (byte) RequestHeaders.Exit:
								return 0;
							default:
								Logger.Crash(clientId + ": Unrecognized header byte " + command + " received");
								return 112;
						}

						// A negative timeout falls back to the configured default, while zero
						// means the handler runs on this thread with no limit.
						if (timeout < 0)
						{
							Logger.Error(clientId + ": OperationTimeout is " + timeout + ". Using a default value.");
							timeout = GlobalSettings.OperationTimeout;
						}

						if (Logger.IsDebugEnabled)
						{
							Logger.Debug(clientId + ": Command byte:" + command + "; OperationTimeout:" + timeout);
						}

						if (timeout == 0)
						{
							// No timeout.
							ExecuteOperation(handler, clientId, command, out response);
						}
						else
						{
							// With timeout.
							Response localResponse = null;
							// The worker fills localResponse through the out parameter, and it is
							// read only after Join succeeds; for example, with a timeout of 5000
							// and a handler needing 7 seconds, an OperationTimedOut error response
							// naming the command byte is sent instead.
							var thread = new Thread(() => ExecuteOperation(handler, clientId, command, out localResponse));
							thread.Start();
							if (thread.Join(timeout))
							{
								// The operation finished within the timeout.
								response = localResponse;
							}
							else
							{
								// The operation has timed out.
								response = new ErrorResponse(string.Format(CultureInfo.InvariantCulture,
									Resources.OperationTimedOut, command));

								try
								{
									// A ThreadStateException from Abort is only logged at debug
									// level, so the error response is still written.
									thread.Abort();
								}
								catch (ThreadStateException tse)
								{
									Logger.Debug(clientId + " got a ThreadStateException:" + tse);	// As we are shutting down, squelch trivial exceptions.
								}
							}
						}

						try
						{
							response.Write(responseWriter);
							// Flushing after every response lets the reader see it at once instead
							// of when the buffer fills.
							responseWriter.Flush();
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug(clientId + ": " + command + " completed.");
							}
						}
						catch (IOException ioe)
						{
							// BinaryWriter.Write() throws this if the pipe is broken.
							Logger.Warn(clientId + ": I/O exception when writing a repsonse for " + command, ioe);
						}
						catch (Exception e)
						{
							// Write() has consumed the data and apparently failed because of corruption.
							// If we loop and try to read a new header, we will crash in the worst
							// case and read crap in the best case.
							Logger.Error(clientId + ": Exception when writing a response for " + command, e);
							Logger.Crash(e);
							Thread.Sleep(3000);
							// The sleep gives the logger time to write the crash before
							// Environment.Exit ends the process with code 911.
							Environment.Exit(911);
						}
					} while (startedThroughConsole);
				}

				// Reached after the loop ends, which happens after one command when -s was not
				// given.
				return 0;
			}
			catch (EndOfStreamException)
			{
				return 0;
			}
			catch (Exception e)
			{
				// Any other failure, including a pipe Connect error, is recorded as a crash and
				// ends with code 911.
				Logger.Crash(e);
				return 911;
			}
			finally
			{
				// Stopping first lets the watchdog leave its loop at its next check, and handlers
				// still in the list are then disposed.
				Stopped = true;
				DisposeOperationHandlers();
			}
		}

		/// <summary>
		/// Converts a handler exception into an ErrorResponse, so both the inline path and the
		/// worker thread always leave a response to write.
		/// </summary>
		private static void ExecuteOperation(Func<Response> operation, string clientId, int command, out Response response)
		{
			try
			{
				response = operation();
			}
			catch (Exception e)
			{
				Logger.Error(clientId + ": An exception was thrown in the handler for " + command + ". A response will be written.", e);
				response = new ErrorResponse(e);
			}
		}

		/// <summary>
		/// Builds a text report of the running user, temporary directory, crash log path, every
		/// environment variable, the SNC library file, SAP SecureLogin registry values and the
		/// provider's addendum. Any exception yields the exception's text instead, so callers
		/// always get a string.
		/// </summary>
		private static string ReportEnvironment(DataProvider dataProvider)
		{
			try
			{
				var report = new StringBuilder(1024);
				report.Append("SAP BW Environment Report:").Append(Environment.NewLine);
				WindowsIdentity identity = WindowsIdentity.GetCurrent();
				report.Append("The running user is:").Append(identity.Name).Append(Environment.NewLine);
				report.Append("The temporary directory is:").Append(Path.GetTempPath()).Append(Environment.NewLine);
				report.Append("The unhandled exception log file is:").Append(unhandledExceptionFileName ?? string.Empty).Append(Environment.NewLine);
				report.Append("Variables:").Append(Environment.NewLine);

				foreach (System.Collections.DictionaryEntry entry in Environment.GetEnvironmentVariables())
				{
					report.Append("  ").Append(entry.Key).Append("=").Append(entry.Value).Append(Environment.NewLine);
				}

				var sncLib = (Environment.GetEnvironmentVariable("ELTENO_SNC_LIB") ?? string.Empty);
				// A value that is empty or only whitespace is left out of the report.
				if (!string.IsNullOrWhiteSpace(sncLib)) {
					bool exists = File.Exists(sncLib);
					report.Append("ELTENO_SNC_LIB value(").Append(sncLib).Append(") does").Append(exists ? string.Empty : " not").Append(" exist").Append(Environment.NewLine);
				}

				report.Append("Registry:").Append(Environment.NewLine);
				var snc = @"HKEY_CURRENT_USER\Software\SAP\SecureLogin";
				RegistryKey regKey = Registry.CurrentUser;
				// The loop starts at 1 because element 0 names the hive already opened as
				// Registry.CurrentUser, then walks Software, SAP and SecureLogin. The first
				// missing key adds a note and stops the walk, but the values below are read either
				// way.
				string[] subKeys = snc.Split('\\');
				for (int i = 1; i < subKeys.Length; ++i)
				{
					var subKey = regKey.OpenSubKey(subKeys[i]);
					if (subKey == null)
					{
						report.Append("  ").Append("No information about SNC availaible").Append(Environment.NewLine);
						break;
					}

					regKey = subKey;
				}

				snc += @"\Common\SNC";
				// Registry.GetValue returns the -1 default when the value is missing and null when
				// the key is missing, and a null appends nothing.
				report.Append("  ").Append("ServerSessionKeyMode=").Append(Registry.GetValue(snc, "ServerSessionKeyMode", -1)).Append(Environment.NewLine);
				report.Append("  ").Append("SNCMode=").Append(Registry.GetValue(snc, "SNCMode", -1)).Append(Environment.NewLine);
				report.Append("  ").Append("SNCModeSmartTryKerberosFirst=").Append(Registry.GetValue(snc, "SNCModeSmartTryKerberosFirst", -1)).Append(Environment.NewLine);
				report.Append("  ").Append("SNCServerTrustPrompt=").Append(Registry.GetValue(snc, "SNCServerTrustPrompt", -1)).Append(Environment.NewLine);
				report.Append("  ").Append("CurrentVersion=").Append(Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\SAP\\SecureLogin", "CurrentVersion", "<N/A>")).Append(Environment.NewLine);
				report.Append(dataProvider.EnvironmentReportAddendum ?? string.Empty);
				return report.ToString();
			}
			catch (Exception e)
			{
				// Concatenating with string.Empty turns the exception into its ToString text.
				return string.Empty + e;
			}
		}

		private static void CreateOperationsHandler(string clientId, DataProvider dataProvider, CreateOperationsHandlerRequest request)
		{
			// Stopped is subscribed before the handler starts so its removal from the list can
			// fire, and the connect timeout is copied at creation, so a later SettingsDefined does
			// not change it for this handler.
			var operationHandler = new OperationHandler(clientId, request.RequestPipeName, request.ResponsePipeName, dataProvider);
			operationHandler.Stopped += HandleOperationHandlerStopped;
			int pipeConnectTimeout = GlobalSettings.PipeConnectTimeout;
			new Thread(() => operationHandler.Start(pipeConnectTimeout)).Start();
			lock (OperationHandlerLock)
			{
				OperationHandlers.Add(operationHandler);
			}
		}

		private static void DefineSettings(DataProvider dataProvider, SettingsDefinedRequest request)
		{
			// Updates the shared defaults used by later commands and new handlers, logs them, and
			// then forwards the same request to the provider.
			GlobalSettings.OperationTimeout = request.OperationTimeout;
			GlobalSettings.PipeConnectTimeout = request.PipeConnectTimeout;
			GlobalSettings.TerminateProcessDelay = request.TerminateProcessDelay;
			GlobalSettings.LogSettings();
			dataProvider.SettingsDefined(request);
		}

		private static void HandleOperationHandlerStopped(OperationHandler sender, EventArgs e)
		{
			// Runs on the thread that raises Stopped; List.Remove does nothing when the handler is
			// not in the list.
			lock (OperationHandlerLock)
			{
				OperationHandlers.Remove(sender);
			}
		}

		/// <summary>
		/// Watchdog that checks every 10 seconds after a 10-second start delay and exits with 256
		/// once the parent has exited. Any exception ends the watchdog, and it is logged only when
		/// ELTENO_SAPBW_DEBUG is defined, since -d is not consulted here.
		/// </summary>
		private static void CheckParentProcessAlive()
		{
			bool debug = true;
			try
			{
				debug = Environment.GetEnvironmentVariable("ELTENO_SAPBW_DEBUG") != null;
				Thread.Sleep(10000);	// Initial wait... 
										// We are starting before parent process becomes parent
										// and that seems to make these checks fail.
				while (!Stopped)
				{
					if (parentProcess.HasExited)
					{
						Environment.Exit(256);
					}
					Thread.Sleep(10000);
				}
			}
			catch(Exception e)
			{
				if (debug)
				{
					Logger.Error("CheckParentProcessAlive failed", e);
				}
			}
		}

		private static void DisposeOperationHandlers()
		{
			OperationHandler[] operationHandlers;
			lock (OperationHandlerLock)
			{
				// The list is copied under the lock and disposed outside it, so Stopped handlers
				// that remove entries under the same lock don't change the list during the loop.
				operationHandlers = OperationHandlers.ToArray();
			}
			foreach (var operationHandler in operationHandlers)
			{
				operationHandler.Dispose();
			}
		}

		/// <summary>
		/// Subscribed only when the crash log path was set; it overwrites that file with the
		/// exception, its message and whether the runtime is terminating.
		/// </summary>
		[HandleProcessCorruptedStateExceptions, SecurityCritical]
		private static void UnhandledExceptionHandlerFile(object sender, UnhandledExceptionEventArgs args)
		{
			var fs = File.CreateText(unhandledExceptionFileName);
			fs.WriteLine("Exception object:" + args.ExceptionObject);
			fs.WriteLine("Message: " + ((Exception)args.ExceptionObject).Message);
			fs.WriteLine("Runtime terminating: " + args.IsTerminating);
			fs.Flush();
			fs.Close();
		}
	}
}
