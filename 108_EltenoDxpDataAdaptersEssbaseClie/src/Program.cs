/*
 * Runs as a child process that serves binary commands. After argument handling for version
 * reports, debug logging, sandbox looping and member-cache sizes, it reads a command byte from
 * standard input, lets the matching request type read its body, and runs the handler on a worker
 * thread. A joiner thread per command waits up to the request's timeout, and a HandlerState shared
 * by the two decides which of them writes to standard output: the handler's response or a timeout
 * error. Managed and native log entries go as binary entries to standard error. Connection and MDX
 * query handles live in maps that all handlers share.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Properties;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
	internal class Program
	{
		/// <summary>
		/// 300000 ms is five minutes, used when a request carries a zero or negative timeout.
		/// </summary>
		private const int DefaultOperationTimeout = 300000; // In ms

		/// <summary>
		/// Returns 0 on a normal end, including closed input; 1 for missing or illegal arguments; 2
		/// when the native log callback can't be set; 112 for an unknown command byte; and 911 for
		/// an unexpected exception. Threads may also end the process with 911 or 256.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine(FormatInvariant(Resources.MissingCommandLineArguments));
				return 1;
			}

			// Created once and passed to every handler, so a handle opened by one command can be
			// used by later ones.
			var connectionHandlesMap = new HandleMappings<ConnectionHandle>();
			var mdxQueryHandlesMap = new HandleMappings<MdxQueryHandle>();
			try
			{
				var clientId = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);

				// Disposed when the block ends. When the other side closes standard input,
				// ReadByte or a request constructor throws EndOfStreamException, which is caught
				// below and treated as a normal exit.
				using (var errorWriter = new BinaryWriter(Console.OpenStandardError()))
				using (var responseWriter = new BinaryWriter(Console.OpenStandardOutput()))
				using (var commandCodeReader = new BinaryReader(Console.OpenStandardInput()))
				{
					// Runs before argument parsing, so -v, -sv and command 126 can report a
					// failure together with the minimum version the native side needs.
					var apiInitialized = NativeMethods.Instance.InitializeEssbaseApi(out var minimumEssbaseVersion);

					// -sv takes exactly a server address, user name and password, as in "-sv host
					// user pw". It is checked here because the loop below would reject it, and it
					// exits with 0 whether or not the report succeeds.
					if (args.Length == 4 && args[0].Equals("-sv", StringComparison.OrdinalIgnoreCase))
					{
						if (apiInitialized)
						{
							ReportEssbaseServerVersion(args[1], args[2], args[3]);
						}
						else
						{
							Console.WriteLine(FormatInvariant(Resources.FailedToInitializeApiError, minimumEssbaseVersion));
						}
						return 0;
					}

					// Debug logging is on when this environment variable is set at all, or when -d
					// is given.
					var debugLogEnabled = Environment.GetEnvironmentVariable("ELTENO_ESS_DEBUG") != null;
					var sandboxMode = false;

					uint? cacheMaxEntryCount = null;
					uint? cacheStartingEntryCount = null;

					// Handle the arguments one by one, and pick out the info we need
					for (var i = 0; i < args.Length; i++)
					{
						var arg = args[i];
						switch (arg)
						{
							case "-v":
								if (apiInitialized)
								{
									ReportEssbaseApiVersion();
								}
								else
								{
									Console.WriteLine(FormatInvariant(Resources.FailedToInitializeApiError, minimumEssbaseVersion));
								}
								return 0;

							case "-d":
								debugLogEnabled = true;
								break;

							// -run and -s override each other, so the last one given wins. Without
							// -s, the command loop below runs once.
							case "-run": // To run a single handler 
								sandboxMode = false;
								break;

							case "-s": // To run many handlers in a loop
								sandboxMode = true;
								break;

							case "-cx": // Max entry count
								// The first check makes sure a value follows, and ++i consumes it
								// so the loop skips it. For ("-s","-cx","100") at i=1, 1 < 2,
								// args[2] parses to 100 and i becomes 2.
								if (i >= args.Length - 1 || !uint.TryParse(args[++i], out var maxEntryCount))
								{
									Console.WriteLine(FormatInvariant(Resources.IllegalCommandLineArguments));
									return 1;
								}
								cacheMaxEntryCount = maxEntryCount;
								break;

							case "-cs": // Starting entry count
								if (i >= args.Length - 1 || !uint.TryParse(args[++i], out var startingEntryCount))
								{
									Console.WriteLine(FormatInvariant(Resources.IllegalCommandLineArguments));
									return 1;
								}
								cacheStartingEntryCount = startingEntryCount;
								break;

							default:
								Console.WriteLine(FormatInvariant(Resources.IllegalCommandLineArguments));
								return 1;
						}
					}

					// Without an initialized API, Logger gets no log method, so calling its null
					// delegate throws and Logger writes each entry to its fallback temp file
					// instead.
					if (apiInitialized)
					{
						// Initialize logging
						Logger.Initialize(clientId, debugLogEnabled, (LogEntry logEntry) =>
						{
							// Both this delegate and the native one below write to errorWriter, so
							// they share this lock to keep their binary entries from interleaving.
							lock (LogWriterLock)
							{
								logEntry.Write(errorWriter);
								errorWriter.Flush();
							}
						});

						// Let the C++ side ask the Client about logging
						if (!NativeMethods.Instance.SetEssbaseLogMethod((string loggerName, LogLevel logLevel, string message) =>
						{
							// Converts the native level and writes the entry under the same lock
							// as managed entries, and any failure goes to Logger's fallback file.
							lock (LogWriterLock)
							{
								LogEntry logEntry = null;
								try
								{
									ConvertToLevel(logLevel, out var level);
									logEntry = new LogEntry(clientId, loggerName, level, message);
									logEntry.Write(errorWriter);
									errorWriter.Flush();
								}
								catch (Exception lfe)
								{
									// The delegate must not throw exceptions
									Logger.LoggingFailed(lfe, logEntry);
								}
							}
						}))
						{
							// The process stops before reading any command when the callback can't
							// be registered.
							Logger.Error("Unable to set log method");
							return 2; // Arbitrary exit code.
						}
					}

					// Caching is configured only when -cx or -cs was given, and a missing or zero
					// count gets its default. For "-cs 2000" alone, the maximum becomes 50000 and
					// the starting count stays 2000.
					if (cacheMaxEntryCount != null || cacheStartingEntryCount != null)
					{
						if (cacheMaxEntryCount == null || cacheMaxEntryCount.Value <= 0)
						{
							cacheMaxEntryCount = 50000u;
						}
						if (cacheStartingEntryCount == null || cacheStartingEntryCount.Value <= 0)
						{
							cacheStartingEntryCount = 12500u;
						}

						NativeMethods.Instance.ConfigureMembersCaching(cacheMaxEntryCount.Value, cacheStartingEntryCount.Value);
					}

					var joiners = new System.Collections.Generic.List<Thread>();
					do
					{
						// READ
						//
						var b = commandCodeReader.ReadByte();
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("Read command byte:" + b);
						}

						int operationTimeout;

						CommandHandler handler;
						// Each request constructor reads its body here on the main thread, so the
						// next ReadByte starts at the next command byte. The timeout comes from
						// the request.
						switch (b)
						{
							case 1:
								var request01 = new ConfigureLoggingRequest(commandCodeReader);
								operationTimeout = request01.OperationTimeout;
								handler = new ConfigureLoggingHandler(request01);
								break;

							case 2:
								var request02 = new DiscoverCubesRequest(commandCodeReader);
								operationTimeout = request02.OperationTimeout;
								handler = new DiscoverCubesHandler(request02, connectionHandlesMap);
								break;

							case 3:
								var request03 = new OpenConnectionRequest(commandCodeReader);
								operationTimeout = request03.OperationTimeout;
								handler = new OpenConnectionHandler(request03, connectionHandlesMap);
								break;

							case 4:
								var request04 = new ValidateConnectionRequest(commandCodeReader);
								operationTimeout = request04.OperationTimeout;
								handler = new ValidateConnectionHandler(request04, connectionHandlesMap);
								break;

							case 12:
								var request12 = new CheckOutlineRequest(commandCodeReader);
								operationTimeout = request12.OperationTimeout;
								handler = new CheckOutlineHandler(request12, connectionHandlesMap);
								break;

							case 5:
								var request05 = new LoadMetadataRequest(commandCodeReader);
								operationTimeout = request05.OperationTimeout;
								handler = new LoadMetadataHandler(request05, connectionHandlesMap);
								break;

							case 14:
								var request14 = new LoadDesignatedAccountDimensionRequest(commandCodeReader);
								operationTimeout = request14.OperationTimeout;
								handler = new LoadDesignatedAccountDimensionHandler(request14, connectionHandlesMap);
								break;

							case 6:
								var request06 = new PrepareMdxQueryRequest(commandCodeReader);
								operationTimeout = request06.OperationTimeout;
								handler = new PrepareMdxQueryHandler(request06, connectionHandlesMap, mdxQueryHandlesMap);
								break;

							case 7:
								var request07 = new ExecuteMdxQueryRequest(commandCodeReader);
								operationTimeout = request07.OperationTimeout;
								handler = new ExecuteMdxQueryHandler(request07, mdxQueryHandlesMap);
								break;

							case 8:
								var request08 = new CancelMdxQueryRequest(commandCodeReader);
								operationTimeout = request08.OperationTimeout;
								handler = new CancelMdxQueryHandler(request08, mdxQueryHandlesMap);
								break;

							case 9:
								var request09 = new ListAliasTablesRequest(commandCodeReader);
								operationTimeout = request09.OperationTimeout;
								handler = new ListAliasTablesHandler(request09, connectionHandlesMap);
								break;

							case 10:
								var request10 = new DropConnectionRequest(commandCodeReader);
								operationTimeout = request10.OperationTimeout;
								handler = new DropConnectionHandler(request10, connectionHandlesMap);
								break;

							case 11:
								var request11 = new ListCubeInformationRequest(commandCodeReader);
								operationTimeout = request11.OperationTimeout;
								handler = new ListCubeInformationHandler(request11, connectionHandlesMap);
								break;

							case 126:
								var request13 = new IsApiInitializedRequest(commandCodeReader);
								operationTimeout = request13.OperationTimeout;
								// Answered from the startup results, and the request is read only
								// to consume its body and timeout.
								handler = new IsApiInitializedHandler(apiInitialized, minimumEssbaseVersion);
								break;

							case 127:
								// Code 127 ends the process cleanly without reading a request
								// body, once the workers still writing have finished, so the
								// writers are not disposed under them.
								joiners.ForEach(j => j.Join());
								return 0;

							default:
								Logger.Crash("Unrecognized header byte " + b + " received");
								return 112;
						}

						// PROCESS
						//
						var handlerState = new HandlerState();
						// The worker and its joiner get the same HandlerState, created fresh for
						// each command. handler.Run has no timeout of its own.
						var worker = CreateThread(handlerState, _ =>
						{
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug(handler.GetType().Name + " started.");
							}

							var response = handler.Run(); // The logic in the handler does not know about worker management

							// Stop the other thread from writing its time-out response if we are here
							// Return if the other thread is already writing, i.e. "too late"
							if (!handlerState.Write())
							{
								// The joiner has already sent the timeout error, so this late
								// response is dropped.
								return;
							}

							// Write the response:
							try
							{
								// The lock is needed in sandbox mode, where workers and joiners of
								// several commands may write at once. Flush sends the whole
								// response before the lock is released.
								lock (ResponseWriterLock)
								{
									response.Write(responseWriter);
									responseWriter.Flush();
								}
								if (Logger.IsDebugEnabled)
								{
									Logger.Debug(handler.GetType().Name + " stopped.");
								}
							}
							catch (IOException e)
							{
								// An I/O failure only logs a warning. Any other failure ends the
								// process with 911 after a three-second pause.
								Logger.Warn("I/O exception when writing a response", e);
							}
							catch (Exception e)
							{
								Logger.Error("Exception in the worker thread", e);
								Logger.Crash(e);
								Thread.Sleep(3000);
								Environment.Exit(911);
							}
						});

						// For example, a request timeout of 0 or -1 is logged as an error and
						// replaced by 300000 ms.
						if (operationTimeout <= 0)
						{
							Logger.Error("OperationTimeout is " + operationTimeout + ". Using a default value.");
							operationTimeout = DefaultOperationTimeout;
						}
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("Command byte:" + b + "; OperationTimeout:" + operationTimeout);
						}
						var timeout = operationTimeout;

						var joiner = CreateThread(handlerState, _ =>
						{
							var workerFinishedInTime = worker.Join(timeout); // Wait for the worker to finish

							// We get here when the worker thread has finished, or timeout has occurred.
							// Write a response if timeout has occurred and we are the first to reach this point.
							if (!workerFinishedInTime && handlerState.Timeout())
							{
								// Timeout() wins only if the worker has not claimed the writer.
								// The caller then gets ErrorResponse -255, and the process exits
								// with 256 after three seconds while the worker may still be
								// running.
								try
								{
									// Handler timed out
									lock (ResponseWriterLock)
									{
										new ErrorResponse(-255L).Write(responseWriter);
										responseWriter.Flush();
									}
									if (Logger.IsDebugEnabled)
									{
										Logger.Debug(handler.GetType().Name + " timed out.");
									}
								}
								catch (IOException e)
								{
									Logger.Warn("I/O exception when writing a response", e);
								}
								Thread.Sleep(3000);
								Environment.Exit(256);
							}

							if (Logger.IsDebugEnabled)
							{
								Logger.Debug("Joined worker");
							}
						});

						// Started before the joiner, because Join on an unstarted thread throws
						// ThreadStateException.
						worker.Start();
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("Started worker ");
						}
						joiner.Start();
						// Finished joiners are pruned so that the list holds only live ones across
						// sandbox iterations.
						joiners.RemoveAll(j => !j.IsAlive);
						joiners.Add(joiner);
						// Outside sandbox mode, the main thread waits for this one command, then
						// the loop ends and Main returns 0.
						if (!sandboxMode)
						{
							joiner.Join();
						}
					} while (sandboxMode);
				}
				return 0;
			}
			catch (EndOfStreamException)
			{
				return 0;
			}
			catch (Exception unexcpectedException)
			{
				Logger.Crash(unexcpectedException);
				return 911;
			}
		}

		/// <summary>
		/// Maps the native levels one to one. An unknown value becomes Off and logs a warning
		/// through Logger.
		/// </summary>
		private static void ConvertToLevel(LogLevel cxxLevel, out LogLevelEnum level)
		{
			switch (cxxLevel)
			{
				case LogLevel.Trace:
					level = LogLevelEnum.Trace;
					break;
				case LogLevel.Debug:
					level = LogLevelEnum.Debug;
					break;
				case LogLevel.Info:
					level = LogLevelEnum.Info;
					break;
				case LogLevel.Warning:
					level = LogLevelEnum.Warning;
					break;
				case LogLevel.Error:
					level = LogLevelEnum.Error;
					break;
				case LogLevel.Fatal:
					level = LogLevelEnum.Fatal;
					break;
				case LogLevel.Off:
					level = LogLevelEnum.Off;
					break;
				default:
					level = LogLevelEnum.Off;
					Logger.Warn("Illegal C++ log level:" + cxxLevel + " Ignoring logging message");
					break;
			}
		}

		/// <summary>
		/// Prints the version read into a 1024-character buffer, or the error code the call
		/// returned.
		/// </summary>
		private static void ReportEssbaseApiVersion()
		{
			var bufferSize = 1024;
			var versionBuffer = new StringBuilder(bufferSize);
			if (NativeMethods.Instance.GetEssbaseApiVersion(versionBuffer, (uint)bufferSize, out var essbaseApiVersion))
			{
				Console.WriteLine(FormatInvariant(Resources.EssbaseApiVersionMessage, versionBuffer));
			}
			else
			{
				Console.WriteLine(FormatInvariant(Resources.EssbaseApiVersionError, essbaseApiVersion));
			}
		}

		private static void ReportEssbaseServerVersion(string serverAddress, string userName, string password)
		{
			var bufferSize = 1024;
			var versionBuffer = new StringBuilder(bufferSize);
			using (var connectionHandle = NativeMethods.Instance.OpenEssbaseConnection(serverAddress, userName, password, out var essbaseError))
			{
				// Prints the error from the version call, or the one from opening the connection
				// when that failed (no handle to ask).
				Console.WriteLine(connectionHandle != null && NativeMethods.Instance.GetEssbaseServerVersion(connectionHandle, versionBuffer, (uint)bufferSize, out essbaseError)
					? FormatInvariant(Resources.EssbaseServerVersionMessage, versionBuffer, serverAddress)
					: FormatInvariant(Resources.EssbaseServerVersionError, serverAddress, essbaseError));
			}
		}

		private static string FormatInvariant(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Wraps the action in a parameterless thread start so that the worker and joiner share one
		/// state instance.
		/// </summary>
		private static Thread CreateThread(HandlerState initialState, Action<HandlerState> function)
		{
			return new Thread(() => function(initialState));
		}

		/// <summary>
		/// Instance is only to be used to ensure thread actions are thread safe.
		/// </summary>
		private static readonly object LogWriterLock = new object();

		/// <summary>
		/// Serializes writes of responses to the shared output stream across commands.
		/// </summary>
		private static readonly object ResponseWriterLock = new object();

		/// <summary>
		/// This class is to ensure that only one thread writes to the output stream.
		/// </summary>
		private class HandlerState
		{
			/// <summary>
			/// The state moves once from Progressing to Writing or to TimedOut. Whichever of Write
			/// and Timeout is called first gets true, and the other gets false. Locking the
			/// instance makes the check and the change atomic.
			/// </summary>
			private enum State
			{
				Progressing = 0,
				Writing,
				TimedOut
			}

			private State state = State.Progressing;

			internal bool Write()
			{
				lock (this)
				{
					if (state == State.Progressing)
					{
						state = State.Writing;
						return true;
					}
					return false;
				}
			}

			internal bool Timeout()
			{
				lock (this)
				{
					if (state == State.Progressing)
					{
						state = State.TimedOut;
						return true;
					}
					return false;
				}
			}
		}
	}
}
