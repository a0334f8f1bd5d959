/*
 * Bridges a live-data server connection to the adapter interface by listing tables, running
 * one-off snapshot queries and running streaming queries whose results are pushed to a callback.
 * Each query is transformed and formatted from the generic SQL model, then run through the native
 * query tracker service. Snapshot results are checked cell by cell against the expected runtime
 * types before they are written. Streaming queries attach handlers to an event-based result, which
 * buffers tuples after the first snapshot and publishes results to the callback. Started streaming
 * queries are kept in a disposable collection and a GUID queue, so Dispose can close them and
 * report each closure to the registry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using DraraNor.LiveView.API;
using ITable = DraraNor.LiveView.API.ITable;
using DraraNor.SB;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm {
	internal sealed class DraraNorLdmAdapterConnection : DataAdapterConnection {
		/// <summary>
		/// These are stored under QueryTypeInfoKey in the tracker's data source info, so snapshot
		/// and streaming runs can be told apart.
		/// </summary>
		private const string QueryTypeInfoKey = "QueryType";
		private const string QueryTypeSnapshot = "Snapshot";
		private const string QueryTypeStreaming = "Streaming started";

		private readonly DraraNorLdmConnectionConfig config;
		private readonly bool includeSysTables;

		/// <summary>
		/// connectionLock serializes the start of streaming queries. closed is set first in Dispose
		/// and read by the streaming exception handler to ignore errors raised while queries shut
		/// down.
		/// </summary>
		private readonly object connectionLock = new object();
		private bool closed;

		/// <summary>
		/// May be null. Every use below is guarded by a null check or the ?. operator.
		/// </summary>
		private readonly StreamingQueryRegistry streamingQueries;
		/// <summary>
		/// Ids of streaming queries that were registered with streamingQueries. Dispose drains the
		/// queue and reports OnClosed once for each id.
		/// </summary>
		private readonly ConcurrentQueue<Guid> queryGuidQueue = new ConcurrentQueue<Guid>();
		private readonly INativeQueryTrackerService queryTracker;

		private readonly IDraraNorLdmConnection connection;

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DraraNorLdmAdapterConnection));

		/// <summary>
		/// Holds one permanent-close action for each started streaming query. Disposing the
		/// collection runs those actions.
		/// </summary>
		private readonly DisposableCollection startedQueries = new DisposableCollection();

		/// <summary>
		/// The base class is given a DummyExecutionContext, so any service it looks up resolves to
		/// null. The real executionContext is used only here, to fetch the query tracker and the
		/// pool that supplies the connection for this config.
		/// </summary>
		public DraraNorLdmAdapterConnection(IDataAdapterExecutionContext executionContext, DraraNorLdmConnectionConfig connectionConfig,
			bool includeSysTables, StreamingQueryRegistry streamingQueries) : base(new DummyExecutionContext()) {
			this.includeSysTables = includeSysTables;
			this.streamingQueries = streamingQueries;
			this.queryTracker = executionContext.GetService<INativeQueryTrackerService>();

			var referenceCounter = executionContext.GetService<DraraNorLdmConnectionPool>();

			this.connection = referenceCounter.GetConnection(connectionConfig);
			this.config = connectionConfig;
		}

		/// <summary>
		/// Returns null on success. A LiveViewException becomes a connection error with
		/// canReconnect false, built inside the configured thread impersonation. Other exception
		/// types are not caught and propagate to the caller.
		/// </summary>
		public DataAdapterMethodError? TestConnection() {
			try {
				connection.TestConnection();
				return null;
			} catch(LiveViewException e) {
				Logger.Debug("Failed to open connection.", e);

				DataAdapterMethodError error = null;
				this.config.ThreadSettings.ImpersonateWithNoCheck(() => {
						error = this.CreateConnectionError(e, false);
					});
				return error;
			}
		}

		/// <summary>
		/// Every service lookup returns null, whatever type is asked for.
		/// </summary>
		private class DummyExecutionContext : IDataAdapterExecutionContext {
			public object GetService(Type serviceType) {
				return null;
			}
			public T GetService<T>() where T : class {
				return null;
			}
		}

		/// <summary>
		/// The SBDF writer is disposed in finally only when cancellation has not been requested. A
		/// cancelled write therefore leaves this writer undisposed.
		/// </summary>
		internal static DataAdapterMethodError? WriteResult(
			LdmSqlQuery query,
			QueryResultWriter resultWriter,
			StdfTableMetadata tableMetadata,
			IEnumerable<IList<object>> tuples,
			CancellationToken cancellationToken) {

			var writer = TableWriter.CreateSbdfWrapper(resultWriter.AcquireSbdfTableWriter(tableMetadata));
			try {
				return WriteResultImpl(query, writer, tableMetadata, tuples, cancellationToken);
			}
			finally {
				if(!cancellationToken.IsCancellationRequested) {
					writer.Dispose();
				}
			}
		}

		/// <summary>
		/// Same as WriteResult, but the writer is disposed by the using block whether or not
		/// cancellation was requested.
		/// </summary>
		internal static DataAdapterMethodError? WriteResult2(
			LdmSqlQuery query,
			QueryResultWriter2 resultWriter,
			StdfTableMetadata tableMetadata,
			IEnumerable<IList<object>> tuples,
			CancellationToken cancellationToken) {

			using(var writer = resultWriter.GetWriter(tableMetadata)) {
				return WriteResultImpl(query, writer, tableMetadata, tuples, cancellationToken);
			}
		}

		/// <summary>
		/// Walks the tuples row by row and writes cells by position, so every tuple needs at least
		/// Columns.Count entries. Cancellation is checked before each cell and throws. Writing
		/// stops at the first error, and cells already added stay in the writer. The type check
		/// needs an exact runtime type match, so for example an int value in a long column returns
		/// InvalidDataTypeError. Null values skip the check and are written as they are.
		/// </summary>
		private static DataAdapterMethodError? WriteResultImpl(LdmSqlQuery query, TableWriter writer, StdfTableMetadata tableMetadata, IEnumerable<IList<object>> tuples, CancellationToken cancellationToken) {
			foreach(var tuple in tuples) {
				for(var i = 0; i < tableMetadata.Columns.Count; i++) {
					cancellationToken.ThrowIfCancellationRequested();

					var column = tableMetadata.Columns[i];
					object value = tuple[i];
					// Timestamps arrive wrapped. A wrapper that carries an Error aborts the whole
					// write with that error; otherwise its Value is unwrapped and checked like any
					// other cell.
					var timestamp = value as LdmTimestamp;
					if (timestamp != null) {
						if (timestamp.Error != null) {
							return timestamp.Error;
						}
						value = timestamp.Value;
					}
					
					if(value != null && value.GetType() != column.DataType.RuntimeType) {
						return InvalidDataTypeError(query, column, DataValueType.FromType(value.GetType()));
					}
					writer.AddValue(value);
				}
			}
			return null;
		}

		/// <summary>
		/// Takes the base definitions and removes the Single and Multiple prompt types from each
		/// one. A definition with no prompt types left is dropped. For example, one with Single
		/// plus another type keeps only that other type, while one with just Single disappears from
		/// the list.
		/// </summary>
		protected override DataAdapterMethodError? GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions) {
			var error = base.GetPromptDefinitionsCore(cancellationToken, schema, out promptDefinitions);
			if(error != null) {
				return error;
			}

			var promptDefinitionsList = new List<PromptDefinition>();
			foreach(var d in promptDefinitions) {
				var t = d.AsMutable();

				t.PromptTypes.Clear();
				foreach(var x in d.PromptTypes.Except(new[] { PromptType.Single, PromptType.Multiple })) {
					t.PromptTypes.Add(x);
				}

				if(t.PromptTypes.Any()) {
					promptDefinitionsList.Add(t.AsImmutable());
				}
			}

			promptDefinitions = promptDefinitionsList;

			return null;
		}

		/// <summary>
		/// The connection is tested before any work, and a failing test is returned unchanged. The
		/// query runs as a SNAPSHOT inside the tracker. A LiveViewException from execution becomes
		/// a method error, and other exceptions propagate. Column metadata is built from the
		/// original query, while type errors report against the transformed one.
		/// </summary>
		protected override DataAdapterMethodError? ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext) {
			var connectorError = TestConnection();
			if(connectorError != null) {
				return connectorError;
			}

			var transformedQuery = TransformQuery(query, schema.DataSchema);
			var queryString = FormatQuery(transformedQuery);

			var queryConfig = new QueryConfig {
				QueryString = queryString,
				QueryType = QueryConfig.QueryTypes.SNAPSHOT,
			};

			return TrackQuery(QueryTypeSnapshot, queryString, logContext,
				(diagnostics) => {
					var result = new EventBasedQueryResult();
					try {
						DraraNorLdmQueryExecuter.ExecuteQuery(connection, result, queryConfig, cancellationToken);
					} catch(LiveViewException e) {
						return this.CreateMethodError(e, false, transformedQuery, queryString);
					}

					var columnTypes = new List<Type>();
					var tableMetadata = query.GetSbdfTableMetadata(columnTypes);

					// Each keyed tuple from the result is converted to a list in the order the
					// result's collection enumerates. The list is built once so the count and the
					// writer see the same rows.
					var tuples = result.Tuples.Select(kvp => LdmTuples.ToList(kvp.Value)).ToList();
					diagnostics.RecordsReturned = tuples.Count > 0 ? tuples.Count : 0;
					diagnostics.NumberOfColumns = query.SelectClause.Columns.Count;
					return WriteResult(transformedQuery, resultWriter, tableMetadata, tuples, cancellationToken);
				}, cancellationToken);
		}

		/// <summary>
		/// Unlike the snapshot path, this path does not test the connection first. The method
		/// returns once the query has started; data then arrives later through the event handlers
		/// below. Those handlers share the local state declared here and push results through
		/// resultCallback.
		/// </summary>
		protected override DataAdapterMethodError? ExecuteStreamingQueryCore(SqlQuery query, AdapterDataSchema schema, StreamingQueryCallback resultCallback, IDictionary<string, string> logContext, CancellationToken cancellationToken) {
			var transformedQuery = TransformQuery(query, schema.DataSchema);
			var queryString = FormatQuery(transformedQuery);

			var queryConfig = new QueryConfig {
				QueryString = queryString,
				QueryType = QueryConfig.QueryTypes.LIVEVIEW,
			};

			var result = new EventBasedQueryResult();

			var columnTypes  =new List<Type>();
			var tableMetadata = query.GetSbdfTableMetadata(columnTypes);

			var queryId = Guid.NewGuid();

			var tuples = new LdmTuples();

			// liveQuery is assigned when the query starts and cleared only by a permanent
			// DisposeQuery under queryLock.
			IDraraNorLdmQuery liveQuery = null;
			var queryLock = new object();

			// snapshotReceived gates incremental tuple events until the first snapshot has been
			// published. didChange marks that a result is pending. supportsAggMarkEvents becomes
			// true at the first aggregation-mark begin event and switches publishing to once per
			// batch.
			var snapshotReceived = false;
			var didChange = false;
			var supportsAggMarkEvents = false;

			// An aggregation-mark batch starts with no pending change. At the end of the batch, a
			// single result is published only if some tuple event inside it set didChange.
			result.BeginAggMarkEvent += (a, b) => {
				didChange = false;
				supportsAggMarkEvents = true;
			};
			result.EndAggMarkEvent += (a, b) => {
				CorePerformanceCounters.Data.IncrementDraraNorEndAggMarkCount();
				UpdateStreamingQueryResult();
			};
			// Clearing the buffer and closing the gate means tuple events during a snapshot are
			// ignored. The snapshot contents are copied from result.Tuples when the snapshot ends.
			result.BeginSnapshotEvent += (a, b) => {
				Logger.DebugFormat("Begin snapshot for query '{0}'.", queryId);
				snapshotReceived = false;
				didChange = false;
				tuples.Clear();
			};
			result.TupleAdded += (sender, args) => {
				CorePerformanceCounters.Data.IncrementDraraNorTupleEventCount();
				if(!snapshotReceived) {
					return;
				}
				tuples.Add(args.Key, args.Tuple);
				NotifyParentAboutChange();
			};
			result.TupleRemoved += (sender, args) => {
				CorePerformanceCounters.Data.IncrementDraraNorTupleEventCount();
				if(!snapshotReceived) {
					return;
				}
				tuples.Remove(args.Key);
				NotifyParentAboutChange();
			};
			// The update is propagated only if there is no old tuple or some changed field differs
			// by object.Equals. For example, a field reported as changed from 5 to 5 is ignored.
			// An empty ChangedFields list is ignored too.
			result.TupleUpdated += (sender, args) => {
				CorePerformanceCounters.Data.IncrementDraraNorTupleEventCount();
				if(!snapshotReceived) {
					return;
				}
				// Compare the old tuple to the new tuple to check if the event should be propagated.
				var eventHasChanged = false;
				foreach(var field in args.ChangedFields) {
					var newValue = args.Tuple.GetField(field.Index);
					if(args.OldTuple == null) {
						// No old tuple. The event is for sure a change.
						eventHasChanged = true;
						break;
					}
					var oldValue = args.OldTuple.GetField(field.Index);
					if(!object.Equals(newValue, oldValue)) {
						// Different tuples. Something has really happened.
						eventHasChanged = true;
						break;
					}
				}
				if(!eventHasChanged) {
					// The tuple was unchanged. Do not notify the parent.
					return;
				}
				tuples.Update(args.Key, args.Tuple);
				NotifyParentAboutChange();
			};
			// didChange is forced true so a result is published even for an empty snapshot. The
			// gate opens only after that publish, so incremental events always build on the
			// snapshot contents.
			result.EndSnapshotEvent += (a, b) => {
				tuples.AddAll(result.Tuples);
				if(Logger.IsDebugEnabled) {
					Logger.DebugFormat("Received snapshot for query '{0}'. Num tuples: {1}.", queryId, result.Tuples.Count);
				}
				didChange = true;
				UpdateStreamingQueryResult();
				snapshotReceived = true;
			};
			// After Dispose every query exception is ignored. A closed connection is logged at
			// debug level and any other code at error level; both are then reported through
			// NotifyError with canReconnect true.
			result.QueryExceptionEvent += (sender, args) => {
				if(this.closed) {
					// Parent has disposed. The query is expected to throw on close.
					return;
				}
				if(args.Exception.Code == LiveViewExceptionCode.CONNECTION_CLOSED) {
					Logger.DebugFormat("Connection for query '{0}' was closed.", queryId);
				} else {
					if(Logger.IsErrorEnabled) {
						Logger.Error("An error occurred while executing query '{0}'.".FormatInvariant(queryId), args.Exception);
					}
				}
				var error = this.CreateMethodError(args.Exception, true, transformedQuery, queryString);
				NotifyError(error);
			};
			// Under connectionLock, the query starts with NotifyError as its error callback. A
			// permanent-close action is registered for Dispose, and when a registry exists the id
			// is both reported as started and queued for closure.
			return TrackQuery(QueryTypeStreaming, queryString, logContext,
				(diagnostics) => {
					try {
						Logger.DebugFormat("Starting query '{0}'.", queryId);
						lock(this.connectionLock) {
							Robustness.Validate(this.connection != null, "Connection closed");
							liveQuery = this.connection.ExecuteQuery(queryConfig, result, NotifyError);
							this.startedQueries.Add(() => DisposeQuery(true));
							if(this.streamingQueries != null) {
								this.streamingQueries.OnStarted(queryId, queryString, logContext);
								this.queryGuidQueue.Enqueue(queryId);
							}
							diagnostics.NumberOfColumns = query.SelectClause.Columns.Count;
							return null;
						}
					} catch(LiveViewException e) {
						// A failure to start is reported to the registry as an error, then
						// returned as a method error through the tracker.
						this.streamingQueries?.OnError(queryId);
						if(Logger.IsErrorEnabled) {
							Logger.Error("Failed to start query '{0}'.".FormatInvariant(queryId), e);
						}
						return this.CreateMethodError(e, true, transformedQuery, queryString);
					}
				}, cancellationToken);

			// A permanent close closes the query, clears liveQuery and tells the callback the
			// external query closed. A later permanent call then does nothing. A non-permanent
			// close calls Close(false) but keeps the reference, so a later permanent close still
			// runs and notifies.
			void DisposeQuery(bool permanent){
				lock(queryLock) {
					if (liveQuery != null) {
						liveQuery?.Close(permanent);
						if (permanent) {
							liveQuery = null;
							resultCallback.OnExternalQueryClosed();
						}
					}
				}
			}

			// Pushes an error result to the callback. Errors of type DataAdapterConnectionError
			// leave the query open; any other error closes it non-permanently.
			void NotifyError(DataAdapterMethodError err)
			{
				this.streamingQueries?.OnError(queryId);
				resultCallback.OnDataAvailable(new LdmStreamingQueryResult(err));
				if(!(err is DataAdapterConnectionError)) {
					DisposeQuery(permanent: false);
				}
			}

			// Publishes a new result that wraps the same shared tuples buffer each time. didChange
			// is not cleared here; only the begin events for aggregation marks and snapshots reset
			// it.
			void UpdateStreamingQueryResult() {
				if(!didChange) {
					// Nothing has happened. Do nothing.
					return;
				}
				CorePerformanceCounters.Data.IncrementDraraNorConnectorUpdateCount();
				var streamingResult = new LdmStreamingQueryResult(transformedQuery, tableMetadata, tuples, NotifyError);
				resultCallback.OnDataAvailable(streamingResult);
			}

			// Reports the update to the registry and marks a pending change. Without
			// aggregation-mark support, every tuple event publishes a result immediately.
			void NotifyParentAboutChange() {
				this.OnNewData(queryId);
				didChange = true;
				if(!supportsAggMarkEvents) {
					// No support for performant streaming. Send updates directly to parent.
					UpdateStreamingQueryResult();
				}
			}
		}

		/// <summary>
		/// Builds the data source info from the server host name and the query type, plus a user
		/// name set by the first of the two callbacks passed to Handle. Running the executor, with
		/// its diagnostics object, is then left to the tracker.
		/// </summary>
		private DataAdapterMethodError? TrackQuery(string queryType, string queryString, IDictionary<string, string> logContext, QueryExecutor executor, CancellationToken cancellationToken)
		{
			var info = new Dictionary<string, string> {
				["Server"] = this.config.LiveViewUri.HostName,
				[QueryTypeInfoKey] = queryType,
			};
			this.config.Credentials?.Handle(
				x => {
					info["DatabaseUser"] = x.Username;
				},
				_ => { });
			var queryInfo = new MutableQueryExecutionInfo {
				QueryString = queryString,
				DataSourceType = DraraNorLdmAdapterFactory.TypeIdentifier,
				DataSourceInfo = new ReadOnlyAttributes(info),
				LogContext = new ReadOnlyAttributes(logContext),
			}.AsImmutable();
			return queryTracker.ExecuteQuery(queryInfo, executor, cancellationToken);
		}

		/// <summary>
		/// Tables whose query languages do not include LIVEVIEW are skipped with an info log. The
		/// table name is used as both the identifier name and the display name. On a
		/// LiveViewException, tables is null and the error has no query attached.
		/// </summary>
		protected override DataAdapterMethodError? GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables) {
			var connectorError = this.TestConnection();
			if(connectorError != null) {
				tables = null;
				return connectorError;
			}

			var returnList = new List<TableIdentifier>();
			try {
				foreach(ITable sourceTable in this.connection.ListTables(this.includeSysTables)) {
					if(!sourceTable.QueryLanguages.Contains(LiveViewQueryLanguage.LIVEVIEW)) {
						Logger.InfoFormat("'{0}' does not support LIVEVIEW queries and will not be added.", sourceTable.Name);
						continue;
					}
					returnList.Add(new TableIdentifier(sourceTable.Name, sourceTable.Name, sourceTable.Group));
				}

				tables = returnList;
				return null;
			} catch(LiveViewException e) {
				tables = null;
				return this.CreateMethodError(e, false, null, null);
			}
		}

		/// <summary>
		/// Relations are never reported; the result is always an empty array with no error.
		/// </summary>
		protected override DataAdapterMethodError? GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive,
			out IReadOnlyList<DataRelationSchema> relations) {
			relations = Array.Empty<DataRelationSchema>();
			return null;
		}

		/// <summary>
		/// closed is set before anything else so that exceptions raised while queries close are
		/// ignored. Started queries are closed permanently before the shared connection is
		/// disposed. After that, the registry is told each queued id has closed.
		/// </summary>
		protected override void Dispose(bool disposing) {
			this.closed = true;
			base.Dispose(disposing);

			this.startedQueries.Dispose();
			this.connection.Dispose();
			if(this.streamingQueries != null) {
				while(this.queryGuidQueue.TryDequeue(out var q)) {
					this.streamingQueries.OnClosed(q);
				}
			}
		}

		/// <summary>
		/// Columns whose external type has no mapping are left out of the schema, and only a debug
		/// message records it.
		/// </summary>
		private static void AddColumnToTableSchema(MutableDataTableSchema tableSchema, DraraNor.SB.Schema.Field column, IList<SemanticInterpretation> semanticInterpretations) {
			var columnName = column.Name;
			var externalTypeName = column.DataType.Name;
			var dataType = GetDataValueType(externalTypeName, semanticInterpretations);
			if(dataType != null) {
				tableSchema.AddColumn(columnName, dataType);
				Logger.DebugFormat("Successfully mapped column '{0}' with external type '{1}' to the Elteno data type '{2}'.",
					columnName, externalTypeName, dataType);
			} else {
				Logger.DebugFormat("Could not map column '{0}' with external type '{1}' to a Elteno data type.",
					columnName, externalTypeName);
			}
		}

		/// <summary>
		/// Looks up index definitions for the given tables with a single snapshot query that joins
		/// one escaped name and group condition per table with OR. From each Indices value, only
		/// the part before the first ';' is used, split on ','. For example, "id,ts;other" gives
		/// the key columns id and ts.
		/// </summary>
		private DataAdapterMethodError? TryGetPrimaryKeyColumns(
			IDraraNorLdmConnection connection,
			IEnumerable<TableIdentifier> tables,
			CancellationToken cancellationToken,
			out IDictionary<TableIdentifier, string[]> primaryKeyColumns) {

			var whereClauses = string.Join(" OR ", tables.Select(t =>
				"(Name = {0} AND TableGroup = {1})".Printf(Escape(t.DisplayName), Escape(t.DisplayGroup))
			));
			var queryString = "SELECT Name, TableGroup, Indices FROM LVTables WHERE {0}".Printf(whereClauses);

			var queryConfig = new QueryConfig {
				QueryString = queryString,
				QueryType = QueryConfig.QueryTypes.SNAPSHOT,
			};
			var result = new EventBasedQueryResult();
			try {
				DraraNorLdmQueryExecuter.ExecuteQuery(connection, result, queryConfig, cancellationToken);
			} catch(LiveViewException e) {
				primaryKeyColumns = null;
				return this.CreateMethodError(e, false, null, queryString);
			}

			primaryKeyColumns = new Dictionary<TableIdentifier, string[]>();
			foreach(var tuple in result.Tuples.Values) {
				var name = tuple.GetString("Name");
				var group = tuple.GetString("TableGroup");
				var primaryKeyColumn = tuple.GetString("Indices")
					.Split(new [] {';'}).First()
					.Split(new [] {','});
				primaryKeyColumns[new TableIdentifier(name, name, group)] = primaryKeyColumn;
			}
			return null;
		}

		/// <summary>
		/// Formats the text as a string constant with the same formatter used for generated
		/// queries, so its quoting matches theirs.
		/// </summary>
		private static string Escape(string str) {
			var args = SqlQueryFactory.CreateConstantValue(str, DataValueType.String);
			return DraraNorLdmQueryFormatter.FormatExpression(args);
		}

		/// <summary>
		/// When the exception is not recognized as a connection error, falls back to a generic
		/// unknown connection error with shouldRetryConnect false.
		/// </summary>
		private DataAdapterMethodError CreateConnectionError(LiveViewException exception, bool canReconnect) {
			return LdmConnectionError.TryCreateConnectionError(exception, new LdmConnectionErrorContext(canReconnect, this.config.AuthenticationMode))
				?? new LdmConnectionError(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterConnectionUnknownError, exception.Message, shouldRetryConnect: false);
		}

		/// <summary>
		/// Recognized connection errors come first. After that, cases are chosen by exception code
		/// plus ordinal substrings of the message, and the first match wins. The window start time
		/// case applies only to a query with a WhenClause; query may be null here. Anything
		/// unmatched becomes an unknown external query error carrying the query string.
		/// </summary>
		private DataAdapterMethodError CreateMethodError(LiveViewException exception, bool canReconnect, LdmSqlQuery query, string queryString) {
			var connectionError = LdmConnectionError.TryCreateConnectionError(exception, new LdmConnectionErrorContext(canReconnect, this.config.AuthenticationMode));
			if(connectionError != null) {
				return connectionError;
			}

			var externalMessage = exception.GetExternalError();

			switch(exception.Code) {
				case LiveViewExceptionCode.ILLEGAL_MODE_ACCESS
					 when exception.Message.ContainsOrdinal("permitted to list LiveView tables"):
					var additionalDetails = new List<LocalizedKeyValuePair> {
						new LocalizedKeyValuePair(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterExternalError_ExternalErrorLabel, exception.Message),
					};
					return DataAdapterMethodError.CreateKnownRuntimeError(Resources.UnauthorizedToListTablesError, additionalDetails);
				case LiveViewExceptionCode.QUERY_INVALID
					 when query?.WhenClause != null && exception.Message.ContainsOrdinal("window start time"):
					var knownAdditionalDetails = new List<LocalizedKeyValuePair>() {
						new LocalizedKeyValuePair(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterExternalQueryError_SubmittedQueryLabel, queryString),
						new LocalizedKeyValuePair(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterExternalError_ExternalErrorLabel, externalMessage),
					};
					return DataAdapterMethodError.CreateKnownRuntimeError(Resources.InvalidTimeRange, knownAdditionalDetails);
				case LiveViewExceptionCode.QUERY_INVALID
					 when exception.Message.ContainsOrdinal("Code of method") &&
						  exception.Message.ContainsOrdinal("grows beyond"):
					var additionalDetails2 = new List<LocalizedKeyValuePair>() {
						new LocalizedKeyValuePair(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterExternalQueryError_SubmittedQueryLabel, queryString),
						new LocalizedKeyValuePair(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterExternalError_ExternalErrorLabel, externalMessage),
					};
					return DataAdapterMethodError.CreateKnownRuntimeError(Resources.ExpressionSizeError, additionalDetails2);
				case LiveViewExceptionCode.EXCESSIVE_RESULT_QUEUE_SIZE: {
					var queueSizeDetails = new List<LocalizedKeyValuePair>() {
						new LocalizedKeyValuePair(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterExternalQueryError_SubmittedQueryLabel, queryString),
						new LocalizedKeyValuePair(Elteno.Dxp.Data.Access.Properties.Resources.DataAdapterExternalError_ExternalErrorLabel, externalMessage),
					};
					return DataAdapterMethodError.CreateKnownRuntimeError(Resources.QueryResultQueueSizeExceededError, queueSizeDetails);
				}
				default:
					return DataAdapterMethodError.CreateUnknownExternalQueryError(externalMessage, queryString);
			}
		}

		/// <summary>
		/// The FROM clause is cast directly to a table name reference to get the source table. When
		/// the column traces back to a plain column, the message is rewritten to name it. Otherwise
		/// the formatted expression is added as a detail.
		/// </summary>
		private static DataAdapterMethodError InvalidDataTypeError(LdmSqlQuery query, StdfColumnMetadata column, DataValueType actualType) {
			var expectedType = DataValueTypeConverter.ToDataValueType(column.DataType);
			var message = Resources.InvalidDataTypeError.Format(expectedType, actualType);

			var additionalDetails = new List<LocalizedKeyValuePair>();

			var tableName = ((SqlTableNameReference)query.Query.FromClause.TableReference).TableName.Name;
			additionalDetails.Add(new LocalizedKeyValuePair(Resources.SourceTableLabel, tableName));

			var columnExpression = GetColumnExpression(query, column.Name);
			if(columnExpression != null) {
				var columnName = columnExpression as SqlColumnName;
				if(columnName != null) {
					message = Resources.InvalidDataTypeForColumnError.Format(expectedType, columnName.ColumnName, actualType);
					additionalDetails.Add(new LocalizedKeyValuePair(Resources.SourceColumnLabel, columnName.ColumnName));
				} else {
					var formattedExpression = DraraNorLdmQueryFormatter.FormatExpression(columnExpression);
					additionalDetails.Add(new LocalizedKeyValuePair(Resources.ExpressionLabel, formattedExpression));
				}
			}

			return DataAdapterMethodError.CreateKnownRuntimeError(message, additionalDetails);
		}

		/// <summary>
		/// Finds the select column by alias. If it is a plain column name and a GROUP BY exists, it
		/// resolves to the GROUP BY expression with that alias. For example, a select of g with
		/// GROUP BY floor(x) AS g returns floor(x). Returns null when no select column matches.
		/// </summary>
		private static SqlExpression GetColumnExpression(LdmSqlQuery query, string aliasName) {
			var selectedColumn = query.Query.SelectClause.Columns.FirstOrDefault(c => c.Alias == aliasName);
			if(selectedColumn == null) {
				return null;
			}

			var selectedColumnExpression = selectedColumn.Expression as SqlColumnName;
			if(selectedColumnExpression == null || query.Query.GroupByClause == null) {
				return selectedColumn.Expression;
			}

			foreach(var groupByColumn in query.Query.GroupByClause.Columns) {
				if(selectedColumnExpression.ColumnName == groupByColumn.Alias) {
					return groupByColumn.Expression;
				}
			}
			return selectedColumn.Expression;
		}

		private static LdmSqlQuery TransformQuery(SqlQuery query, DataSchema schema) {
			Logger.DebugFormat(CultureInfo.InvariantCulture, "Query before adapter specific transformations: {0}", query);
			var transformedQuery = DraraNorLdmQueryTransformer.Transform(query, schema);
			Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after adapter specific transformations: {0}", transformedQuery);
			return transformedQuery;
		}

		private static string FormatQuery(LdmSqlQuery ldmQuery) {
			var queryString = DraraNorLdmQueryFormatter.FormatQuery(ldmQuery);
			Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after formatting: {0}", queryString);
			return queryString;
		}

		/// <summary>
		/// Matching ignores case. TIMESTAMP maps to TimeSpan when the interval interpretation is
		/// present and to DateTime otherwise. Unknown type names give null, which callers use to
		/// skip the column.
		/// </summary>
		private static DataValueType GetDataValueType(string externalTypeName, IList<SemanticInterpretation> semanticInterpretations) {
			switch(externalTypeName.ToUpperInvariant()) {
				case "BOOL":
					return DataValueType.Bool;
				case "DOUBLE":
					return DataValueType.Double;
				case "INT":
					return DataValueType.Int;
				case "LONG":
					return DataValueType.Long;
				case "STRING":
					return DataValueType.String;
				case "TIMESTAMP":
					if(semanticInterpretations.Contains(SemanticInterpretation.TIMESTAMP_INTERVAL)) {
						return DataValueType.TimeSpan;
					}
					return DataValueType.DateTime;
				case "BLOB":
					return DataValueType.Binary;
				default:
					return null;
			}
		}

		/// <summary>
		/// Does nothing when no streaming registry was supplied.
		/// </summary>
		private void OnNewData(Guid queryId) {
			this.streamingQueries?.OnDataUpdated(queryId);
		}
	}
}
