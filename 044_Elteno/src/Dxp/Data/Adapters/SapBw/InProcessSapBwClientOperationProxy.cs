/*
 * Runs SAP BW adapter operations inside the current process by calling the client's DataProvider
 * directly and turning each typed response into out-parameters. Every overridden Core operation
 * follows the same path. It creates a fresh CancellationTokenSource, then hands a lambda to the
 * timeout-guarded Execute overload, which derives a connection id from the settings and
 * credentials and runs the lambda either inline or on a worker thread bounded by the timeout. The
 * lambda calls a private worker that looks up the connection handle in the shared connection
 * mappings, builds a request, and wraps the DataProvider call in the exception-catching Execute
 * overload. That overload maps cancellation and failures to CancelResponse or ErrorResponse, and
 * the worker switches on the response type to fill result, isCancelled and error. A timeout error
 * from the outer Execute replaces whatever error the worker produced.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Data;
using System.IO;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap;
using static Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx.NativeMethodExecution;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using DataProvider = Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.DataProvider;
using Properties = Elteno.Dxp.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	using DataTable = System.Data.DataTable;
	/// <summary>
	/// Sealed proxy bound to one InProcessSapBwClient. It shares that client's connection mappings
	/// and DataProvider instead of owning its own, and only one operation at a time can be
	/// cancelled through it.
	/// </summary>
	internal sealed class InProcessSapBwClientOperationProxy : SapBwClientOperationProxy
	{
		/// <summary>
		/// Rebuilt on each read from the client id and this instance's hash code. The hash is
		/// formatted with the invariant culture so log prefixes do not vary with the thread
		/// culture; for example, client id "7" and hash 12345 give "SapBwClientProxy#7@12345".
		/// </summary>
		internal override string LogId
		{
			get
			{
				var result = "SapBwClientProxy#" + client.ClientId + "@" + GetHashCode().ToString(CultureInfo.InvariantCulture);
				return result;
			}
		}

		internal override SapBwClient Client
		{
			get
			{
				return client;
			}
		}

		/// <summary>
		/// Read from the client once in the constructor. Every private worker sends its request
		/// through this instance.
		/// </summary>
		private DataProvider DataProvider { get; }

		/// <summary>
		/// Replaced at the start of every Core operation, and CancelOperationCore cancels whichever
		/// source is current, so a cancel reaches only the most recently started operation. The
		/// lambdas read the Token property when they run, not when they are created.
		/// </summary>
		private CancellationTokenSource OperationCancellationTokenSource { get; set; }

		protected override bool IsDisposedCore
		{
			get
			{
				return disposed;
			}
		}

		#region Member Variables

		/// <summary>
		/// The logger is keyed to the declaring type found by reflection, so all instances write to
		/// the same logger.
		/// </summary>
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
		private readonly InProcessSapBwClient client;
		/// <summary>
		/// Maps the string id computed by SapBwClient.GetConnectionId to the connection handle that
		/// every request after opening carries. Each worker indexes it with the id passed in by the
		/// timeout-guarded Execute.
		/// </summary>
		private readonly ConnectionMappings connectionMappings;
		/// <summary>
		/// Set on the first Dispose call so that base.Dispose runs at most once, whether disposal
		/// comes from explicit disposal or from the finalizer.
		/// </summary>
		private bool disposed;

		#endregion

		#region Construction & Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="InProcessSapBwClientOperationProxy"/> class.
		/// </summary>
		internal InProcessSapBwClientOperationProxy(InProcessSapBwClient client)
		{
			// The client's mappings and data provider are read once here, so later operations use
			// the objects the client exposed at construction time.
			this.client = client;
			connectionMappings = this.client.ConnectionMappings;
			DataProvider = this.client.DataProvider;
		}

		/// <summary>
		/// Runs only if the proxy was not disposed explicitly and passes false, so the base class
		/// can tell finalization from explicit disposal.
		/// </summary>
		~InProcessSapBwClientOperationProxy()
		{
			Dispose(false);
		}

		#endregion


		#region Methods

		/// <summary>
		/// In-process execution needs no separate channel, so connecting always reports success
		/// immediately.
		/// </summary>
		protected override bool ConnectCore()
		{
			return true;
		}

		/// <summary>
		/// Nothing to tear down, because ConnectCore opened nothing.
		/// </summary>
		protected override void DisconnectCore()
		{
		}

		/// <summary>
		/// Opens a server connection and returns its handle through connection. Unlike the other
		/// operations, the worker receives the original settings rather than the connection id,
		/// since no mapping exists yet for a connection that is not open.
		/// </summary>
		protected override bool TryOpenConnectionCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, out long connection, out DataAdapterMethodError error)
		{
			// A new source is created for this call only; any earlier operation keeps the token it
			// already read.
			OperationCancellationTokenSource = new CancellationTokenSource();

			long tmpConnection = 0;
			DataAdapterMethodError tmpError = null;
			// The connectionId argument of the lambda is not used here; TryOpenConnection builds
			// its request from connectionSettings directly.
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => TryOpenConnection(connectionSettings, authenticationSettings, OperationCancellationTokenSource.Token, out tmpConnection, out tmpError));
			// A non-null second item means the timeout-guarded Execute gave up waiting, and its
			// timeout error overrides anything the worker set.
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			connection = tmpConnection;
			error = tmpError;
			return success.Item1;
		}

		/// <summary>
		/// The in-process proxy has no channel that can go stale, so it always reports itself
		/// valid.
		/// </summary>
		protected override bool IsValidCore()
		{
			return true;
		}

		/// <summary>
		/// The null-conditional call covers a cancel request that arrives before any operation has
		/// created a source.
		/// </summary>
		protected override void CancelOperationCore()
		{
			OperationCancellationTokenSource?.Cancel();
		}

		/// <summary>
		/// Lists catalog names as a sorted set. The tmp locals exist because out parameters cannot
		/// be captured by a lambda; the worker writes into these locals, and they are copied out
		/// only after Execute returns.
		/// </summary>
		protected override bool DiscoverCatalogsCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, out SortedSet<string> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			SortedSet<string> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => DiscoverCatalogs(connectionId, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpResult, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}

		/// <summary>
		/// Lists the cubes of one catalog. It follows the same tmp-local pattern as
		/// DiscoverCatalogsCore, and a timeout leaves result at null because the worker's value is
		/// never copied in that case.
		/// </summary>
		protected override bool DiscoverCubesCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			IList<QualifiedCubeName> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => DiscoverCubes(connectionId, catalogName, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpResult, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}

		/// <summary>
		/// Loads cube metadata with the requested extensions. On success the worker may also place
		/// the metadata in the client manager's cache.
		/// </summary>
		protected override bool LoadMetadataCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, MetadataExtensionsEnum metadataExtensions, string catalogName, string cubeName, out CubeMetadata result, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			CubeMetadata tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => LoadMetadata(connectionId, metadataExtensions, catalogName, cubeName, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpResult, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}


		/// <summary>
		/// Executes an MDX query and returns a DataTable. The QueryInterface value is translated to
		/// the native enum inside the worker.
		/// </summary>
		protected override bool ExecuteMdxQueryCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, QueryInterface queryInterface, string mdxQuery, string catalogName, string cubeName, out DataTable result, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			DataTable tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => ExecuteMdxQuery(connectionId, queryInterface, mdxQuery, catalogName, cubeName, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpResult, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}

		/// <summary>
		/// Loads the members of one hierarchy. On cancel or error the result is null rather than an
		/// empty list.
		/// </summary>
		protected override bool LoadHierarchyMembersCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			IList<MemberData> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => LoadHierarchyMembers(connectionId, catalogName, cubeName, hierarchyUniqueName, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpResult, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}

		/// <summary>
		/// Loads the direct children of one member, identified by its unique name within the
		/// hierarchy.
		/// </summary>
		protected override bool LoadHierarchyMemberChildrenCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, string memberUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			IList<MemberData> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => LoadHierarchyMemberChildren(connectionId, catalogName, cubeName, hierarchyUniqueName, memberUniqueName, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpResult, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}

		/// <summary>
		/// Validates a member by caption and unique name, and returns the matching member data
		/// produced by the worker.
		/// </summary>
		protected override bool MemberValidationCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, string memberCaption, string memberUniqueName, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			IList<MemberData> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => MemberValidation(connectionId, catalogName, cubeName, hierarchyUniqueName, memberCaption, memberUniqueName, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpResult, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}

		/// <summary>
		/// Finds the all-member of a hierarchy. A null allMember with no error and no cancel means
		/// the provider returned an empty name.
		/// </summary>
		protected override bool DetermineHierarchyAllMemberCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, string hierarchyUniqueName, out string allMember, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			string tmpAllMember = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => DetermineHierarchyAllMember(connectionId, catalogName, cubeName, hierarchyUniqueName, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpAllMember, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			allMember = tmpAllMember;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}


		/// <summary>
		/// Checks for a cube by catalog and cube name, returning the matching qualified names. On
		/// cancel or error the list is empty.
		/// </summary>
		protected override bool ContainsCubeCore(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, string catalogName, string cubeName, out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			OperationCancellationTokenSource = new CancellationTokenSource();

			IList<QualifiedCubeName> tmpResult = null;
			bool tmpIsCancelled = false;
			DataAdapterMethodError tmpError = null;
			var success = Execute(connectionSettings, authenticationSettings, connectionSettings.OperationTimeout, connectionId => ContainsCube(connectionId, catalogName, cubeName, connectionSettings.OperationTimeout, OperationCancellationTokenSource.Token, out tmpResult, out tmpIsCancelled, out tmpError));
			if(success.Item2 != null)
			{
				tmpError = success.Item2;
			}
			result = tmpResult;
			isCancelled = tmpIsCancelled;
			error = tmpError;
			return success.Item1;
		}

		/// <summary>
		/// The flag is set before base.Dispose runs, so a re-entrant call during base disposal
		/// returns at once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed) return;

			disposed = true;

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// A static helper gives the worker thread something to run. The result travels back
		/// through the out parameter into the local captured by the thread lambda in the
		/// timeout-guarded Execute.
		/// </summary>
		private static void ExecuteOperation(Func<string, bool> operation, string connectionId, out bool returnValue)
		{
			returnValue = operation(connectionId);
		}

		/// <summary>
		/// Runs one DataProvider call and turns every outcome into a Response. A normal return
		/// passes through, a cancellation becomes a CancelResponse, and other exceptions become an
		/// ErrorResponse unless the native-exception setting asks for a rethrow.
		/// </summary>
		private Response Execute(Func<Response> operation, string operationName, CancellationToken cancellationToken)
		{
			try
			{
				var result = operation();
				// Checking the token after the call means a result that arrives after cancellation
				// is discarded and reported as a CancelResponse instead.
				cancellationToken.ThrowIfCancellationRequested();
				return result;
			}
			catch (OperationCanceledException)
			{
				Logger.Debug(LogId + ": Operation " + operationName + " has detected that it is cancelled.");
				var response = new CancelResponse();
				return response;
			}
			catch (NativeMethodExecutionException e)
			{
				var errorMessageTrailer = LogId + ": A native method exception was thrown for operation" + operationName;
				// When this setting is on, native failures propagate to the caller of the worker
				// after logging. Otherwise they become an ErrorResponse built with the second
				// argument true, unlike the generic catch below.
				if (Properties.Settings.Default.RethrowNativeExceptions)
				{
					Logger.Error(errorMessageTrailer);
					throw;
				}
				Logger.Error(errorMessageTrailer + ". An error response will be returned", e);
					var response = new ErrorResponse(e, true);
				return response;
			}
			catch(Exception e)
			{
				// This catch comes after the two specific handlers, so it only sees exceptions
				// that are neither cancellations nor native-method failures.
				Logger.Error(LogId + ": An exception was thrown for the operation " + operationName + ". An error response will be returned.", e);
				Response response = new ErrorResponse(e);
				return response;
			}
		}

		/// <summary>
		/// Applies the timeout policy. A negative timeout is replaced by the global default. Zero
		/// runs the operation inline on the caller's thread with no limit. A positive value is a
		/// Thread.Join limit in milliseconds; for example, 30000 waits up to 30 seconds before
		/// giving up and returning false with a timeout error.
		/// </summary>
		private Tuple<bool, DataAdapterMethodError> Execute(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, int operationTimeout, Func<string, bool> operation)
		{
			if (operationTimeout < 0)
			{
				Logger.Error("OperationTimeout is " + operationTimeout + ". Using a default value.");
				operationTimeout = GlobalSettings.OperationTimeout;
			}
			// The id is derived from both settings and credentials, so the same server with
			// different users resolves to different mapping entries.
			var connectionId = SapBwClient.GetConnectionId(connectionSettings, authenticationSettings);
			if (operationTimeout == 0)
			{
				// In the inline path any exception from the operation propagates straight to the
				// caller, and no error item is attached.
				return new Tuple<bool, DataAdapterMethodError>(operation(connectionId), null);
			}
			var returnValue = false;
			// The lambda captures returnValue, which is read only after Join returns true, once
			// the worker has finished writing it.
			var thread = new Thread(() => ExecuteOperation(operation, connectionId, out returnValue));
			thread.Start();
			if (thread.Join(operationTimeout))
			{
				return new Tuple<bool, DataAdapterMethodError>(returnValue, null);
			}
			try
			{
				// Abort raises ThreadStateException if the thread is not in a state that can be
				// aborted. That exception is only logged at debug level, and the timeout result is
				// returned either way.
				thread.Abort();
			}
			catch (ThreadStateException e)
			{
				Logger.Debug(LogId + " got a ThreadStateException:" + e);
			}
			// This timeout result reports failure even if the worker later finishes. Any values
			// the worker writes afterwards never reach the caller's out parameters.
			return new Tuple<bool, DataAdapterMethodError>(false, DataAdapterMethodError.CreateQueryTimeoutError(Properties.Resources.OperationTimedOut, string.Empty));
		}

		/// <summary>
		/// Chooses the request type from the runtime type of the settings and sends it through the
		/// exception-catching Execute. The response is then mapped to a handle and a success flag,
		/// or to a connection error.
		/// </summary>
		private bool TryOpenConnection(SapBwConnectionSettings connectionSettings, AdapterCredentialsValue authenticationSettings, CancellationToken cancellationToken, out long connection, out DataAdapterMethodError error)
		{
			// Null credentials set the first flag to true and use empty strings for the user name
			// and password. Otherwise the credentials' user name and password are passed through
			// unchanged.
			var settings = new AuthenticationSettings(authenticationSettings == null, authenticationSettings != null ? authenticationSettings.Username : string.Empty, authenticationSettings != null ? authenticationSettings.Password : string.Empty);
			Response response;
			switch (connectionSettings)
			{
				// Application-server settings supply a server address, a client, a system number,
				// an SNC partner name and a language.
				case SapBwApplicationServerConnectionSettings settings0:
				{
					var request = new OpenApplicationServerConnectionRequest(settings0.ServerAddress, settings0.Client, settings0.SystemNumber, settings0.SncPartnerName, settings0.Language, settings, settings0.OperationTimeout);

					response = Execute(() => DataProvider.OpenConnection(request, cancellationToken), "OpenConnection", cancellationToken);
					break;
				}
				case SapBwLoadBalancerConnectionSettings settings0:
				{
					// Load-balancer settings supply a host address, a group, a client, a system
					// id, a language and an SNC partner name. The third request argument is passed
					// as null.
					var request = new OpenLoadBalancedConnectionRequest(settings0.HostAddress, settings0.Group, null, settings0.Client, settings0.SystemId, settings0.Language, settings0.SncPartnerName, settings, settings0.OperationTimeout);
					response = Execute(() => DataProvider.OpenConnection(request, cancellationToken), "OpenConnection (load balanced)", cancellationToken);
					break;
				}
				default:
				{
					// Any other settings subtype is rejected before a request is sent. This
					// exception is thrown outside the exception-catching Execute, so it is not
					// turned into an ErrorResponse.
					throw new ArgumentException("Illegal Connection Type in switch: " + connectionSettings.ConnectionType);
				}
			}
			// An opened-connection response, a cancel response or an error response is expected
			// here. Any other type falls through to the ArgumentException below.
			if (response is OpenedConnectionResponse openedConnectionResponse)
			{
				// The handle returned to the caller is the provider's native connection handle,
				// not the string id used as a key in connectionMappings.
				connection = openedConnectionResponse.ConnectionHandle;
				error = null;
				return true;
			}
			if (response is ErrorResponse errorResponse)
			{
				connection = 0;
				error = HandleError(errorResponse);
				return false;
			}
			// A cancelled open still fails with an error: callers read a null error as success.
			if (response is CancelResponse)
			{
				connection = 0;
				error = DataAdapterMethodError.CreateConnectionUnknownError("Opening the connection was cancelled.");
				return false;
			}
			throw new ArgumentException("Illegal type for the Open Connection response:" + response);
		}


		/// <summary>
		/// Lists the catalogs of an already opened connection. Cancellation returns true with an
		/// empty set and isCancelled set, while an error returns false with an empty set, so result
		/// is never null in the handled cases.
		/// </summary>
		private bool DiscoverCatalogs(string connectionId, int operationTimeout, CancellationToken cancellationToken, out SortedSet<string> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new ListCatalogsRequest(connection, operationTimeout);
			var response = Execute(() => DataProvider.ListCatalogs(request, cancellationToken), "ListCatalogs", cancellationToken);
			switch (response)
			{
				case ListCatalogsResponse listCatalogsResponse:
				{
					result = listCatalogsResponse.Result;
					isCancelled = false;
					error = null;
					return true;
				}
				case CancelResponse _:
				{
					result = new SortedSet<string>();
					isCancelled = true;
					error = null;
					return true;
				}
				case ErrorResponse errorResponse:
				{
					result = new SortedSet<string>();
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				}
				default:
				{
					throw new ArgumentException("Illegal type for the DiscoverCatalogs response:" + response);
				}
			}
		}

		/// <summary>
		/// Lists the cubes of a catalog. Like DiscoverCatalogs, it returns an empty list rather
		/// than null on cancel or error.
		/// </summary>
		private bool DiscoverCubes(string connectionId, string catalogName, int operationTimeout, CancellationToken cancellationToken, out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new ListCubesRequest(connection, catalogName, operationTimeout);
			var response = Execute(() => DataProvider.ListCubes(request, cancellationToken), "ListCubes", cancellationToken);
			switch (response)
			{
				case ListCubesResponse listCubesResponse:
				{
					result = listCubesResponse.Result;
					isCancelled = false;
					error = null;
					return true;
				}
				case CancelResponse _:
				{
					result = new List<QualifiedCubeName>();
					isCancelled = true;
					error = null;
					return true;
				}
				case ErrorResponse errorResponse:
				{
					result = new List<QualifiedCubeName>();
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				}
				default:
				{
					throw new ArgumentException("Illegal type for the DiscoverCubes response:" + response);
				}
			}
		}

		/// <summary>
		/// Loads cube metadata. On cancel or error the result is null rather than an empty object.
		/// </summary>
		private bool LoadMetadata(string connectionId, MetadataExtensionsEnum metadataExtensions, string catalogName, string cubeName, int operationTimeout, CancellationToken cancellationToken, out CubeMetadata result, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new LoadMetadataRequest(connection, metadataExtensions, catalogName, cubeName, operationTimeout);
			var response = Execute(() => DataProvider.LoadMetadata(request, cancellationToken), "LoadMetadata", cancellationToken);
			switch (response)
			{
				case LoadMetadataResponse loadMetadataResponse:
				{
					result = loadMetadataResponse.Metadata;
					isCancelled = false;
					error = null;

					// Metadata is cached in the client manager only when the response carries
					// non-empty CacheData. Cancelled and failed loads never reach the cache.
					if(!string.IsNullOrEmpty(result.CacheData))
					{
						SapBwClientManager.CacheMetadata(connectionId, catalogName, cubeName, loadMetadataResponse.Metadata, client);
					}
					return true;
				}
				case CancelResponse _:
				{
					result = null;
					isCancelled = true;
					error = null;
					return true;
				}
				case ErrorResponse errorResponse:
				{
					result = null;
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				}
				default:
				{
					throw new ArgumentException("Illegal type for the LoadMetadata response:" + response);
				}
			}
		}

		/// <summary>
		/// Runs an MDX query through the chosen interface and the manager's default execution mode.
		/// A successful response is written to memory and read back before its table is returned.
		/// </summary>
		private bool ExecuteMdxQuery(string connectionId, QueryInterface queryInterface, string mdxQuery, string catalogName, string cubeName, int operationTimeout, CancellationToken cancellationToken, out DataTable result, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			// Only RsrMdx maps to RsrMdx; every other QueryInterface value selects OlapBapi.
			var queryInterfaceEnum = queryInterface == QueryInterface.RsrMdx ? QueryInterfaceEnum.RsrMdx : QueryInterfaceEnum.OlapBapi;
			var queryExecutionMode = SapBwClientManager.DefaultQueryExecutionMode;
			var request = new ExecuteMdxQueryRequest(connection, queryInterfaceEnum, queryExecutionMode, mdxQuery, catalogName, cubeName, operationTimeout);
			var response = Execute(() => DataProvider.ExecuteMdxQuery(request, cancellationToken), "ExecuteMdxQuery", cancellationToken);
			switch (response)
			{
				case ExecuteMdxQueryResponse executeMdxQueryResponse:
				{
					// Round-trips the response through a MemoryStream. The returned table comes
					// from the re-read copy, executeMdxQueryResponse0, not from the response the
					// provider produced.
					using (var memoryStream = new MemoryStream())
					{
						try
						{
							using (var binaryWriter = new BinaryWriter(memoryStream))
							{
								executeMdxQueryResponse.Write(binaryWriter);
								binaryWriter.Flush();
								// Rewinding to the start is required so the reader sees the header
								// byte the writer emitted first.
								memoryStream.Position = 0;
								using (var binaryReader = new BinaryReader(memoryStream))
								{
									// The reader expects the first byte to be 6. Any other value
									// raises an IOException, which the catch below turns into a
									// connection error.
									var header = binaryReader.ReadByte();
									if (header != 6)
									{
										throw new IOException("Illegal header byte for the ExecuteMdxQuery response:" + header);
									}
									var executeMdxQueryResponse0 = new ExecuteMdxQueryResponse(binaryReader);
									{
										result = executeMdxQueryResponse0.Result;
										isCancelled = false;
										error = null;
										return true;
									}
								}
							}
						}
						catch (ObjectDisposedException e)
						{
							// A disposed stream, reader or writer during the round trip is
							// reported as a connection-unknown error and returns false, without
							// setting isCancelled.
							Logger.Error("ExecuteMdxQuery: A instance is closed for SapBwClient#" + LogId, e);
							result = null;
							isCancelled = false;
							error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
							return false;
						}
						catch (IOException e)
						{
							// I/O failures during the round trip, including a wrong header byte,
							// map to the same connection-unknown error with the exception message.
							Logger.Error("ExecuteMdxQuery: I/O error for SapBwClient#" + LogId, e);
							result = null;
							isCancelled = false;
							error = DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
							return false;
						}
					}
				}
				case CancelResponse _:
				{
					result = null;
					isCancelled = true;
					error = null;
					return true;
				}
				case ErrorResponse errorResponse:
				{
					result = null;
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				}
				default:
				{
					throw new ArgumentException("Illegal type for the ExecuteMdxQuery response:" + response);
				}
			}
		}

		/// <summary>
		/// Loads the members of a hierarchy. Unlike the discovery workers, it returns null instead
		/// of an empty list on cancel or error.
		/// </summary>
		private bool LoadHierarchyMembers(string connectionId, string catalogName, string cubeName, string hierarchyUniqueName, int operationTimeout, CancellationToken cancellationToken, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new LoadHierarchyMembersRequest(connection, catalogName, cubeName, hierarchyUniqueName, operationTimeout);
			var response = Execute(() => DataProvider.LoadHierarchyMembers(request, cancellationToken), "LoadHierarchyMembers", cancellationToken);
			switch (response)
			{
				case LoadHierarchyMembersResponse loadHierarchyMembersResponse:
					result = loadHierarchyMembersResponse.Result;
					isCancelled = false;
					error = null;
					return true;
				case CancelResponse _:
					result = null;
					isCancelled = true;
					error = null;
					return true;
				case ErrorResponse errorResponse:
					result = null;
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				default:
					throw new ArgumentException("Illegal type for the Load hierarchy members response:" + response);
			}
		}

		/// <summary>
		/// Loads the children of a single member. Null-versus-empty handling matches
		/// LoadHierarchyMembers.
		/// </summary>
		private bool LoadHierarchyMemberChildren(string connectionId, string catalogName, string cubeName, string hierarchyUniqueName, string memberUniqueName, int operationTimeout, CancellationToken cancellationToken, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new LoadHierarchyMemberChildrenRequest(connection, catalogName, cubeName, hierarchyUniqueName, memberUniqueName, operationTimeout);
			var response = Execute(() => DataProvider.LoadHierarchyMemberChildren(request, cancellationToken), "LoadHierarchyMemberChildren", cancellationToken);
			switch (response)
			{
				case LoadHierarchyMemberChildrenResponse loadHierarchyMemberChildrenResponse:
					result = loadHierarchyMemberChildrenResponse.Result;
					isCancelled = false;
					error = null;
					return true;
				case CancelResponse _:
					result = null;
					isCancelled = true;
					error = null;
					return true;
				case ErrorResponse errorResponse:
					result = null;
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				default:
					throw new ArgumentException("Illegal type for the Load hierarchy member children response:" + response);
			}
		}

		/// <summary>
		/// Validates a member by caption and unique name, and returns the provider's matching
		/// members. On cancel or error the result is null.
		/// </summary>
		private bool MemberValidation(string connectionId, string catalogName, string cubeName, string hierarchyUniqueName, string memberCaption, string memberUniqueName, int operationTimeout, CancellationToken cancellationToken, out IList<MemberData> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new MemberValidationRequest(connection, catalogName, cubeName, hierarchyUniqueName, memberCaption, memberUniqueName, operationTimeout);
			var response = Execute(() => DataProvider.MemberValidation(request, cancellationToken), "MemberValidation", cancellationToken);
			switch (response)
			{
				case MemberValidationResponse memberValidationResponse:
					result = memberValidationResponse.Result;
					isCancelled = false;
					error = null;
					return true;
				case CancelResponse _:
					result = null;
					isCancelled = true;
					error = null;
					return true;
				case ErrorResponse errorResponse:
					result = null;
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				default:
					throw new ArgumentException("Illegal type for the MemberValidation response:" + response);
			}
		}

		/// <summary>
		/// Asks the provider for the hierarchy's all-member unique name.
		/// </summary>
		private bool DetermineHierarchyAllMember(string connectionId, string catalogName, string cubeName, string hierarchyUniqueName, int operationTimeout, CancellationToken cancellationToken, out string allMember, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new DetermineHierarchyAllMemberRequest(connection, catalogName, cubeName, hierarchyUniqueName, operationTimeout);
			var response = Execute(() => DataProvider.DetermineHierarchyAllMember(request, cancellationToken), "DetermineHierarchyAllMember", cancellationToken);
			switch (response)
			{
				case DetermineHierarchyAllMemberResponse determineHierarchyAllMemberResponse:
					// An empty or null name from the provider is normalized to null, so callers
					// test only for null.
					allMember = string.IsNullOrEmpty(determineHierarchyAllMemberResponse.Result) ? null : determineHierarchyAllMemberResponse.Result;
					isCancelled = false;
					error = null;
					return true;
				case CancelResponse _:
					allMember = null;
					isCancelled = true;
					error = null;
					return true;
				case ErrorResponse errorResponse:
					allMember = null;
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				default:
					throw new ArgumentException("Illegal type for the DetermineHierarchyAllMember response:" + response);
			}
		}

		/// <summary>
		/// Checks whether a cube exists in a catalog, returning the matching qualified names. It
		/// uses empty lists on cancel or error, as DiscoverCubes does.
		/// </summary>
		private bool ContainsCube(string connectionId, string catalogName, string cubeName, int operationTimeout, CancellationToken cancellationToken, out IList<QualifiedCubeName> result, out bool isCancelled, out DataAdapterMethodError error)
		{
			var connection = connectionMappings[connectionId];
			var request = new ContainsCubeRequest(connection, catalogName, cubeName, operationTimeout);
			var response = Execute(() => DataProvider.ContainsCube(request, cancellationToken), "ContainsCube", cancellationToken);
			switch (response)
			{
				case ContainsCubeResponse containsCubeResponse:
					result = containsCubeResponse.Result;
					isCancelled = false;
					error = null;
					return true;
				case CancelResponse _:
					result = new List<QualifiedCubeName>();
					isCancelled = true;
					error = null;
					return true;
				case ErrorResponse errorResponse:
					result = new List<QualifiedCubeName>();
					isCancelled = false;
					error = HandleError(errorResponse);
					return false;
				default:
					throw new ArgumentException("Illegal type for the ContainsCube response:" + response);
			}
		}
		#endregion

	}
}
