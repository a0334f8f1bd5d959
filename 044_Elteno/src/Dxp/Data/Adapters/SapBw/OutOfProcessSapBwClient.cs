/*
 * Runs a SAP BW client as a separate executable and talks to it over three named pipes per
 * instance: requests go out, responses and log entries come back. SetUpClient must run first: it
 * launches the executable in test mode, tries an impersonating subprocess before a normal one, and
 * stores the result in static fields that every later constructor reads. Each instance starts its
 * own subprocess and waits up to the configured connect timeout for the pipes to connect. It then
 * exchanges header-byte framed requests and responses through one shared writer and reader.
 * Operation proxies get their own pipe pair by asking the subprocess over the main request pipe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using log4net;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Elteno.Dxp.Data.Adapters.Internals;
using EltenoCoreProperties = Elteno.Dxp.Data.Adapters.SapBw.Properties.Settings;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	/// <summary>
	/// An implementation of SapBwClient intended to run in a separate process.
	/// </summary>
	internal sealed class OutOfProcessSapBwClient : SapBwClient
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(OutOfProcessSapBwClient));

		/// <summary>
		/// Shared by all instances and written only by SetUpClient, so a constructor run before
		/// SetUpClient starts a normal, non-impersonating subprocess.
		/// </summary>
		private static bool useImpersonation;
		private static bool loadUserProfile;

		/// <summary>
		/// Stays 0 when construction fails before the subprocess is connected, so log messages then
		/// show "SapBwClient#0".
		/// </summary>
		private readonly int processId;
		private readonly NamedPipeServerStream requestPipe;
		private readonly BinaryWriter commandWriter;

		private readonly NamedPipeServerStream responsePipe;
		private readonly BinaryReader responseReader;

		private readonly NamedPipeServerStream logPipe;
		private readonly BinaryReader logReader;

		/// <summary>
		/// Null when the subprocess could not be started or connected; IsApiInstalled reports false
		/// in that case.
		/// </summary>
		private Subprocess process;
		private bool disposed;
		/// <summary>
		/// Volatile so the background logging thread sees the value that Dispose sets on another
		/// thread.
		/// </summary>
		private volatile bool stopLogging = false;

		/// <summary>
		/// Never throws: every failure is logged and leaves process null, and the readonly writer
		/// and readers stay unassigned.
		/// </summary>
		private OutOfProcessSapBwClient()
		{
			try
			{
				var bwClientExecutable = GetExecutable();
				// A GUID without dashes is 32 hex characters, so names such as "Req" plus that
				// suffix are unique per instance and several subprocesses can run side by side.
				var uniqueProcessId = Guid.NewGuid().ToString().Replace("-", string.Empty);
				var requestPipeName = "Req" + uniqueProcessId;
				var responsePipeName = "Resp" + uniqueProcessId;
				var logPipeName = "Log" + uniqueProcessId;

				var clientArguments = new StringBuilder(64);
				// With the ODBO interface the arguments read "-odbo -s -p <this process id> -in
				// Req… -out Resp… -log Log…"; the executable uses these names to open the client
				// ends of the pipes.
				clientArguments.Append(SapBwClientManager.BapiNativeInterface ? "-bapi" : "-odbo");
				clientArguments.Append(" -s")
					.Append(" -p ").Append(Process.GetCurrentProcess().Id);
				clientArguments.Append(" -in ").Append(requestPipeName).Append(" -out ").Append(responsePipeName)
					.Append(" -log ").Append(logPipeName);

				Subprocess clientProcess;
				if (useImpersonation)
				{
					clientProcess = new ImpersonatingSubprocess(loadUserProfile);
				}
				else
				{
					clientProcess = new NormalSubprocess();
				}
				clientProcess.SetStartInfo(bwClientExecutable, clientArguments.ToString());
				// PATH must be adjusted before Start, because the child takes its environment when
				// it is launched.
				UpdateEnvironmentVariables(clientProcess);
				// Subscribed before Start so that an immediate exit of the child is still
				// reported.
				clientProcess.Exited += HandleExitedProcess;
				if (!clientProcess.Start())
				{
					Logger.Error("The SapBwClient subprocess did not start: " + bwClientExecutable);
					clientProcess.Dispose();
					process = null;
					return;
				}

				// The server ends are created after the child starts. WaitForConnection blocks, so
				// it runs on a separate thread that can be given up after the timeout.
				requestPipe = new NamedPipeServerStream(requestPipeName, PipeDirection.Out);
				responsePipe = new NamedPipeServerStream(responsePipeName, PipeDirection.In);
				logPipe = new NamedPipeServerStream(logPipeName, PipeDirection.In);
				var setupConnections = new Thread(() =>
				{
					try
					{
						requestPipe.WaitForConnection();
						responsePipe.WaitForConnection();
						logPipe.WaitForConnection();
					}
					catch (Exception exc)
					{
						// The thread ends either way, so a connection error here does not by
						// itself make the Join below time out.
						Logger.Debug("Failed to connect to sub-process", exc);
					}
				});
				setupConnections.Start();
				// Takes this branch only when the thread is still blocked after ConnectTimeout,
				// meaning at least one pipe never got a client.
				if (!setupConnections.Join(EltenoCoreProperties.Default.ConnectTimeout))
				{
					setupConnections.Abort();
					requestPipe.Close();
					responsePipe.Close();
					logPipe.Close();
					Logger.Error("Could not establish connections with the SapBwClient subprocess: " + bwClientExecutable);
					clientProcess.Dispose();
					process = null;
					return;
				}

				// The fields are assigned only on this success path; Dispose relies on process
				// being non-null to know the writer and readers exist.
				this.processId = clientProcess.Id;
				this.commandWriter = new BinaryWriter(requestPipe);
				this.responseReader = new BinaryReader(responsePipe);
				this.logReader = new BinaryReader(logPipe);
				this.process = clientProcess;
				Logger.Debug("The SapBwClient sub-process " + processId + " has started " + bwClientExecutable);
			}
			catch (IOException ioExc)
			{
				Logger.Error("I/O exception when creating SapBwClient#" + processId, ioExc);
				process = null;
			}
			catch (Exception exc)
			{
				Logger.Error("Error creating SapBwClient#" + processId, exc);
				process = null;
			}
		}

		~OutOfProcessSapBwClient()
		{
			Dispose(false);
		}

		/// <inheritdoc />
		internal override string ClientId
		{
			get
			{
				// The operating system id of the subprocess in invariant culture, or "0" when
				// construction failed.
				return processId.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Factory method for creating an instance.
		/// </summary>
		/// <returns>the instance</returns>
		internal static SapBwClient Create()
		{
			return new OutOfProcessSapBwClient();
		}

		/// <summary>
		/// Checks if the SAP BW native client can be used to create an instance.
		/// </summary>
		/// <returns>true if the instances can be created, otherwise false</returns>
		internal static bool SetUpClient()
		{
			// The setting is compared in upper case, so "off" and "OFF" both skip impersonation.
			// "LOADUSERPROFILE" impersonates with the user profile loaded, and any other value
			// impersonates without it.
			var impersonationMode = EltenoCoreProperties.Default.Impersonation.ToUpperInvariant();
			if (!"OFF".Equals(impersonationMode, StringComparison.Ordinal))
			{
				loadUserProfile = "LOADUSERPROFILE".Equals(impersonationMode, StringComparison.Ordinal);
				// The test subprocess is disposed once the check finishes; only the chosen mode is
				// kept.
				using (Subprocess clientProcess = new ImpersonatingSubprocess(loadUserProfile))
				{
					if (Setup(clientProcess))
					{
						useImpersonation = true;
						return true;
					}
				}
			}

			// Reached when impersonation is off or its test failed, so a failed impersonated test
			// falls back to a normal subprocess.
			using (Subprocess clientProcess = new NormalSubprocess())
			{
				if (Setup(clientProcess))
				{
					useImpersonation = false;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Tries to reconnect with a different client instance after a connection failure with the current instance.
		/// </summary>
		/// <param name="operationProxy">the operation proxy</param>
		/// <returns>true if succeeded, otherwise false</returns>
		internal bool Reconnect(OutOfProcessSapBwClientOperationProxy operationProxy)
		{
			// Reuses the proxy's existing pipe names and fails at once when the subprocess has
			// already exited.
			return !IsExited && TryEstablishConnection(operationProxy.RequestPipeName, operationProxy.ResponsePipeName, operationProxy);
		}

		/// <inheritdoc />
		protected override SapBwClientOperationProxy CreateSapBwClientOperationProxy()
		{
			// Each proxy gets its own pipe pair, so operations do not share the main request and
			// response pipes.
			string uniqueId = Guid.NewGuid().ToString().Replace("-", string.Empty);
			string requestPipeName = "Req" + uniqueId;
			string responsePipeName = "Resp" + uniqueId;
			var newClientProxy = new OutOfProcessSapBwClientOperationProxy(requestPipeName, responsePipeName, this);
			if (TryEstablishConnection(requestPipeName, responsePipeName, newClientProxy))
			{
				return newClientProxy;
			}
			else
			{
				// On failure the proxy is disposed here and callers receive null instead of an
				// unconnected proxy.
				newClientProxy.Dispose();
				return null;
			}
		}

		/// <inheritdoc />
		protected override void CacheMetadataCore(long connectionHandle, string catalogName, string cubeName, string keyDate, CubeMetadata metadata)
		{
			// Fire-and-forget: no response is read, and an I/O failure is only logged, so callers
			// cannot tell whether caching happened.
			var request = new CacheMetadataRequest(connectionHandle, catalogName, cubeName, keyDate, metadata.IsSapBwDimensionsIncluded, metadata.CacheData);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();
			}
			catch (IOException exc)
			{
				Logger.Error("CacheMetadata: I/O error for SapBwClient#" + processId, exc);
			}
		}

		/// <inheritdoc />
		protected override void ExitCore()
		{
			// Unsubscribing before sending Exit keeps the expected exit from going through
			// HandleExitedProcess and NotifyExitedClient.
			process.Exited -= HandleExitedProcess;
			IsExited = true;
			try
			{
				commandWriter.Write((byte)RequestHeaders.Exit);
				commandWriter.Flush();
			}
			catch (IOException exc)
			{
				Logger.Debug("Exit: I/O error for SapBwClient#" + processId, exc);
			}
		}

		/// <inheritdoc />
		protected override bool ConfigureNativeLoggingCore(LogLevelEnum defaultLogLevel, Dictionary<string, LogLevelEnum> logLevelConfiguration, int operationTimeout)
		{
			var logConfiguration = new ConfigureLoggingRequest(defaultLogLevel, logLevelConfiguration, operationTimeout);
			try
			{
				logConfiguration.Write(commandWriter);
				commandWriter.Flush();

				// Read response.
				byte header = responseReader.ReadByte();
				// True means success. Error is followed by an error payload that is read, logged
				// and turned into false. Any other byte throws an IOException, which the catch
				// below logs and turns into false.
				switch (header)
				{
					case (byte)ResponseHeaders.True:
						{
							return true;
						}
					case (byte)ResponseHeaders.Error:
						{
							var errorResponse = new ErrorResponse(responseReader);
							Logger.Error(errorResponse.ErrorMessage);
							return false;
						}
					default:
						{
							throw new IOException("Illegal header byte for the Configure Logging response:" + header);
						}
				}
			}
			catch (IOException exc)
			{
				Logger.Error("ConfigureNativeLogging: I/O error for SapBwClient#" + processId, exc);
				return false;
			}
		}

		/// <inheritdoc />
		protected override void StartLogging()
		{
			// A background thread, so it does not keep the host process alive; it runs until
			// stopLogging is set or the log pipe ends.
			new Thread(HandleLogging) { Name = "SAP BW Client " + processId + " Logging Thread", IsBackground = true }.Start();
		}

		/// <inheritdoc />
		protected override bool PropagateSettingsCore(int operationTimeout, int pipeConnectTimeout, int terminateProcessDelay, int connectionIdleTime)
		{
			// No response is read, so true only means the request was written and flushed.
			var definedSettings = new SettingsDefinedRequest(operationTimeout, pipeConnectTimeout, terminateProcessDelay, connectionIdleTime);
			try
			{
				definedSettings.Write(commandWriter);
				commandWriter.Flush();
				return true;
			}
			catch (IOException exc)
			{
				Logger.Error("PropagateSettings: I/O error for SapBwClient#" + processId, exc);
				return false;
			}
		}

		/// <inheritdoc />
		protected override bool IsApiInstalled(int operationTimeout)
		{
			// Guards against a failed constructor, where the writer and reader were never created.
			if (process == null)
			{
				return false;
			}

			// Write request.
			var request = new IsApiInitializedRequest(operationTimeout);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				// Read response.
				byte header = responseReader.ReadByte();
				switch (header)
				{
					case (byte)ResponseHeaders.True:
						// The environment report is a second request and response on the same
						// pipes; it is sent only after this response has been fully read.
						if (Logger.IsDebugEnabled)
						{
							LogProcessEnvironment(operationTimeout);
						}
						return true;
					case (byte)ResponseHeaders.Error:
						// The error payload must be read even when debug logging is off, so the
						// response stream stays aligned for the next request.
						var errorResponse = new ErrorResponse(responseReader);
						if (Logger.IsDebugEnabled)
						{
							string message;
							if (string.IsNullOrEmpty(errorResponse.ErrorMessage))
							{
								message = "SapBwClient sub-process " + processId + ": Initalizing the SAP BW API returned the error code " + errorResponse.ErrorCode;
							}
							else
							{
								message = "SapBwClient sub-process " + processId + ": Initalizing the SAP BW API returned the error: " + errorResponse.ErrorMessage;
							}
							Logger.Debug(message);
							LogProcessEnvironment(operationTimeout);
						}
						return false;
					default:
						throw ExceptionHelper.IOException("Illegal header byte for the IsApiInitialized request:" + header);
				}
			}
			catch (EndOfStreamException)
			{
				// This might happen if a sub-process is run in a different
				// session than the main process due to user impersonation.
				Logger.Debug("The SapBwClient sub-process " + processId + " failed to initialize the native SAP BW API");
				return false;
			}
			catch (IOException ioExc)
			{
				// EndOfStreamException derives from IOException and is caught first above, so only
				// other I/O failures are logged here at error level.
				Logger.Error("SapBwClient.IsApiInstalled(" + processId + ") failed", ioExc);
				return false;
			}
		}

		/// <inheritdoc />
		protected override void LogSapBwVersion(int operationTimeout)
		{
			// Only logs: an Error response is logged and the method returns normally without
			// reporting failure.
			var request = new GetApiVersionRequest(operationTimeout);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				// Read response.
				byte header = responseReader.ReadByte();
				switch (header)
				{
					case (byte)ResponseHeaders.GetApiVersion:
						{
							var response = new GetApiVersionResponse(responseReader);
							Logger.Debug(response.VersionMessage);
						}
						break;
					case (byte)ResponseHeaders.Error:
						{
							var errorResponse = new ErrorResponse(responseReader);
							Logger.Error(errorResponse.ErrorMessage);
						}
						break;
					default:
						throw ExceptionHelper.IOException("Illegal header byte for the GetApiVersion request:" + header);
				}
			}
			catch (IOException ioExc)
			{
				Logger.Error("SapBwClient.LogSapBwVersion(" + processId + ") failed", ioExc);
			}
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// Makes repeated calls, including from the finalizer after an explicit Dispose, do
			// nothing.
			if (disposed)
			{
				return;
			}

			// Set first so the logging loop stops at its next check instead of reading again after
			// the reader is disposed.
			stopLogging = true;

			try
			{
				if (process != null)
				{
					// Unsubscribing before Kill keeps a deliberate kill from being reported as an
					// unexpected exit.
					process.Exited -= HandleExitedProcess;
					try
					{
						if (!process.HasExited)
						{
							process.Kill();
						}
					}
					catch (Win32Exception exc)
					{
						// Already stopped.
						Logger.Debug(exc);
					}
					catch (NotSupportedException exc)
					{
						// Remote process.
						Logger.Debug(exc);
					}
					catch (InvalidOperationException exc)
					{
						// Request to stop a process which is not started.
						Logger.Debug(exc);
					}

					process.Dispose();
					process = null;

					// The writer and readers exist only when construction succeeded, which is
					// exactly when process was non-null.
					commandWriter.Dispose();
					responseReader.Dispose();
					logReader.Dispose();
				}
				// The pipes are released separately because they can exist even when construction
				// failed after creating them.
				if (requestPipe != null)
				{
					requestPipe.Dispose();
				}
				if (responsePipe != null)
				{
					responsePipe.Dispose();
				}
				if (logPipe != null)
				{
					logPipe.Dispose();
				}
			}
			catch (Exception exc)
			{
				Logger.Warn("An exception was thrown when disposing SapBwClient process " + processId, exc);
			}
			// Set even when cleanup threw, so cleanup is not retried and the base class is still
			// disposed.
			disposed = true;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Starts the client executable in test mode with the given process type and checks whether it initializes.
		/// </summary>
		/// <param name="clientProcess">process</param>
		/// <returns>true if the test process reported a successful initialization, otherwise false</returns>
		private static bool Setup(Subprocess clientProcess)
		{
			// Declared outside the try so the outer finally can dispose them whether setup
			// succeeded, failed or threw.
			NamedPipeServerStream pipe1 = null;
			NamedPipeServerStream pipe2 = null;
			NamedPipeServerStream pipe3 = null;
			try
			{
				var bwClientExecutable = GetExecutable();
				var uniqueProcessId = Guid.NewGuid().ToString().Replace("-", string.Empty);
				var requestPipeName = "Req" + uniqueProcessId;
				var responsePipeName = "Resp" + uniqueProcessId;
				var logPipeName = "Log" + uniqueProcessId;

				var clientArguments = new StringBuilder(64);
				clientArguments.Append(SapBwClientManager.BapiNativeInterface ? "-bapi" : "-odbo");
				// "-test" is followed by the connect timeout value, so the executable receives it
				// as an argument, unlike the normal "-s" start used by the constructor.
				clientArguments.Append(" -test ").Append(EltenoCoreProperties.Default.ConnectTimeout)
					.Append(" -p ").Append(Process.GetCurrentProcess().Id);
				clientArguments.Append(" -in ").Append(requestPipeName).Append(" -out ").Append(responsePipeName)
					.Append(" -log ").Append(logPipeName);
				clientProcess.SetStartInfo(bwClientExecutable, clientArguments.ToString());
				UpdateEnvironmentVariables(clientProcess);
				if (!clientProcess.Start())
				{
					return false;
				}

				// PipeOptions.Asynchronous is required for the BeginWaitForConnection calls below.
				pipe1 = new NamedPipeServerStream(requestPipeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
				pipe2 = new NamedPipeServerStream(responsePipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
				pipe3 = new NamedPipeServerStream(logPipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
				bool initialized = false;

				try
				{
					CancellationTokenSource source = new CancellationTokenSource();
					CancellationToken token = source.Token;
					Thread setupConnections = new Thread(new ThreadStart(() =>
					{
						try
						{
							// One manual-reset event per pipe. Each callback sets its event
							// whether the connection succeeded or failed, so WaitAll returns once
							// all three callbacks have run.
							WaitHandle[] waitHandles = new WaitHandle[] { new EventWaitHandle(false, EventResetMode.ManualReset),
								new EventWaitHandle(false, EventResetMode.ManualReset), new EventWaitHandle(false, EventResetMode.ManualReset)};
							//exceptions in AsyncSetupConnection are handled / logged
							AsyncSetupConnection(pipe1, waitHandles[0]);
							AsyncSetupConnection(pipe2, waitHandles[1]);
							AsyncSetupConnection(pipe3, waitHandles[2]);
							WaitHandle.WaitAll(waitHandles);
							// After a timeout the main thread has cancelled, killed the process
							// and is closing the pipes, so reading would be pointless.
							if (!token.IsCancellationRequested)
                            {
								var reader = new BinaryReader(pipe2);
								// The test result is a single boolean the child writes on the
								// response pipe; an exception here leaves initialized false.
								initialized = reader.ReadBoolean();
							}
						}
						catch (Exception exc)
						{
							// This usually happens if the setup failed.
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug("Finding out type of process: Do not use (connect problems): " + clientProcess.GetType().Name, exc);
							}
						}
					}));
					setupConnections.Start();
					// If the worker finished in time, the test child is expected to exit by
					// itself; WaitForExit has no timeout here.
					if (setupConnections.Join(EltenoCoreProperties.Default.ConnectTimeout))
					{
						clientProcess.WaitForExit();
					}
					else
					{
						// On timeout the worker may still be blocked. Closing the pipes in the
						// finally below makes the pending callbacks end with
						// ObjectDisposedException and set their events.
						source.Cancel();
						try
						{
							clientProcess.Kill();
						}
						catch (Exception exc)
						{
							//can occur if process has already exited
							Logger.Debug("Failed to kill process " + clientProcess.Id + " (startup)", exc);
						}
						return false;
					}
				}
				finally
				{
					try
					{
						pipe1.Close();
					}
					catch (Exception exc)
					{
						Logger.Debug("Failed to close pipe1", exc);
					}
					try
					{
						pipe2.Close();
					}
					catch (Exception exc)
					{
						Logger.Debug("Failed to close pipe2", exc);
					}
					try
					{
						pipe3.Close();
					}
					catch (Exception exc)
					{
						Logger.Debug("Failed to close pipe3", exc);
					}
				}
				// Written by the worker thread and read here only after Join has returned true.
				return initialized;
			}
			catch (Exception exc)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("Finding out type of process: Do not use: " + clientProcess.GetType().Name, exc);
				}
				return false;
			}
			finally
			{
				// Dispose after the Close calls above is harmless. It also covers exceptions
				// thrown before the inner try, when the pipes were never closed.
				if (pipe1 != null)
					pipe1.Dispose();
				if (pipe2 != null)
					pipe2.Dispose();
				if (pipe3 != null)
					pipe3.Dispose();
			}
		}

		/// <summary>
		/// The event is passed as the async state and read back from ar.AsyncState. It is set after
		/// EndWaitForConnection whatever its outcome, so a waiting WaitAll cannot hang on a failed
		/// pipe.
		/// </summary>
		private static void AsyncSetupConnection(NamedPipeServerStream pipe, WaitHandle eventHandle)
		{
			pipe.BeginWaitForConnection(ar =>
			{
				try
				{
					pipe.EndWaitForConnection(ar);
				}
				catch (ObjectDisposedException)
				{
					//nothing to do here, happens whenever the pipes are disposed while this code is still trying to connect - for example if a
					//client established a connection without starting a process (as it happens with impersonated processes)
				}
				catch (Exception exception)
				{
					Logger.Debug("Exception in WaitForSetupConnection(...):", exception);
				}

				try
				{
					(ar.AsyncState as EventWaitHandle).Set();
				}
				catch (Exception exc)
				{
					Logger.Debug("EventWaitHandle.Set() exception:", exc);
				}
			}, eventHandle);
		}

		/// <summary>
		/// Looks for the client executable next to the executing assembly. With an empty location,
		/// Path.Combine returns the bare file name, which resolves against the current directory.
		/// </summary>
		private static string GetExecutable()
		{
			string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
			string assemblyPath;
			if (string.IsNullOrEmpty(assemblyLocation))
			{
				Logger.Debug("The executing assembly for SAP BW was not found.");
				assemblyPath = string.Empty;
			}
			else
			{
				var assemblyDirectory = new FileInfo(assemblyLocation).Directory;
				assemblyPath = assemblyDirectory == null ? string.Empty : assemblyDirectory.FullName;
			}
			var executablePath = Path.Combine(assemblyPath, "Elteno.Dxp.Data.Adapters.SapBw.Client.exe");
			// A missing file is only logged; the later Start call fails and its caller reports the
			// failure.
			if (!File.Exists(executablePath))
			{
				Logger.Debug(executablePath + " was not found.");
			}
			return executablePath;
		}

		/// <summary>
		/// Takes BapiLibPathEnvironmentVariable from the current process and prepends it to the
		/// child's PATH. For example, value "A" and PATH "B" give "A" + Path.PathSeparator + "B",
		/// while an empty PATH gives just "A".
		/// </summary>
		private static void UpdateEnvironmentVariables(Subprocess clientProcess)
		{
			string variablePath = Environment.GetEnvironmentVariable(BapiLibPathEnvironmentVariable);
			if (!string.IsNullOrWhiteSpace(variablePath))
			{
				var path = clientProcess.EnvironmentVariables["PATH"];
				path = !string.IsNullOrWhiteSpace(path) ? variablePath + Path.PathSeparator + path : variablePath;
				clientProcess.EnvironmentVariables["PATH"] = path;
			}
		}
		/// <summary>
		/// First tells the subprocess, over the main request pipe, to create a handler for the
		/// given pipe names, then lets the proxy connect to them. Any exception is logged and
		/// returned as false.
		/// </summary>
		private bool TryEstablishConnection(string requestPipeName, string responsePipeName, SapBwClientOperationProxy clientProxy)
		{
			try
			{
				// Provide the proxy with the pipe names to make the sub-process create an OnDemandOperationsHandler.
				var connectHandler = new CreateOperationsHandlerRequest(requestPipeName, responsePipeName);
				connectHandler.Write(commandWriter);
				commandWriter.Flush();
				return clientProxy.Connect();
			}
			catch (Exception exc)
			{
				Logger.Error("SapBwClient#" + processId + " " + requestPipeName + ", " + responsePipeName + ": Could not establish connections with the SapBwClient subprocess", exc);
				return false;
			}
		}

		/// <summary>
		/// Each entry starts with a header byte; LogEntry bodies are parsed and forwarded to this
		/// logger. An unknown byte is logged and reading continues with the next byte.
		/// </summary>
		private void HandleLogging()
		{
			while (!stopLogging)
			{
				try
				{
					byte header = logReader.ReadByte();
					if (header == (byte)ResponseHeaders.LogEntry)
					{
						CommonMethods.Log(new LogEntry(logReader), typeof(SapBwClient), Logger);
					}
					else
					{
						Logger.Error("SapBwClient#" + processId + " HandleLogging() got a bad header byte " + header + "(" + (char)header + ")");
					}
				}
				catch (EndOfStreamException)
				{
					Logger.Debug("SapBwClient#" + processId + " got EOF in HandleLogging()");
					// End of stream means the subprocess closed its log pipe, so the thread ends.
					break;
				}
				catch (ObjectDisposedException)
				{
					//the log reader was disposed, which means we don't need to log anymore - this can happen whenever the log reader and the logging thread are disposed at slightly different points in time
					Logger.Debug("SapBwClient#" + processId + ": disposed log reader in HandleLogging()");
					break;
				}
				catch (Exception exc)
				{
					// Other errors do not end the loop; it keeps reading until stopLogging, end of
					// stream or disposal.
					Logger.Error("SapBwClient#" + processId + " failed in HandleLogging()", exc);
				}
			}
		}

		/// <summary>
		/// Handles the subprocess Exited event: marks the client exited, optionally logs the exit
		/// code, then calls NotifyExitedClient.
		/// </summary>
		private void HandleExitedProcess(object sender, EventArgs e)
		{
			IsExited = true;
			if (Logger.IsDebugEnabled)
			{
				// Note that the sender may be null if this method is called after the process is disposed.
				string exitCode;
				Subprocess exitingProcess = sender as Subprocess;
				if (exitingProcess != null)
				{
					try
					{
						// ExitCode can throw when the process object is no longer usable, in which
						// case the suffix is left empty.
						exitCode = " with return code " + exitingProcess.ExitCode;
					}
					catch (Exception)
					{
						exitCode = string.Empty;
					}
				}
				else
				{
					exitCode = string.Empty;
				}
				Logger.Debug("SapBwClient#" + processId + " exited" + exitCode);
			}

			NotifyExitedClient();
		}

		/// <summary>
		/// Called only from IsApiInstalled with debug logging on. It follows the same header
		/// protocol, and Error and unknown headers are only logged.
		/// </summary>
		private void LogProcessEnvironment(int operationTimeout)
		{
			// Write request.
			var request = new GetEnvironmentReportRequest(operationTimeout);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				// Read response.
				byte header = responseReader.ReadByte();
				switch (header)
				{
					case (byte)ResponseHeaders.GetEnvironmentReport:
						{
							var response = new GetEnvironmentReportResponse(responseReader);
							Logger.Debug(response.EnvironmentReport);
						}
						break;
					case (byte)ResponseHeaders.Error:
						{
							var errorResponse = new ErrorResponse(responseReader);
							Logger.Error(errorResponse.ErrorMessage);
						}
						break;
					default:
						throw ExceptionHelper.IOException("Illegal header byte for the GetEnvironmentReport request:" + header);
				}
			}
			catch (IOException ioExc)
			{
				Logger.Error("SapBwClient.LogProcessEnvironment(" + processId + ") failed", ioExc);
			}
		}
	}
}
