/*
 * Forwards SAP BW adapter operations to a separate process over two named pipes, with this process
 * as the pipe server: one pipe carries requests out and the other carries responses back in.
 * ConnectCore has to succeed before any exchange, because it creates the BinaryWriter and
 * BinaryReader that every request shares. Each query operation runs a private method through
 * Execute. When that method reports a lost connection, Execute waits, asks the owning client to
 * reconnect this proxy and runs it again. Each private query method writes one request, flushes
 * it, reads a single header byte and then parses the matching result, a cancel marker or an error
 * record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	using DataTable = System.Data.DataTable;
	/// <summary>
	/// One instance owns one request/response pipe pair and one reader/writer pair. Every exchange
	/// is a write followed by a blocking read of the reply on that pair, so two exchanges on the
	/// same proxy must not interleave, or one would read the other's header.
	/// </summary>
	internal sealed class OutOfProcessSapBwClientOperationProxy : SapBwClientOperationProxy
	{
		/// <summary>
		/// Thrown only from the lambdas in the query operations below, when a private method
		/// reports a lost connection. Execute catches it and turns it into a wait, a reconnect and
		/// a retry, so it does not leave Execute.
		/// </summary>
		[Serializable]
		public class ConnectionLostException : Exception
		{
			internal ConnectionLostException() : base() {}
			/// <summary>
			/// Deserialization constructor that goes with the Serializable attribute, so the
			/// exception can be rebuilt from serialized data.
			/// </summary>
			protected ConnectionLostException(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		}
		
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly int operationRetries;	// The number of retries to attempt in case of connection issues before aborting the command
		private readonly int waitBeforeRetry;	// Time in ms to wait before each connection retry
		private readonly OutOfProcessSapBwClient client;
		/// <summary>
		/// Taken from the client once, in the constructor. Each private method indexes it with the
		/// string id from SapBwClient.GetConnectionId to get the long handle it sends in its
		/// request.
		/// </summary>
		private readonly ConnectionMappings connectionMappings;
		/// <summary>
		/// The two pipe fields are null until ConnectCore runs and are null again after Dispose.
		/// They are server ends, which the subprocess opens by name.
		/// </summary>
		private NamedPipeServerStream requestPipe;
		/// <summary>
		/// Built on requestPipe only after both pipes have connected. Its null state therefore
		/// marks a proxy that never connected.
		/// </summary>
		private BinaryWriter requestWriter;
		private NamedPipeServerStream responsePipe;
		private BinaryReader responseReader;
		/// <summary>
		/// Set only after every resource below has been released without an exception. This makes
		/// Dispose run at most once to completion.
		/// </summary>
		private bool disposed;
		
		/// <summary>
		/// The retry count and the wait are read from settings once, here. A settings change does
		/// not affect a proxy that already exists.
		/// </summary>
		internal OutOfProcessSapBwClientOperationProxy(string requestPipeName, string responsePipeName,
			OutOfProcessSapBwClient client)
		{
			this.operationRetries = Properties.Settings.Default.OperationRetries;
			this.waitBeforeRetry = Properties.Settings.Default.RetryWait;
			RequestPipeName = requestPipeName;
			ResponsePipeName = responsePipeName;
			this.client = client;
			this.connectionMappings = this.client.ConnectionMappings;
		}
		
		/// <summary>
		/// The finalizer runs the same cleanup as an explicit Dispose. Dispose(bool) does not
		/// branch on its argument.
		/// </summary>
		~OutOfProcessSapBwClientOperationProxy()
		{
			Dispose(false);
		}
		
		internal string RequestPipeName { get; }
		internal string ResponsePipeName { get; }
		/// <summary>
		/// For example, client id 7 and request pipe name "req1" give "SapBwClientProxy#7@req1".
		/// Every log line and protocol error message in this class carries this id.
		/// </summary>
		internal override string LogId { get { return $"SapBwClientProxy#{client.ClientId}@{RequestPipeName}"; } }
		internal override SapBwClient Client { get { return client; } }
		protected override bool IsDisposedCore { get { return disposed; } }
		
		/// <summary>
		/// Returns false and releases both pipes when the subprocess does not open both of them
		/// within ConnectTimeout. On success it leaves the writer and reader ready for use.
		/// </summary>
		protected override bool ConnectCore()
		{
			// The request pipe is write-only from this side and the response pipe is read-only.
			// This matches the single BinaryWriter and BinaryReader created at the end.
			requestPipe = new NamedPipeServerStream(RequestPipeName, PipeDirection.Out);
			responsePipe = new NamedPipeServerStream(ResponsePipeName, PipeDirection.In);
			// Wait for client to connect
			var reqPipe = requestPipe;
			var respPipe = responsePipe;
			// WaitForConnection blocks without a timeout. Running it on its own thread lets Join
			// put a bound on the wait.
			Thread t = new Thread(() =>
			{
				try
				{
					// The connections are awaited in sequence: request pipe first, then response
					// pipe. The subprocess has to open them in that order, or the second wait
					// never begins.
					reqPipe.WaitForConnection();
					respPipe.WaitForConnection();
				}
				catch (Exception e)
				{
					// An exception here only ends the thread and is logged at debug level. The
					// timeout check below sees it as a finished thread, not a timeout.
					Logger.Debug("Failed to connect to sub-process", e);
				}
			});
			t.Start();
			// Join returns false only when the thread is still blocked after the configured
			// ConnectTimeout. That is the timeout path below.
			if (!t.Join(Properties.Settings.Default.ConnectTimeout))
			{
				// Both pipes are disposed after the abort, so the blocked waits cannot leave live
				// server pipes behind. The fields keep pointing at the disposed pipes. IsValidCore
				// then reports false through its ObjectDisposedException catch.
				t.Abort();
				requestPipe.Dispose();
				responsePipe.Dispose();
				Logger.Error($"{RequestPipeName}, {ResponsePipeName}: Could not establish connections with the SapBwClient subprocess");
				return false;
			}
			// The writer and reader are created only after both waits have finished. Operations
			// that run after a failed connect have no stream to use.
			requestWriter = new BinaryWriter(requestPipe);
			responseReader = new BinaryReader(responsePipe);
			return true;
		}
		
		/// <summary>
		/// Returns without any I/O when ConnectCore never got as far as creating the writer. It
		/// does not release the pipes; Dispose does that.
		/// </summary>
		protected override void DisconnectCore()
		{
			if (requestWriter == null)
				return;

			try
			{
				// The exit request is only the header byte, with no payload. Flush pushes it
				// through the pipe before the blocking read of the acknowledgement.
				requestWriter.Write((byte) RequestHeaders.Exit);
				requestWriter.Flush();

				// The subprocess is expected to acknowledge with a True header. Anything else is
				// raised as an IOException and lands in the catch below.
				var responseHeader = responseReader.ReadByte();
				if (responseHeader != (byte) ResponseHeaders.True)
					throw new IOException(LogId + "Illegal header byte for the disconnect request:" + responseHeader);
			}
			catch (IOException e)
			{
				// I/O failures are logged and swallowed, so disconnecting a broken proxy does not
				// throw. This includes the unexpected-header case raised just above.
				Logger.Error($"Disconnect: I/O error for {LogId}", e);
			}
		}
		
		/// <summary>
		/// Opens a server connection in the subprocess and returns its long handle. It is not run
		/// through Execute, so a lost pipe here gives false plus an unknown-connection error, with
		/// no reconnect or retry.
		/// </summary>
		protected override bool TryOpenConnectionCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings,
			out long connection, out DataAdapterMethodError error)
		{
			try
			{
				// Null credentials are sent as the first flag set to true, with empty username and
				// password. Otherwise the flag is false and the given username and password are
				// sent.
				AuthenticationSettings authSettings =
					new AuthenticationSettings(authenticationSettings == null,
						authenticationSettings != null ? authenticationSettings.Username : string.Empty,
						authenticationSettings != null ? authenticationSettings.Password : string.Empty);

				// The connection type selects the request shape: an application server request
				// carries server address and system number, and a group server request carries
				// host, group and system id. Both include client, language, SNC partner,
				// credentials and operation timeout.
				switch (connectionSettings.ConnectionType)
				{
					case SapBwConnectionType.ApplicationServer:
						SapBwApplicationServerConnectionSettings appSettings = connectionSettings as SapBwApplicationServerConnectionSettings;
						OpenApplicationServerConnectionRequest request =
							new OpenApplicationServerConnectionRequest(appSettings.ServerAddress, appSettings.Client,
								appSettings.SystemNumber, appSettings.SncPartnerName, appSettings.Language,
								authSettings, appSettings.OperationTimeout);
						
						request.Write(requestWriter);
						break;
					case SapBwConnectionType.GroupServer:
						SapBwLoadBalancerConnectionSettings lbSettings = connectionSettings as SapBwLoadBalancerConnectionSettings;
						OpenLoadBalancedConnectionRequest request1 = new OpenLoadBalancedConnectionRequest(
							lbSettings.HostAddress, lbSettings.Group, null, lbSettings.Client, lbSettings.SystemId,
							lbSettings.Language, lbSettings.SncPartnerName, authSettings, lbSettings.OperationTimeout);
						request1.Write(requestWriter);
						break;
					default:
						// This ArgumentException is not among the caught types. It therefore
						// leaves the method instead of becoming an error result.
						throw new ArgumentException("Illegal ConnectionType in switch: " +
						                            connectionSettings.ConnectionType);
				}

				// Flushing is required before the read. Otherwise buffered request bytes could
				// stay on this side while ReadByte waits for a reply that never comes.
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.OpenedConnection:
						// The OpenedConnection payload is read right after its header byte. It
						// yields the handle that later requests send as their connection.
						OpenedConnectionResponse response = new OpenedConnectionResponse(responseReader);
						connection = response.ConnectionHandle;
						error = null;
						return true;
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						connection = 0;
						// An Error reply leaves the connection at zero. HandleError converts the
						// ErrorResponse record into the adapter error returned to the caller.
						error = HandleError(errorResponse);
						return false;
					default:
						// This IOException is caught by the IOException handler of this same
						// method. An unexpected header therefore returns false with an unknown
						// connection error instead of throwing.
						throw new IOException(LogId + ": Illegal header byte for the Open Connection response:" +
						                      responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				// ObjectDisposedException derives from InvalidOperationException, so its handler
				// has to come first. All three handlers give the same result: connection 0 and an
				// unknown connection error built from the exception message.
				Logger.Error($"TryOpenConnection: Object disposed error for {LogId}", e);
				connection = 0;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"TryOpenConnection: Invalid operation error for {LogId}", e);
				connection = 0;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"TryOpenConnection: I/O error for {LogId}", e);
				connection = 0;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Valid means both pipes still report a connection. A disposed pipe counts as invalid
		/// instead of throwing.
		/// </summary>
		protected override bool IsValidCore()
		{
			try
			{
				return requestPipe.IsConnected && responsePipe.IsConnected;
			}
			catch (ObjectDisposedException)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Sends only the CancelOperation header and reads no reply here. The Cancel header that
		/// may follow is handled by the switch in whichever private method is waiting for a
		/// response.
		/// </summary>
		protected override void CancelOperationCore()
		{
			try
			{
				requestWriter.Write((byte) RequestHeaders.CancelOperation);
				requestWriter.Flush();
			}
			catch (IOException e)
			{
				// Write failures are logged and swallowed, so a cancel on a broken pipe does not
				// throw to the caller.
				Logger.Error($"CancelOperation: I/O error for {LogId}", e);
			}
		}
		
		/// <summary>
		/// Out parameters cannot be captured by a lambda in C#. The lambda therefore writes into
		/// locals, which are copied to the out parameters once Execute returns.
		/// </summary>
		protected override bool DiscoverCatalogsCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings,
			out SortedSet<string> result, out bool isCancelled,
			out DataAdapterMethodError error)
		{
			SortedSet<string> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			// Each attempt receives the same connection id. A failure with isConnectionLost set is
			// rethrown as ConnectionLostException so Execute retries. Any other failure, such as
			// an Error reply, is returned as false with no retry.
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = DiscoverCatalogs(connectionId, connectionSettings.OperationTimeout, out tmpResult,
					out tmpIsCancelled, out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			// Execute always runs the lambda at least once, so these copies hold the values of the
			// last attempt. After exhausted retries or a refused reconnect, that means the
			// lost-connection error of the final try.
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}
		
		/// <summary>
		/// Same retry wrapper as DiscoverCatalogsCore, with the catalog name passed through. The
		/// result on cancel or on a failed attempt is an empty list, not null.
		/// </summary>
		protected override bool DiscoverCubesCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, string catalogName,
			out IList<QualifiedCubeName> result, out bool isCancelled,
			out DataAdapterMethodError error)
		{
			IList<QualifiedCubeName> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = DiscoverCubes(connectionId, catalogName, connectionSettings.OperationTimeout,
					out tmpResult, out tmpIsCancelled, out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}
		
		/// <summary>
		/// Same retry wrapper as DiscoverCatalogsCore. On success, LoadMetadata may also store the
		/// metadata in the manager's cache before this returns.
		/// </summary>
		protected override bool LoadMetadataCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, MetadataExtensionsEnum metadataExtensions,
			string catalogName, string cubeName, out CubeMetadata result, out bool isCancelled,
			out DataAdapterMethodError error)
		{
			CubeMetadata tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = LoadMetadata(connectionId, metadataExtensions, catalogName, cubeName,
					connectionSettings.OperationTimeout, out tmpResult, out tmpIsCancelled,
					out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}
		
		/// <summary>
		/// Same retry wrapper as DiscoverCatalogsCore. Retrying resends the full MDX text, so a
		/// query that fails mid-exchange with a lost connection is executed again after the
		/// reconnect.
		/// </summary>
		protected override bool ExecuteMdxQueryCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, QueryInterface queryInterface, string mdxQuery,
			string catalogName, string cubeName, out DataTable result, out bool isCancelled,
			out DataAdapterMethodError error)
		{
			DataTable tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = ExecuteMdxQuery(connectionId, queryInterface, mdxQuery, catalogName, cubeName,
					connectionSettings.OperationTimeout, out tmpResult, out tmpIsCancelled,
					out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}
		
		/// <summary>
		/// Same retry wrapper as DiscoverCatalogsCore. Here result is null, not empty, when the
		/// operation is cancelled or fails.
		/// </summary>
		protected override bool LoadHierarchyMembersCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName,
			string hierarchyUniqueName, out IList<MemberData> result, out bool isCancelled,
			out DataAdapterMethodError error)
		{
			IList<MemberData> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = LoadHierarchyMembers(connectionId, catalogName, cubeName, hierarchyUniqueName,
					connectionSettings.OperationTimeout, out tmpResult, out tmpIsCancelled,
					out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}
		
		/// <summary>
		/// Same retry wrapper as DiscoverCatalogsCore, for the children of one member identified by
		/// its unique name. Result is null on cancel or failure.
		/// </summary>
		protected override bool LoadHierarchyMemberChildrenCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName,
			string hierarchyUniqueName, string memberUniqueName, out IList<MemberData> result,
			out bool isCancelled, out DataAdapterMethodError error)
		{
			IList<MemberData> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = LoadHierarchyMemberChildren(connectionId, catalogName, cubeName, hierarchyUniqueName,
					memberUniqueName, connectionSettings.OperationTimeout, out tmpResult, out tmpIsCancelled,
					out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}
		
		/// <summary>
		/// Same retry wrapper as DiscoverCatalogsCore. Both the caption and the unique name of the
		/// member go to the subprocess. Result is null on cancel or failure.
		/// </summary>
		protected override bool MemberValidationCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName,
			string hierarchyUniqueName, string memberCaption, string memberUniqueName,
			out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			IList<MemberData> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = MemberValidation(connectionId, catalogName, cubeName, hierarchyUniqueName, memberCaption,
					memberUniqueName, connectionSettings.OperationTimeout, out tmpResult, out tmpIsCancelled,
					out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}
		
		/// <summary>
		/// Same retry wrapper as DiscoverCatalogsCore. A null allMember with a true return and
		/// isCancelled false means the subprocess answered with an empty name.
		/// </summary>
		protected override bool DetermineHierarchyAllMemberCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName,
			string hierarchyUniqueName, out string allMember, out bool isCancelled, out DataAdapterMethodError error)
		{
			string tmpAllMember = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = DetermineHierarchyAllMember(connectionId, catalogName, cubeName, hierarchyUniqueName,
					connectionSettings.OperationTimeout, out tmpAllMember, out tmpIsCancelled,
					out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			allMember = tmpAllMember;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}
		
		/// <summary>
		/// Same retry wrapper as DiscoverCatalogsCore. Like DiscoverCubesCore, it returns an empty
		/// list, not null, on cancel or failure.
		/// </summary>
		protected override bool ContainsCubeCore(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName,
			out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			IList<QualifiedCubeName> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			bool b = Execute(connectionSettings, authenticationSettings, connectionId => {
				bool succeeded = ContainsCube(connectionId, catalogName, cubeName, connectionSettings.OperationTimeout,
					out tmpResult, out tmpIsCancelled, out var isConnectionLost, out tmpError);
				if (!succeeded && isConnectionLost)
				{
					throw new ConnectionLostException();
				}

				return succeeded;
			});
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return b;
		}

		/// <summary>
		/// Releases the pipes first and then the writer and reader, setting each field to null so a
		/// repeated pass skips it. Any exception is logged, not thrown.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// A completed dispose makes later calls, including the finalizer's, return at once
			// without calling the base class again.
			if (disposed)
				return;

			try
			{
				if (requestPipe != null)
				{
					requestPipe.Dispose();
					requestPipe = null;
				}

				if (responsePipe != null)
				{
					responsePipe.Dispose();
					responsePipe = null;
				}

				if (requestWriter != null)
				{
					requestWriter.Dispose();
					requestWriter = null;
				}

				if (responseReader != null)
				{
					responseReader.Dispose();
					responseReader = null;
				}

				// This is reached only when every release above succeeded. After an exception the
				// flag stays false, and a later Dispose retries the fields that are still
				// non-null.
				disposed = true;
			}
			catch (Exception	ex)
			{
				Logger.Warn("An exception was thrown when disposing a SapBwClientOperationProxy", ex);
			}
			// The base class is disposed whether or not the local cleanup threw, because the
			// exception is caught above.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Runs the operation and retries it only when it throws ConnectionLostException. Each
		/// retry is preceded by a wait of waitBeforeRetry ms and a successful
		/// client.Reconnect(this). Other exceptions from the operation pass straight through.
		/// </summary>
		private bool Execute(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings,
			Func<string, bool> operation)
		{
			// The id is computed once from the settings and credentials. Every retry looks up the
			// same id in connectionMappings, which lets a reconnect that refreshes the mapping
			// take effect on the next attempt.
			string connectionId = SapBwClient.GetConnectionId(connectionSettings, authenticationSettings);
			int attempts = 0;
			do
			{
				try
				{
					// The first normal return, true or false, ends the loop. Only a thrown
					// ConnectionLostException continues it.
					return operation(connectionId);
				}
				catch (ConnectionLostException)
				{
					// Every lost connection waits before reconnecting, including the last one
					// before the loop gives up.
					Thread.Sleep(waitBeforeRetry);
					// A refused reconnect stops retrying at once, and Execute returns false with
					// whatever the last attempt left in the caller's locals.
					if (!client.Reconnect(this))
						break;
				}
			} while (attempts++ <= operationRetries);
			return false;
		}
		
		/// <summary>
		/// Every private query method follows this protocol: build the request, write and flush it,
		/// read one header byte, then parse the typed response, accept a Cancel marker or read an
		/// ErrorResponse. The ObjectDisposed, InvalidOperation and I/O exception handlers report
		/// isConnectionLost so Execute retries.
		/// </summary>
		private bool DiscoverCatalogs(string connectionId, int operationTimeout, out SortedSet<string> result,
			out bool isCancelled, out bool isConnectionLost, out DataAdapterMethodError error)
		{
			// The handle lookup happens before the try block. Anything it throws is not turned
			// into a connection-lost result and propagates out through Execute.
			ListCatalogsRequest request =
				new ListCatalogsRequest(connectionMappings[connectionId], operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.ListCatalogs:
						ListCatalogsResponse response = new ListCatalogsResponse(responseReader);
						result = response.Result;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						return true;
					// A cancel counts as success, with isCancelled set and an empty set as result.
					// Callers have to check isCancelled, not only the return value.
					case (byte) ResponseHeaders.Cancel:
						result = new SortedSet<string>();
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					// An Error reply is a clean failure with isConnectionLost false. Execute does
					// not retry it, even though it is returned as false.
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						result = new SortedSet<string>();
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						throw ExceptionHelper.IOException(
							LogId + ": Illegal header byte for the DiscoverCatalogs response:" + responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				Logger.Error($"DiscoverCatalogs: Connection lost for {LogId}", e);
				result = new SortedSet<string>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"DiscoverCatalogs: Connection lost for {LogId}", e);
				result = new SortedSet<string>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"DiscoverCatalogs: I/O error for {LogId}", e);
				result = new SortedSet<string>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Lists the cubes of one catalog using the same request, header and retry protocol as
		/// DiscoverCatalogs. Empty lists, not null, stand in for the result on cancel, error and
		/// lost connection.
		/// </summary>
		private bool DiscoverCubes(string connectionId, string catalogName, int operationTimeout, out IList<QualifiedCubeName> result,
			out bool isCancelled, out bool isConnectionLost, out DataAdapterMethodError error)
		{
			ListCubesRequest request =
				new ListCubesRequest(connectionMappings[connectionId], catalogName, operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.ListCubes:
						ListCubesResponse response = new ListCubesResponse(responseReader);
						result = response.Result;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						return true;
					// A cancel returns true with an empty cube list and isCancelled set.
					case (byte) ResponseHeaders.Cancel:
						result = new List<QualifiedCubeName>();
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					// The error payload follows the header byte directly. It has to be read in
					// full before the next request, or the next ReadByte would land inside it.
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						result = new List<QualifiedCubeName>();
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						throw ExceptionHelper.IOException(LogId + ": Illegal header byte for the DiscoverCubes response:" +
						                                  responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				Logger.Error($"DiscoverCubes: Connection lost for {LogId}", e);
				result = new List<QualifiedCubeName>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"DiscoverCubes: Connection lost for {LogId}", e);
				result = new List<QualifiedCubeName>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"DiscoverCubes: I/O error for {LogId}", e);
				result = new List<QualifiedCubeName>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Loads cube metadata with the extension flags given. A successful reply may also be
		/// placed in the shared metadata cache under connection id, catalog and cube.
		/// </summary>
		private bool LoadMetadata(string connectionId, MetadataExtensionsEnum metadataExtensions,
			string catalogName, string cubeName, int operationTimeout, out CubeMetadata result, out bool isCancelled,
			out bool isConnectionLost, out DataAdapterMethodError error)
		{
			LoadMetadataRequest request =
				new LoadMetadataRequest(connectionMappings[connectionId], metadataExtensions, catalogName,
					cubeName, operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.LoadMetadata:
						LoadMetadataResponse response = new LoadMetadataResponse(responseReader);
						result = response.Metadata;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						// Cache the data
						if (!string.IsNullOrEmpty(result.CacheData))
						{
							SapBwClientManager.CacheMetadata(connectionId, catalogName, cubeName,
								response.Metadata, client);
						}
						return true;
					case (byte) ResponseHeaders.Cancel:
						// Unlike the list-returning methods, cancel, error and lost connection all
						// return a null metadata object here.
						result = null;
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						result = null;
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						throw ExceptionHelper.IOException(LogId + "Illegal header byte for the LoadMetadata response:" +
						                                  responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				// The three handlers give the same result: null metadata and a connection-lost
				// flag, which tells the wrapper to reconnect and resend the same metadata request.
				Logger.Error($"LoadMetadata: Connection lost for SapBwClient#{LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"LoadMetadata: Connection lost for SapBwClient#{LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"LoadMetadata: I/O error for SapBwClient#{LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Runs one MDX statement in the subprocess against the given catalog and cube, and returns
		/// its rows as a DataTable.
		/// </summary>
		private bool ExecuteMdxQuery(string connectionId, QueryInterface queryInterface, string mdxQuery,
			string catalogName, string cubeName, int operationTimeout, out DataTable result, out bool isCancelled,
			out bool isConnectionLost, out DataAdapterMethodError error)
		{
			long connection = connectionMappings[connectionId];
			// Only RsrMdx maps to the RSR MDX interface. Every other QueryInterface value,
			// including any added later, is sent as OlapBapi.
			QueryInterfaceEnum repositoryQueryInterface = QueryInterfaceEnum.OlapBapi;
			if (queryInterface == QueryInterface.RsrMdx)
				repositoryQueryInterface = QueryInterfaceEnum.RsrMdx;
			// The execution mode is not a parameter. It is read from
			// SapBwClientManager.DefaultQueryExecutionMode each time a request is built.
			QueryExecutionModeEnum queryMode = SapBwClientManager.DefaultQueryExecutionMode;
			ExecuteMdxQueryRequest request =
				new ExecuteMdxQueryRequest(connection, repositoryQueryInterface, queryMode, mdxQuery,
					catalogName, cubeName, operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.ExecuteMdxQuery:
						ExecuteMdxQueryResponse response = new ExecuteMdxQueryResponse(responseReader);
						result = response.Result;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						return true;
					// A cancelled query returns true with a null table. Callers have to check
					// isCancelled before using the result.
					case (byte) ResponseHeaders.Cancel:
						result = null;
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						result = null;
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						throw ExceptionHelper.IOException(LogId +
						                                  "Illegal header byte for the ExecuteMdxQuery response:" +
						                                  responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				// Once the connection is lost, the wrapper resends the whole query after a
				// reconnect. It builds a new request from the original arguments, not from this
				// request object.
				Logger.Error($"ExecuteMdxQuery: Connection lost for SapBwClient#{LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"ExecuteMdxQuery: Connection lost for SapBwClient#{LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"ExecuteMdxQuery: I/O error for SapBwClient#{LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Fetches the members of one hierarchy of a cube. Cancel, error and lost connection all
		/// leave result null.
		/// </summary>
		private bool LoadHierarchyMembers(string connectionId, string catalogName, string cubeName,
			string hierarchyUniqueName, int operationTimeout, out IList<MemberData> result, out bool isCancelled,
			out bool isConnectionLost, out DataAdapterMethodError error)
		{
			LoadHierarchyMembersRequest request =
				new LoadHierarchyMembersRequest( connectionMappings[connectionId], catalogName, cubeName,
					hierarchyUniqueName, operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.LoadHierarchyMembers:
						LoadHierarchyMembersResponse response = new LoadHierarchyMembersResponse(responseReader);
						result = response.Result;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						return true;
					// A cancel gives a null member list, not an empty one, together with
					// isCancelled set.
					case (byte) ResponseHeaders.Cancel:
						result = null;
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						result = null;
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						// Unlike the ExceptionHelper calls elsewhere, this is a plain IOException,
						// which the IOException handler below catches. An unexpected header is
						// therefore reported as a lost connection and leads to a reconnect and
						// retry.
						throw new IOException(LogId + ": Illegal header byte for the Load hierarchy members response:" +
						                      responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				Logger.Error($"LoadHierarchyMembers: Connection lost for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"LoadHierarchyMembers: Connection lost for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				// This handler also receives the unexpected-header exception raised above, so both
				// are logged as I/O errors.
				Logger.Error($"LoadHierarchyMembers: I/O error for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Fetches the direct children of one member in a hierarchy. The request, header and retry
		/// protocol match LoadHierarchyMembers.
		/// </summary>
		private bool LoadHierarchyMemberChildren(string connectionId, string catalogName, string cubeName,
			string hierarchyUniqueName, string memberUniqueName, int operationTimeout,
			out IList<MemberData> result, out bool isCancelled, out bool isConnectionLost,
			out DataAdapterMethodError error)
		{
			LoadHierarchyMemberChildrenRequest request =
				new LoadHierarchyMemberChildrenRequest(connectionMappings[connectionId], catalogName, cubeName,
					hierarchyUniqueName, memberUniqueName, operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.LoadHierarchyMemberChildren:
						LoadHierarchyMemberChildrenResponse response = new LoadHierarchyMemberChildrenResponse(responseReader);
						result = response.Result;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Cancel:
						result = null;
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						result = null;
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						// This plain IOException is caught by this method's own IOException
						// handler. An unknown header is treated as a lost connection, and Execute
						// retries it.
						throw new IOException(LogId + ": Illegal header byte for the Load hierarchy member children response:" +
						                      responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				Logger.Error($"LoadHierarchyMemberChildren: Connection lost for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"LoadHierarchyMemberChildren: Connection lost for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"LoadHierarchyMemberChildren: I/O error for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Sends both the caption and the unique name of a member for validation in the subprocess,
		/// and returns the matching members it reports.
		/// </summary>
		private bool MemberValidation(string connectionId, string catalogName, string cubeName,
			string hierarchyUniqueName, string memberCaption, string memberUniqueName, int operationTimeout,
			out IList<MemberData> result, out bool isCancelled, out bool isConnectionLost,
			out DataAdapterMethodError error)
		{
			MemberValidationRequest request =
				new MemberValidationRequest(connectionMappings[connectionId], catalogName, cubeName, hierarchyUniqueName,
					memberCaption, memberUniqueName, operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.MemberValidation:
						MemberValidationResponse response = new MemberValidationResponse(responseReader);
						result = response.Result;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						return true;
					// A cancel returns true with a null list, the same as the other member
					// queries.
					case (byte) ResponseHeaders.Cancel:
						result = null;
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						result = null;
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						throw ExceptionHelper.IOException(LogId + ": Illegal header byte for the MemberValidation response:" +
						                                  responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				Logger.Error($"MemberValidation: Connection lost for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"MemberValidation: Connection lost for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"MemberValidation: I/O error for {LogId}", e);
				result = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}

		/// <summary>
		/// Asks the subprocess for the unique name of the hierarchy's all member. No such member is
		/// reported as null, not as an empty string.
		/// </summary>
		private bool DetermineHierarchyAllMember(string connectionId, string catalogName, string cubeName,
			string hierarchyUniqueName, int operationTimeout, out string allMember, out bool isCancelled,
			out bool isConnectionLost, out DataAdapterMethodError error)
		{
			DetermineHierarchyAllMemberRequest request =
				new DetermineHierarchyAllMemberRequest(connectionMappings[connectionId], catalogName, cubeName,
					hierarchyUniqueName, operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.DetermineHierarchyAllMember:
						DetermineHierarchyAllMemberResponse response =
							new DetermineHierarchyAllMemberResponse(responseReader);
						// An empty or null name becomes null. For example, a reply of "" gives
						// allMember null with a true return, while cancel gives null with
						// isCancelled true.
						allMember = string.IsNullOrEmpty(response.Result) ? null : response.Result;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Cancel:
						allMember = null;
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						// An Error reply leaves allMember null and returns false. Only the return
						// value and error tell it apart from a successful empty answer.
						allMember = null;
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						throw ExceptionHelper.IOException(LogId +
						                                  ": Illegal header byte for the DetermineHierarchyAllMember response:" +
						                                  responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				Logger.Error($"DetermineHierarchyAllMember: Connection lost for {LogId}", e);
				allMember = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"DetermineHierarchyAllMember: Connection lost for {LogId}", e);
				allMember = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"DetermineHierarchyAllMember: I/O error for {LogId}", e);
				allMember = null;
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Checks whether a catalog contains the named cube and returns the qualified names the
		/// subprocess reports. Callers judge containment from the list it returns.
		/// </summary>
		private bool ContainsCube(string connectionId, string catalogName, string cubeName, int operationTimeout,
			out IList<QualifiedCubeName> result, out bool isCancelled, out bool isConnectionLost,
			out DataAdapterMethodError error)
		{
			ContainsCubeRequest request =
				new ContainsCubeRequest(connectionMappings[connectionId], catalogName, cubeName, operationTimeout);
			try
			{
				request.Write(requestWriter);
				requestWriter.Flush();

				var responseHeader = responseReader.ReadByte();
				switch (responseHeader)
				{
					case (byte) ResponseHeaders.ContainsCube:
						ContainsCubeResponse response = new ContainsCubeResponse(responseReader);
						result = response.Result;
						isCancelled = false;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Cancel:
						// A cancel returns true with an empty list and isCancelled set. The empty
						// list must not be read as "cube not found" without checking isCancelled.
						result = new List<QualifiedCubeName>();
						isCancelled = true;
						isConnectionLost = false;
						error = null;
						return true;
					case (byte) ResponseHeaders.Error:
						ErrorResponse errorResponse = new ErrorResponse(responseReader);
						result = new List<QualifiedCubeName>();
						isCancelled = false;
						isConnectionLost = false;
						error = HandleError(errorResponse);
						return false;
					default:
						throw ExceptionHelper.IOException(LogId + ": Illegal header byte for the ContainsCube response:" +
						                                  responseHeader);
				}
			}
			catch (ObjectDisposedException e)
			{
				// The three handlers give an empty list and the connection-lost flag. The wrapper
				// then reconnects and sends the containment check again.
				Logger.Error($"ContainsCube: Connection lost for {LogId}", e);
				result = new List<QualifiedCubeName>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (InvalidOperationException e)
			{
				Logger.Error($"ContainsCube: Connection lost for {LogId}", e);
				result = new List<QualifiedCubeName>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
			catch (IOException e)
			{
				Logger.Error($"ContainsCube: I/O error for {LogId}", e);
				result = new List<QualifiedCubeName>();
				isCancelled = false;
				isConnectionLost = true;
				error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
				return false;
			}
		}
	}
}
