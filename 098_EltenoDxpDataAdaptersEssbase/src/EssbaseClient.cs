/*
 * Runs a separate helper executable and talks to it over its redirected standard streams with a
 * binary request/reply protocol. Each request object is written to stdin and flushed, then one
 * header byte read from stdout selects how the rest of the reply is parsed. Create starts the
 * process and checks that the native API initialized; only then does it start a background thread
 * that turns log entries arriving on stderr into log4net messages. Callers open a connection to
 * get a native handle and register it under a string id with AssociateConnection; metadata,
 * outline and MDX query calls then look it up through the shared connectionMappings dictionary.
 * Native error codes become DataAdapterMethodError values, and I/O failures are logged and
 * reported as unknown connection errors rather than thrown.
 */
using log4net.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;
using Elteno.Dxp.Data.Adapters.Essbase.Properties;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	// EssbaseClient spawns a C++ subprocess to access Essbase.
	internal sealed class EssbaseClient : IDisposable
	{
		/// <summary>
		/// Both this variable and DXP_EPM_HOME are read in the constructor, and they are applied to
		/// the child environment only when both are non-blank.
		/// </summary>
		internal const string EssbasePathEnvironmentVariable = "DXP_ESSBASEPATH";
		internal const string OracleEpmHomeEnvironmentVariable = "DXP_EPM_HOME";

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(EssbaseClient));

		internal delegate void ExitedClientEventHandler(object sender, EventArgs args);

		internal delegate void DroppedConnectionEventHandler(EssbaseClient sender, string connectionId);

		/// <summary>
		/// Assigned only after a successful Start. It stays 0 if construction fails earlier, so log
		/// lines from a failed construction show EssbaseClient#0.
		/// </summary>
		private readonly int processId;
		/// <summary>
		/// Maps caller-chosen connection ids to native handles returned by TryOpenConnection. Only
		/// AssociateConnection adds entries; DropConnection removes them, and so does
		/// IsValidConnection on an Error reply. Access is not synchronized.
		/// </summary>
		private readonly Dictionary<string, long> connectionMappings = new Dictionary<string, long>();

		/// <summary>
		/// These wrap the child's stdin, stdout and stderr. They stay null when the process fails
		/// to start, and the request methods use them without a null check, so only instances
		/// returned by Create should be used.
		/// </summary>
		private readonly BinaryWriter commandWriter;
		private readonly BinaryReader responseReader;
		private readonly BinaryReader logReader;

		private Process process;
		private bool disposed;

		/// <summary>
		/// Marked volatile because Dispose writes it on the caller's thread while the logging
		/// thread reads it. The loop checks it only between reads, so a blocked ReadByte must end
		/// through EOF or ObjectDisposedException.
		/// </summary>
		private volatile bool stopLogging;

		/// <summary>
		/// Does not throw. Any failure is logged and leaves the process field null, which
		/// IsCApiInstalled reports as false, so Create discards the instance.
		/// </summary>
		private EssbaseClient()
		{
			try
			{
				string dllDirectory;
				string executingAssembly = Assembly.GetExecutingAssembly().Location;

				if (string.IsNullOrEmpty(executingAssembly))
				{
					Logger.Debug(
						"The executing assembly for Oracle Essbase was not found.");
					dllDirectory = string.Empty;
				}
				else
				{
					var di = new System.IO.FileInfo(executingAssembly).Directory;
					// Falls back to an empty directory, and then Path.Combine below yields just
					// the bare executable file name.
					dllDirectory = di == null ? string.Empty : di.FullName; ;
				}

				var client = Path.Combine(dllDirectory, "Elteno.Dxp.Data.Adapters.Essbase.Client.exe");

				// Checking if it exists in current folder
				if (!File.Exists(client))
				{
					// A missing executable is only logged. Construction continues, and the
					// resulting Start failure is caught by the catch blocks below.
					Logger.Debug(client + " was not found.");
				}

				// Example: MembersCacheSize 5000 and MembersCacheShrink 500 produce the arguments
				// "-s -cx 5000 -cs 500". Both values come straight from application settings.
				var argsBuilder =
					new StringBuilder(64)
					.Append("-s -cx ")
					.Append(Settings.Default.MembersCacheSize)
					.Append(" -cs ")
					.Append(Settings.Default.MembersCacheShrink);

				// All three streams are redirected because they carry the protocol: stdin for
				// requests, stdout for replies, stderr for log entries. Redirection requires
				// UseShellExecute false. This local shadows the field, which is assigned only
				// after Start succeeds.
				var process = new Process
				{
					StartInfo =
					{
						FileName = client,
						Arguments = argsBuilder.ToString(),
						UseShellExecute = false,
						CreateNoWindow = true,
						RedirectStandardInput = true,
						RedirectStandardOutput = true,
						RedirectStandardError = true
					}
				};

				var essbasePath = Environment.GetEnvironmentVariable(EssbasePathEnvironmentVariable);
				var oracleEpmHome = Environment.GetEnvironmentVariable(OracleEpmHomeEnvironmentVariable);

				// If both environment variables were set, apply them to the EssbaseClient process
				if (!string.IsNullOrWhiteSpace(essbasePath) && !string.IsNullOrWhiteSpace(oracleEpmHome))
				{
					// These changes apply only to the child's start info; the current process
					// environment is untouched.
					process.StartInfo.EnvironmentVariables["ESSBASEPATH"] = essbasePath;
					process.StartInfo.EnvironmentVariables["EPM_ORACLE_HOME"] = oracleEpmHome;

					// Inject the library paths in both ESSBASEPATH and DXP_EPM_HOME to the PATH environment variable
					var essbaseBin = Path.Combine(essbasePath, "bin");
					var epmHomeBin = Path.Combine(oracleEpmHome, "bin");
					// Example: with ESSBASEPATH E and EPM home O on Windows, PATH becomes
					// "E\bin;O\bin;" followed by the inherited PATH, so both bin folders are
					// searched first.
					var injectedPath = essbaseBin + Path.PathSeparator + epmHomeBin;

					var currentPath = process.StartInfo.EnvironmentVariables["PATH"];

					// When no PATH was inherited, the injected pair alone becomes PATH, with no
					// trailing separator.
					if (!string.IsNullOrWhiteSpace(currentPath))
					{
						injectedPath = injectedPath + Path.PathSeparator + currentPath;
					}
					process.StartInfo.EnvironmentVariables["PATH"] = injectedPath;

					// Also override ARBORPATH if it happened to already exist.
					if (process.StartInfo.EnvironmentVariables.ContainsKey("ARBORPATH"))
					{
						process.StartInfo.EnvironmentVariables["ARBORPATH"] = essbasePath;
					}
				}

				// The handler is subscribed and events enabled before Start, so even an immediate
				// exit raises HandleExitedProcess.
				process.Exited += HandleExitedProcess;
				process.EnableRaisingEvents = true;

				// Start returns false when no new process was started. The early return leaves all
				// stream fields null.
				if (!process.Start())
				{
					Logger.Error("The EssbaseClient subprocess did not start: " + client);
					process.Dispose();
					this.process = null;
					return;

				}

				processId = process.Id;
				// BinaryWriter and BinaryReader wrap the raw base streams, bypassing the text
				// encoders of StandardInput and StandardOutput so protocol bytes pass through
				// unchanged.
				commandWriter = new BinaryWriter(process.StandardInput.BaseStream);
				responseReader = new BinaryReader(process.StandardOutput.BaseStream);
				logReader = new BinaryReader(process.StandardError.BaseStream);

				// The field is set last, so a non-null process implies the three stream wrappers
				// exist.
				this.process = process;

				Logger.Debug("The EssbaseClient sub-process " + this.process.Id + " has started " + client);
			}
			catch (IOException ioe)
			{
				Logger.Error("I/O exception when creating EssbaseClient#" + processId, ioe);
				// The try block's local is out of scope here, so this assigns the field. processId
				// may still be 0 in the log line above.
				process = null;
			}
			catch (Exception e)
			{
				Logger.Error("Error creating EssbaseClient#" + processId, e);
				process = null;
			}
		}

		/// <summary>
		/// Runs only if Dispose was never called. It takes the same path as Dispose(true),
		/// including killing a still-running child.
		/// </summary>
		~EssbaseClient()
		{
			Dispose(false);
		}

		internal int ProcessId
		{
			get { return processId; }
		}

		internal event ExitedClientEventHandler OnExitedClient;

		internal event DroppedConnectionEventHandler OnDroppedConnection;

		/// <summary>
		/// Returns the dictionary's live key view. Enumerating it while DropConnection or
		/// IsValidConnection removes an entry throws InvalidOperationException.
		/// </summary>
		internal IEnumerable<string> Connections
		{
			get { return connectionMappings.Keys; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The only way to build an instance, since the constructor is private. The timeout is
		/// passed to the native initialization request. The logging thread starts only after that
		/// request succeeds. On any failure this disposes the client and returns null, so callers
		/// must check for null.
		/// </summary>
		internal static EssbaseClient Create(int isApiInitializedTimeout)
		{
			var client = new EssbaseClient();
			if (client.IsCApiInstalled(isApiInitializedTimeout))
			{
				Logger.Debug("Started EssbaseClient sub-process " + client.process.Id);
				client.StartLogging();
				return client;
			}

			Logger.Debug("Unable to start EssbaseClient");
			client.Dispose();
			return null;
		}

		internal void AssociateConnection(string connectionId, long connectionHandle)
		{
			// Overwrites any earlier handle stored under the same id. The stored handle is what
			// every id-based request later sends to the child.
			connectionMappings[connectionId] = connectionHandle;
		}

		/// <summary>
		/// Sends the exit request to the EssbaseClient subprocess.
		/// </summary>
		internal void Exit()
		{
			try
			{
				// Only the one-byte Exit header is sent and no reply is read, so this returns
				// before the child ends. The exit is observed through HandleExitedProcess.
				commandWriter.Write((byte) RequestHeaders.Exit);
				commandWriter.Flush();
			}
			catch (IOException ioe)
			{
				Logger.Error("Exit: I/O error for EssbaseClient#" + processId, ioe);
			}
		}

		/// <summary>
		/// Converts each logger's log4net level to the native enum and sends them in one request,
		/// together with a default level derived from this class's own logger. An unconvertible
		/// level returns false before anything is written.
		/// </summary>
		internal bool ConfigureNativeLogging(IDictionary<string, Level> essbaseLoggerConfiguration,
			int operationTimeout)
		{
			var transferEssbaseLoggerConfiguration = new Dictionary<string, LogLevelEnum>();
			foreach (var loggerConfiguration in essbaseLoggerConfiguration)
			{
				LogLevelEnum level;
				if (!TryConvertToLogLevel(loggerConfiguration.Value, out level))
				{
					Logger.Error("Incorrect log level " + loggerConfiguration.Value + " for " +
					             loggerConfiguration.Key);
					return false;
				}
				transferEssbaseLoggerConfiguration[loggerConfiguration.Key] = level;
			}

			var request = new ConfigureLoggingRequest(GetDefaultLogLevel(), transferEssbaseLoggerConfiguration, operationTimeout);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				// One header byte decides the reply: True means success, Error is followed by an
				// ErrorResponse payload, and any other value is a protocol violation.
				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.True:
						{
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var error = new ErrorResponse(responseReader);
							var msg = string.Format(CultureInfo.CurrentCulture, Resources.EssbaseError,
								error.ErrorCode);

							Logger.Error(msg);
							return false;
						}

					default:
						{
							// Thrown inside the try, so the catch below turns it into a false
							// result. Any bytes after the bad header are left unread on stdout.
							throw new IOException("Illegal header byte for the Configure Logging request:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("ConfigureNativeLogging: I/O error for EssbaseClient#" + processId, ioe);
				return false;
			}
		}

		internal bool DiscoverCubes(string connectionId, int operationTimeout,
			out IDictionary<string, SortedSet<string>> result, out DataAdapterMethodError error)
		{
			// connectionId must already be mapped. An unknown id throws KeyNotFoundException
			// before anything is written, and this method does not catch it.
			var transferRequest = new DiscoverCubesRequest(connectionMappings[connectionId], operationTimeout);

			try
			{
				transferRequest.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte)ResponseHeaders.DiscoverCubes:
						{
							var transferResponse = new DiscoverCubesResponse(responseReader);
							result = transferResponse.Result;
							error = null;
							return true;
						}

					case (byte)ResponseHeaders.Error:
						{
							var ex = new ErrorResponse(responseReader);
							// On an Error reply, result is an empty dictionary rather than null;
							// the I/O path below does the same.
							result = new Dictionary<string, SortedSet<string>>();
							error = CreateError(ex);
							return false;
						}

					default:
						{
							throw ExceptionHelper.IOException("Illegal header byte for the DiscoverCubes response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("DiscoverCubes: I/O error for EssbaseClient#" + processId, ioe);
				result = new Dictionary<string, SortedSet<string>>();
				// Any I/O failure on the pipes maps to an unknown connection error carrying the
				// exception message.
				error = DataAdapterMethodError.CreateConnectionUnknownError(ioe.Message);
				return false;
			}
		}

		/// <summary>
		/// Uses EssbaseClient#Login to get a working connection from an host.
		/// </summary>
		/// <param name="serverAddress">
		/// The server address, e.g. "http://localhost:19000/aps/Essbase?" for OLAPServer services.
		/// </param>
		/// <param name="authenticationSettings">The username and password</param>
		/// <param name="applicationName">Essbase application name</param>
		/// <param name="cubeName">Essbase cube name</param>
		/// <param name="connection">The connection handle, if everything is fine.</param>
		/// <returns>Returns true if login was successful.</returns>
		internal bool TryOpenConnection(string serverAddress, AdapterCredentialsValue authenticationSettings,
			string applicationName, string cubeName, int operationTimeout, out long connection,
			out DataAdapterMethodError error)
		{
			// Null credentials are sent as a no-authentication settings object with empty username
			// and password instead of failing.
			var request = new OpenConnectionRequest(serverAddress,
				new AuthenticationSettings(
					authenticationSettings != null,
					authenticationSettings != null ? authenticationSettings.Username : string.Empty,
					authenticationSettings != null ? authenticationSettings.Password : string.Empty),
				applicationName, cubeName, operationTimeout);

			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.OpenConnection:
						{
							var res = new OpenConnectionResponse(responseReader);
							// The handle is only returned, not added to connectionMappings. The
							// caller must register it with AssociateConnection before using any
							// id-based method.
							connection = res.ConnectionHandle;
							error = null;
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var ex = new ErrorResponse(responseReader);
							// Every failure path returns 0 as the handle.
							connection = 0;
							error = CreateError(ex);
							return false;
						}

					default:
						{
							throw new IOException("Illegal header byte for the Open Connection response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("TryOpenConnection: I/O error for EssbaseClient#" + processId, ioe);
				connection = 0;
				error = DataAdapterMethodError.CreateConnectionUnknownError(ioe.Message);
				return false;
			}
		}

		internal void DropConnection(string connectionId, int operationTimeout)
		{
			// The mapping is removed and OnDroppedConnection raised before the native drop request
			// is sent, so listeners clean up even if the request then fails. Failures after that
			// point are only logged and never reported to the caller.
			var connection = connectionMappings[connectionId];

			// Remove the mapping and report it to clients so that it can clean up the associated queries & results
			connectionMappings.Remove(connectionId);

			OnDroppedConnection.Invoke(this, connectionId);

			// Drop this connection
			var request = new DropConnectionRequest(connection, operationTimeout);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.True:
						{
							break;
						}

					case (byte) ResponseHeaders.Error:
						{
							var response = new ErrorResponse(responseReader);
							if (Logger.IsDebugEnabled)
							{
								var debugStart = "DropConnection: Dropping connection " + connection +
								                 " for EssbaseClient#" + processId + " failed. ";
								// When the code is 0, the reply's message text is logged instead
								// of the code.
								if (response.ErrorCode != 0)
								{
									Logger.Debug(debugStart + "Error code " + response.ErrorCode);
								}
								else
								{
									Logger.Debug(debugStart + " Error: " + response.ErrorMessage);
								}
							}
							break;
						}

					default:
						{
							throw new IOException("Illegal header byte for the Drop Connection response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("DropConnection: I/O error for EssbaseClient#" + processId, ioe);
			}
		}

		/// <summary>
		/// Checks whether the connection is still valid. An invalid connection is removed from the mappings.
		/// </summary>
		internal bool IsValidConnection(string connectionId, int operationTimeout)
		{
			// Any Error reply removes the mapping, but unlike DropConnection this raises no
			// OnDroppedConnection event and sends no drop request. An I/O failure returns false
			// and keeps the mapping.
			var connection = connectionMappings[connectionId];

			var request = new ValidateConnectionRequest(connection, operationTimeout);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.True:
						return true;

					case (byte) ResponseHeaders.Error:
						{
							var response = new ErrorResponse(responseReader);

							// Remove the mapping
							connectionMappings.Remove(connectionId);

							if (Logger.IsDebugEnabled)
							{
								var debugStart = "IsValidConnection: Connection " + connection +
								                 " for EssbaseClient#" + processId + " is no longer valid. ";

								if (response.ErrorCode != 0)
								{
									Logger.Debug(debugStart + "Error code " + response.ErrorCode);
								}
								else
								{
									Logger.Debug(debugStart + " Error: " + response.ErrorMessage);
								}
							}

							return false;
						}

					default:
						{
							throw new IOException("Illegal header byte for the Validate Connection response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("IsValidConnection: I/O error for EssbaseClient#" + processId, ioe);
				return false;
			}
		}

		internal bool LoadMetadata(string connectionId, bool useAliases, string aliasTableName, int operationTimeout,
			out OutlineMetadata metadata, out DataAdapterMethodError error)
		{
			// Follows the same request and header pattern as the other id-based calls. metadata is
			// null on every failure path.
			var connection = connectionMappings[connectionId];
			var request = new LoadMetadataRequest(connection, useAliases, aliasTableName, operationTimeout);

			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.LoadMetadata:
						{
							var response = new LoadMetadataResponse(responseReader);
							metadata = response.Metadata;
							error = null;
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var ex = new ErrorResponse(responseReader);
							metadata = null;
							error = CreateError(ex);
							return false;
						}

					default:
						{
							throw new IOException("Illegal header byte for the Load Metadata response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("LoadMetadata: I/O error for EssbaseClient#" + processId + " and connection " + connection,
					ioe);
				metadata = null;
				error = DataAdapterMethodError.CreateConnectionUnknownError(ioe.Message);
				return false;
			}
		}

		internal bool LoadDesignatedAccountDimension(string connectionId, string dimensionName, bool useAliases,
			string aliasTableName,
			int operationTimeout, out OutlineMetadata metadata, out DataAdapterMethodError error)
		{
			// Loads a single named dimension with the same alias options as LoadMetadata, and
			// returns it in the same OutlineMetadata type.
			var connection = connectionMappings[connectionId];
			var request =
				new LoadDesignatedAccountDimensionRequest(connection, dimensionName, useAliases, aliasTableName,
					operationTimeout);

			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.LoadDesignatedAccountDimension:
						{
							var response = new LoadDesignatedAccountDimensionResponse(responseReader);
							metadata = response.Metadata;
							error = null;
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var ex = new ErrorResponse(responseReader);
							metadata = null;
							error = CreateError(ex);
							return false;
						}

					default:
						{
							throw new IOException("Illegal header byte for the Load Designated Account Dimension response:" +
							                      header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("LoadDesignatedAccountDimension: I/O error for EssbaseClient#" + processId +
				             " and connection " + connection, ioe);
				metadata = null;
				error = DataAdapterMethodError.CreateConnectionUnknownError(ioe.Message);
				return false;
			}
		}

		internal bool ListDatabaseInformation(string connectionId, string applicationName, string databaseName,
			int operationTimeout, out DatabaseInformation databaseInformation,
			out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			// Sends a list-alias-tables request. The reply's table names and active alias table
			// are wrapped into a DatabaseInformation.
			var request = new ListAliasTablesRequest(connection, applicationName, databaseName, operationTimeout);

			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.ListAliasTables:
						{
							var response = new ListAliasTablesResponse(responseReader);
							databaseInformation = new DatabaseInformation(response.AliasTableNames,
								response.ActiveAliasTable);
							error = null;
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var ex = new ErrorResponse(responseReader);
							databaseInformation = null;
							error = CreateError(ex);
							return false;
						}

					default:
						{
							throw new IOException("Illegal header byte for the List Alias Table response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("ListDatabaseInformation: I/O error for EssbaseClient#" + processId + " and connection " +
				             connection, ioe);
				databaseInformation = null;
				error = DataAdapterMethodError.CreateConnectionUnknownError(ioe.Message);
				return false;
			}
		}

		internal bool CheckOutline(string connectionId, bool useAliases, string aliasTableName, int operationTimeout,
			out bool hasAccountDimension,
			out DimensionNameInformation[] allDimensions, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new CheckOutlineRequest(connection, useAliases, aliasTableName, operationTimeout);

			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.CheckOutline:
						{
							var response = new CheckOutlineResponse(responseReader);

							hasAccountDimension = response.HasAccountDimension;

							// Transfer records are copied in order, so index i matches in both
							// arrays. An empty reply yields an empty array.
							allDimensions = new DimensionNameInformation[response.DimensionNameDataArray.Length];

							for (var i = 0; i < response.DimensionNameDataArray.Length; i++)
							{
								var dimensionNameData = response.DimensionNameDataArray[i];
								allDimensions[i] = new DimensionNameInformation(dimensionNameData.Name,
									dimensionNameData.Alias,
									dimensionNameData.UniqueName, dimensionNameData.Description);
							}

							error = null;
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var ex = new ErrorResponse(responseReader);
							// On failure, hasAccountDimension defaults to true and allDimensions
							// to an empty array, never null.
							hasAccountDimension = true;
							allDimensions = new DimensionNameInformation[0]; // Empty array
							error = CreateError(ex);
							return false;
						}

					default:
						{
							throw new IOException("Illegal header byte for the Check Outline response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("CheckOutline: I/O error for EssbaseClient#" + processId + " and connection " + connection,
					ioe);
				hasAccountDimension = true;
				allDimensions = new DimensionNameInformation[0]; // Empty array
				error = DataAdapterMethodError.CreateConnectionUnknownError(ioe.Message);
				return false;
			}
		}

		internal bool PrepareQuery(string mdxQueryString, string connectionId, bool useAliases, string aliasTableName,
			int operationTimeout, out MdxQuery mdxQuery,
			out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];

			var request =
				new PrepareMdxQueryRequest(connection, mdxQueryString, useAliases, aliasTableName, operationTimeout);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.PrepareMdxQuery:
						{
							var response = new PrepareMdxQueryResponse(responseReader);
							// The MdxQuery keeps the native query handle, the connection id and
							// this client, which ties it to this process.
							mdxQuery = new MdxQuery(response.QueryHandle, connectionId, this);
							error = null;
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var ex = new ErrorResponse(responseReader);
							mdxQuery = null;
							error = CreateError(ex);
							return false;
						}

					default:
						{
							throw new IOException("Illegal header byte for the Prepare MDX Query response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("PrepareQuery: I/O error for EssbaseClient#" + processId + " and connection " + connection,
					ioe);
				mdxQuery = null;
				error = DataAdapterMethodError.CreateConnectionUnknownError(ioe.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns true in two cases: a result arrived, or the query was cancelled. When cancelled,
		/// queryResult is null and isCancelled is true, so callers must check isCancelled before
		/// using the result.
		/// </summary>
		internal bool ExecuteQuery(long mdxQueryHandle, int operationTimeout, out MdxQueryResult queryResult,
			out bool isCancelled,
			out DataAdapterMethodError error)
		{
			var request = new ExecuteMdxQueryRequest(mdxQueryHandle, operationTimeout);
			// Set up front so every path, including the I/O catch, leaves it false unless a cancel
			// code is matched below.
			isCancelled = false;

			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();

				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.ExecuteMdxQuery:
						{
							var response = new ExecuteMdxQueryResponse(responseReader);
							queryResult = response.QueryResult;
							error = null;
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var ex = new ErrorResponse(responseReader);
							queryResult = null;

							// Handle MDX Query cancelling
							switch (ex.ErrorCode)
							{
								// Code -256 is reported as a successful cancellation with no
								// error, logged at Debug level.
								case -256:
								{
									// We consider this to be a successful cancel rather than an error.
									Logger.Debug("ExecuteQuery: Cancelled query EssbaseClient#" + processId + " and query " + mdxQueryHandle);
									isCancelled = true;
									error = null;
									return true;
								}

								// Code 1024015 is also reported as a cancellation with no error,
								// but logged as a warning.
								case 1024015:
								{
									Logger.Warn("ExecuteQuery: Cancelled query EssbaseClient#" + processId + " and query " + mdxQueryHandle + " by Essbase error code " + 1024015);
									// This is the result of a successful cancel, no exception thrown
									isCancelled = true;
									error = null;
									return true;
								}

								default:
								{
									error = CreateError(ex);
									return false;
								}
							}

						}

					default:
						{
							throw new IOException("Illegal header byte for the Execute MDX Query response:" + header);
						}
				}
			}
			catch (IOException ioe)
			{
				Logger.Error("ExecuteQuery: I/O error for EssbaseClient#" + processId + " and query " + mdxQueryHandle,
					ioe);
				queryResult = null;
				error = DataAdapterMethodError.CreateConnectionUnknownError(ioe.Message);
				return false;
			}
		}

		internal void CancelQuery(long mdxQueryHandle, int operationTimeout)
		{
			// Only writes and flushes the request. No reply is read here, and I/O errors are
			// logged rather than returned.
			var request = new CancelMdxQueryRequest(mdxQueryHandle, operationTimeout);
			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();
			}
			catch (IOException ioe)
			{
				Logger.Error("CancelQuery: I/O error for EssbaseClient#" + processId + " and query " + mdxQueryHandle,
					ioe);
			}
		}

		private static LogLevelEnum GetDefaultLogLevel()
		{
			// Start at Off and retry until finding the 'defaultLevel'
			var vals = (LogLevelEnum[]) Enum.GetValues(typeof(LogLevelEnum));
			var defaultLevel = LogLevelEnum.Off;
			for(var i = vals.Length-1; i >= 0; i--)
			{
				// The loop index itself is cast to the enum, so values are visited by numeric
				// value from 0 to Length-1, not through the vals array.
				var level = (LogLevelEnum) i;
				Level lev;
				ConvertToLevel(level, out lev);
				if (Logger.Logger.IsEnabledFor(lev))
				{
					defaultLevel = level;
				}
			}

			return defaultLevel;
		}

		/// <summary>
		/// Any value outside the seven known members yields Level.Off and an error log. In
		/// HandleLogging, such an entry is still passed to Log at level Off.
		/// </summary>
		private static void ConvertToLevel(LogLevelEnum cxxLevel, out Level level)
		{
			if (cxxLevel == LogLevelEnum.Trace)
			{
				level = Level.Trace;
				return;
			}

			if (cxxLevel == LogLevelEnum.Debug)
			{
				level = Level.Debug;
				return;
			}

			if (cxxLevel == LogLevelEnum.Info)
			{
				level = Level.Info;
				return;
			}

			if (cxxLevel == LogLevelEnum.Warning)
			{
				level = Level.Warn;
				return;
			}

			if (cxxLevel == LogLevelEnum.Error)
			{
				level = Level.Error;
				return;
			}

			if (cxxLevel == LogLevelEnum.Fatal)
			{
				level = Level.Fatal;
				return;
			}

			if (cxxLevel == LogLevelEnum.Off)
			{
				level = Level.Off;
				return;
			}

			level = Level.Off;

			Logger.Error("Illegal C++ log level:" + cxxLevel + " Ignoring logging message");
		}

		private static bool TryConvertToLogLevel(Level level, out LogLevelEnum cxxLevel)
		{
			// Compares against the predefined log4net levels only. Any other Level yields Off and
			// false, which makes ConfigureNativeLogging abort.
			if (level == Level.Trace)
			{
				cxxLevel = LogLevelEnum.Trace;
			}
			else if (level == Level.Debug)
			{
				cxxLevel = LogLevelEnum.Debug;
			}
			else if (level == Level.Info)
			{
				cxxLevel = LogLevelEnum.Info;
			}
			else if (level == Level.Warn)
			{
				cxxLevel = LogLevelEnum.Warning;
			}
			else if (level == Level.Error)
			{
				cxxLevel = LogLevelEnum.Error;
			}
			else if (level == Level.Fatal)
			{
				cxxLevel = LogLevelEnum.Fatal;
			}
			else if (level == Level.Off)
			{
				cxxLevel = LogLevelEnum.Off;
			}
			else
			{
				cxxLevel = LogLevelEnum.Off;
				return false;
			}
			return true;
		}

		private static DataAdapterMethodError CreateError(ErrorResponse essbaseError)
		{
			// Essbase timeout errors look like this: Error code: -255 NATIVE
			// OLAPCANCELCOMMAND: Command Canceled
			// We treat error -255 especially and ignore its ErrorMessage

			switch (essbaseError.ErrorCode)
			{
				case -255:
					{
						// EssbaseTimeout is formatted with no arguments, so only its literal text
						// is used.
						var networkMessage = string.Format(CultureInfo.CurrentCulture, Resources.EssbaseTimeout);
						Logger.Debug(networkMessage);

						return DataAdapterMethodError.CreateQueryTimeoutError(string.Empty, networkMessage);
					}

				case 1024016: // Server Shutdown in Progress 
					{
						var networkMessage = string.Format(CultureInfo.CurrentCulture, Resources.EssbaseError,
							essbaseError.ErrorCode);
						Logger.Debug(networkMessage);

						return DataAdapterMethodError.CreateQueryTimeoutError(string.Empty, networkMessage);
					}

				case 1030818: // Invalid Server Login
					{
						var msg = string.Format(CultureInfo.CurrentCulture,
							Resources.InvalidServerLoginError,
							essbaseError.ErrorCode);

						Logger.Debug(msg);
						return DataAdapterMethodError.CreateConnectionHostError(msg);
					}

				case 1051293: // Invalid User Credentials
					{
						var msg = string.Format(CultureInfo.CurrentCulture,
							Resources.InvalidUserCredentialsLoginError,
							essbaseError.ErrorCode);

						Logger.Debug(msg);
						return DataAdapterMethodError.CreateConnectionLoginError(msg);
					}

				case 1200723:
					{
						return DataAdapterMethodError.CreateQueryTransformationComplexityError();
					}

				default:
					{
						if (essbaseError.ErrorCode == 1260052 // MDX_INVALID_MAXROWS
							|| essbaseError.ErrorCode == 1260054) // MDX_INVALID_MAXCOLUMNS
						{
							var msg = string.Format(CultureInfo.CurrentCulture,
								Resources.EssbaseError,
								essbaseError.ErrorCode);

							Logger.Debug(msg);
							return DataAdapterMethodError.CreateQueryTransformationError(msg);
						}

						var message = string.Format(CultureInfo.CurrentCulture, Resources.EssbaseError,
							essbaseError.ErrorCode);
						Logger.Error(message);
						return DataAdapterMethodError.CreateConnectionUnknownError(message);
					}
			}
		}

		private void StartLogging()
		{
			// Starts one background thread per client, so logging does not keep the application
			// alive.
			new Thread(HandleLogging)
			{
				Name = "Essbase Client " + processId + " Logging Thread",
				IsBackground = true
			}.Start();
		}

		/// <summary>
		/// Reads framed log entries from the child's stderr until EOF, disposal of the reader, or
		/// stopLogging. Each entry is forwarded to this class's logger.
		/// </summary>
		private void HandleLogging()
		{
			while (!stopLogging)
			{
				try
				{
					var header = logReader.ReadByte();
					switch (header)
					{
						case (byte) ResponseHeaders.LogEntry:
							{
								var response = new LogEntry(logReader);
								// Example: logger name "cube", client id 7 and message "x" produce
								// "[cube@EssbaseClient#7] - x".
								var message = "[" + response.LoggerName + "@EssbaseClient#" + response.ClientId + "] - " +
								              response.Message;
								Level level;
								ConvertToLevel(response.LogLevel, out level);
								Logger.Logger.Log(typeof(EssbaseClient), level, message, null);
								break;
							}
						default:
							{
								// A bad header consumes only that one byte; the loop then keeps
								// reading without trying to resynchronize.
								Logger.Error("EssbaseClient#" + processId + " HandleLogging() got a bad header byte " +
								             header + "(" + (char) header + ")");
								break;
							}
					}
				}
				catch (EndOfStreamException)
				{
					Logger.Debug("EssbaseClient#" + processId + " got EOF in HandleLogging()");
					break;
				}
				catch (ObjectDisposedException)
				{
					Logger.Debug("EssbaseClient#" + processId + ": disposed log reader in HandleLogging()");
					break;
				}
				catch (Exception e)
				{
					// Other exceptions are logged and the loop continues, so a failure that
					// repeats on every read keeps logging until stopLogging is set.
					Logger.Error("EssbaseClient#" + processId + " failed in HandleLogging()", e);
				}
			}
		}

		private void HandleExitedProcess(object sender, EventArgs e)
		{
			// Raised by Process when the child ends, whether through Exit, the Kill in Dispose, or
			// on its own. ExitCode is read inside a try because reading it can throw.
			if (Logger.IsDebugEnabled)
			{
				var postFix = string.Empty;
				var proc = sender as Process;
				if (proc != null)
				{
					try
					{
						postFix = " with return code " + proc.ExitCode;
					}
					catch (Exception)
					{
						postFix = string.Empty;
					}
				}

				Logger.Debug("EssbaseClient#" + processId + " exited" + postFix);
			}

			if (OnExitedClient != null)
			{
				// Subscribing is optional; this client is passed as the sender.
				OnExitedClient.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Calls Essbase API Initialize, which is a requirement to access any other Essbase APIs.
		/// </summary>
		private bool IsCApiInstalled(int operationTimeout)
		{
			// A null process from a failed constructor returns false without touching the null
			// streams. EndOfStream below means the child closed stdout before replying.
			if (process == null)
			{
				return false;
			}

			var request = new IsApiInitializedRequest(operationTimeout);

			try
			{
				request.Write(commandWriter);
				commandWriter.Flush();


				var header = responseReader.ReadByte();
				switch (header)
				{
					case (byte) ResponseHeaders.True:
						{
							// Done
							return true;
						}

					case (byte) ResponseHeaders.Error:
						{
							var response = new ErrorResponse(responseReader);
							// Code 1030019 is logged with its own resource message; every other
							// code is logged with the code itself.
							if (response.ErrorCode == 1030019)
							{
								Logger.Debug(Resources.IncompatibeOracleEssbaseApiVersions);
							}
							else
							{
								Logger.Debug("EssbaseClient sub-process " + process.Id +
								             ": Initializing the Essbase API returned the Essbase error code " +
								             response.ErrorCode);
							}
							return false;
						}

					default:
						{
							throw ExceptionHelper.IOException("Illegal header byte for the IsApiInitialized request:" + header);
						}
				}
			}
			catch (EndOfStreamException)
			{
				Logger.Debug("The EssbaseClient sub-process " + this.process.Id +
				             " failed to initialize the native Essbase C API");
				return false;
			}
			catch (IOException ioe)
			{
				Logger.Error("EssbaseClient.IsCApiInstalled(" + this.process.Id + ") failed", ioe);
				return false;
			}
		}

		private void Dispose(bool disposing)
		{
			// Makes repeated calls no-ops. The same cleanup runs whether disposing is true or
			// false.
			if (disposed)
			{
				return;
			}

			// Set first so the logging loop stops at its next check. Killing the child closes its
			// stderr, which lets a blocked ReadByte end on EOF.
			stopLogging = true;

			try
			{
				if (process != null)
				{
					try
					{
						// Exceptions from HasExited or Kill, such as the process having already
						// ended, are only logged, so disposal continues.
						if (!process.HasExited)
						{
							process.Kill();
						}
					}
					catch (Win32Exception e)
					{
						Logger.Debug(e);
					}
					catch (NotSupportedException e)
					{
						Logger.Debug(e);
					}
					catch (InvalidOperationException e)
					{
						Logger.Debug(e);
					}

					process.Dispose();
					process = null;

					// Streams are disposed only when a process existed; after a failed
					// construction they were never created.
					commandWriter.Dispose();
					responseReader.Dispose();
					logReader.Dispose();
				}
			}
			catch (Exception e)
			{
				Logger.Warn("An exception was thrown when disposing an EssbaseClient process", e);
			}

			// Set even if cleanup threw, so a later Dispose or the finalizer does not retry.
			disposed = true;
		}
	}
}
