/*
 * Reads the rows of a simple SELECT straight from one BigQuery table through the Storage Read API
 * instead of running a SQL job. TryCreate checks the query and the table, then opens a read
 * session that carries only the selected top-level columns and the WHERE text as a row
 * restriction. Execute starts one background reader per session stream. Each reader turns Arrow
 * record batches into flattened row dictionaries and pushes them into its own bounded queue, and
 * the result writer drains those queues one after another. A shared cancellation source stops
 * every reader when one of them fails or when execution ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Apache.Arrow;
using Apache.Arrow.Types;
using Google.Api.Gax;
using Google.Api.Gax.ResourceNames;
using Google.Cloud.BigQuery.Storage.V1;
using Google.Cloud.BigQuery.V2;
using Google.Protobuf;
using log4net;
using Grpc.Core;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using TableName = Google.Cloud.BigQuery.Storage.V1.TableName;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors;

/// <summary>
/// Executor whose instances exist only after TryCreate has accepted the query and a read session
/// has been created.
/// </summary>
internal class BigQueryStorageExecutor : BigQueryExecutor
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(BigQueryStorageExecutor));

    /// <summary>
    /// Client built in TryCreateReadSession with the credential taken from the REST client. It
    /// serves the ReadRows calls for every stream of the session.
    /// </summary>
    private readonly BigQueryReadClient bigQueryReadClient;
    private readonly CancellationToken cancellationToken;
    /// <summary>
    /// One entry per SELECT column, in select order, so the same name can occur more than once.
    /// </summary>
    private readonly List<SqlColumnName> columnNames;
    private readonly SqlQuery query;
    private readonly QueryResultWriter resultWriter;
    /// <summary>
    /// Server-side read session. Its Streams list sets how many parallel readers Execute starts,
    /// and its Arrow schema is used to decode every batch.
    /// </summary>
    private readonly ReadSession session;

    /// <summary>
    /// Private, so every instance comes from TryCreate after all of its checks have passed.
    /// </summary>
    private BigQueryStorageExecutor(SqlQuery unnestedQuery, QueryResultWriter resultWriter, List<SqlColumnName> columnNames, BigQueryReadClient bigQueryReadClient, ReadSession session, CancellationToken cancellationToken)
    {
        query = unnestedQuery;
        this.resultWriter = resultWriter;
        this.columnNames = columnNames;
        this.cancellationToken = cancellationToken;
        this.bigQueryReadClient = bigQueryReadClient;
        this.session = session;
    }

    /// <summary>
    /// Returns false and leaves bigQueryExecutor null as soon as one check fails, logging the
    /// reason at debug level. Checks that need no network run before the table lookup and the read
    /// session RPC.
    /// </summary>
    public static bool TryCreate(BigQueryClient client, SqlQuery unnestedQuery, AdapterDataSchema schema,
        QueryResultWriter resultWriter, CancellationToken cancellationToken,
        out BigQueryExecutor bigQueryExecutor)
    {
        var columnNames = new List<SqlColumnName>();
        bigQueryExecutor = null;
        Google.Apis.Auth.OAuth2.ICredential credential;
        var initializer = client.Service.HttpClientInitializer;

        // For a GoogleCredential its underlying credential is used. Any HttpClientInitializer that
        // is neither kind rejects the Storage path.
        if (initializer is Google.Apis.Auth.OAuth2.GoogleCredential googleCredential)
        {
            credential = googleCredential.UnderlyingCredential;
            Logger.Debug("Trying to use BigQuery Storage API with GoogleCredential.");
        }
        else if (initializer is Google.Apis.Auth.OAuth2.UserCredential userCredential)
        {
            credential = userCredential;
            Logger.Debug("Trying to use BigQuery Storage API with UserCredential.");
        }
        else
        {
            Logger.Debug("The BigQuery Storage API cannot be used because no GoogleCredential or UserCredential could be retrieved from the service.");
            return false;
        }
            
        // A read session can only project columns and filter rows, so DISTINCT, grouping, HAVING,
        // ordering and query parameters are rejected here.
        if (unnestedQuery.SelectClause.Distinct || unnestedQuery.GroupByClause != null ||
            unnestedQuery.HavingClause != null || unnestedQuery.OrderByClause != null ||
            unnestedQuery.Parameters.Count > 0)
        {
            Logger.Debug("The BigQuery Storage API cannot be used because the query either contains parameters or a GROUP BY, HAVING and/or ORDER BY clause.");
            return false;
        }

        if (unnestedQuery.FromClause.TableReference is not SqlTableNameReference tableReference)
        {
            Logger.Debug("The BigQuery Storage API cannot be used because the FROM clause does not refer to a table.");
            return false;
        }

        // A table defined by a custom query has no stored table that the read API could open.
        if (schema.DataSchema.Tables[tableReference.TableName.Name].IsCustomQuery)
        {
            Logger.Debug("The BigQuery Storage API cannot be used because the FROM clause refers to a custom query.");
            return false;
        }

        // Every SELECT item must be a bare column reference. An expression such as a function call
        // rejects the whole query.
        foreach (var selectColumn in unnestedQuery.SelectClause.Columns)
        {
            if (selectColumn.Expression is not SqlColumnName sqlColumnName)
            {
                Logger.DebugFormat("The BigQuery Storage API cannot be used because the alias '{0}' does not refer to a table column.", selectColumn.Alias);
                return false;
            }
            columnNames.Add(sqlColumnName);
        }

        if (!client.TryGetTable(tableReference.TableName.Name, out var table))
        {
            Logger.Debug("The BigQuery Storage API cannot be used because the requested table cannot be found.");
            return false;
        }

        // Only resource type "TABLE" is accepted. A view or any other type returns false.
        var type = table.Resource.Type;
        if (type != "TABLE")
        {
            Logger.DebugFormat("The BigQuery Storage API cannot be used because the data table is of type '{0}'.", type);
            return false;
        }

        // Where clause
        var whereClause = (string)null;
        // The WHERE expression is rendered to BigQuery SQL text and later sent as the session's
        // row restriction. Filters that reference repeated columns are rejected first.
        if (unnestedQuery.WhereClause != null)
        {
            var repeatedColumnsExtractor = new BigQueryRepeatedFormatter.RepeatedColumnsExtractor();
            unnestedQuery.WhereClause.Accept(repeatedColumnsExtractor);
            if (repeatedColumnsExtractor.Result.Count > 0)
            {
                Logger.DebugFormat("The BigQuery Storage API cannot be used because the WHERE clause references repeated columns: {0}.",
                    string.Join(", ", repeatedColumnsExtractor.Result.Select(c => "'" + c.ColumnName + "'")));
                return false;
            }
            var whereClauseFormat = new BigQueryFormatter.BigQuerySqlFormatterVisitor(schema.DataSchema, unnestedQuery.Parameters, false);
            unnestedQuery.WhereClause.Expression.Accept(whereClauseFormat);
            whereClause = whereClauseFormat.Result;
        }
            
        // A failed session RPC is logged and turned into a false result instead of an exception.
        var error = TryCreateReadSession(table, columnNames.Select(c => c.ColumnName), whereClause, credential,
            out var client_, out var session);
        if (error != null)
        {
            Logger.Debug("The BigQuery Storage API could not establish a connection to the table.", error);
            return false;
        }

        if (Logger.IsDebugEnabled)
        {
            Logger.DebugFormat("The BigQuery Storage API will be run for table '{0}' with {1} columns, columns in the query = {2}.", table.FullyQualifiedId, table.Schema.Fields.Count, columnNames.Count);
        }
            
        bigQueryExecutor = new BigQueryStorageExecutor(unnestedQuery, resultWriter, columnNames, client_, session, cancellationToken);
        return true;
    }

    /// <summary>
    /// The rows are materialized with ToList before Add. The caller disposes recordBatch right
    /// after this call, and the lazy rows from FlattenRecordBatch would otherwise read released
    /// Arrow buffers. Add blocks while the queue is full and throws when the token is cancelled.
    /// </summary>
    public static void WriteRecordBatchToQueue(RecordBatch recordBatch, List<string> columnNames,
        IDictionary<string, IArrowArrayReader> valuePatchers, BlockingCollection<IEnumerable<IDictionary<string, object>>> queue,
        CancellationToken cancellationToken)
    {
        var rowDictionaries = FlattenRecordBatch(columnNames, recordBatch, valuePatchers);
        queue.Add(rowDictionaries.ToList(), cancellationToken);
    }

    /// <summary>
    /// Produces the result by streaming every session stream into the writer. It returns the
    /// writer's error, or an error mapped from the exception when a reader fails.
    /// </summary>
    public override DataAdapterMethodError Execute(NativeQueryExecutionDiagnostics diagnostics)
    {
        // We always use the name from the query. That is, we ignore case sensivity.
        var columnNames = this.columnNames.Select(x => x.ColumnName).ToList();
        // A session with zero streams holds no rows. The writer still receives the column names
        // and an empty row list.
        if (session.Streams.Count <= 0)
        {
            // Return empty results.
            using var writer = new BigQueryStorageValueWriter(resultWriter, this.query, columnNames);
            return writer.WriteValues(new List<Dictionary<string, object>>(), diagnostics);
        }

        // The schema is converted and serialized once. Each stream batch carries only record data
        // and is decoded against this serialized schema.
        var schema = session.ArrowSchema.ToApacheArrowSchema();
        var serializedArrowSchema = schema.Serialize();
        var schemaFields = schema.FieldsList.GetLeafFields("").ToDictionary(x => x.Key, x => x.Value);
        // One reader per distinct selected column name, looked up by name in GetRows.
        var arrayReaders = CreateArrowArrayReaders(schemaFields, this.columnNames);
            
        // Cancelled when a reader fails or when Execute leaves, so the remaining readers stop
        // producing.
        var dataLoadingCancellationSource = new CancellationTokenSource();
            
        try
        {
            var dataLoadingCancellationToken = dataLoadingCancellationSource.Token;
            // Token that throws in case either the parent was canceled or we use Cancel() above.
            var combinedCancellationToken =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, dataLoadingCancellationToken).Token;

            (BlockingCollection<IEnumerable<IDictionary<string, object>>> queue, Task pipelineTask)
                PipelinePerSubStream(ReadStream subStream)
            {
                // Each stream gets its own request and its own queue. The capacity of 1000 counts
                // batches, not rows, and bounds memory when a reader runs ahead of the writer.
                var readRowsRequest = new ReadRowsRequest { ReadStream = subStream.Name };
                var queue = new
                    BlockingCollection<IEnumerable<IDictionary<string, object>>>(1000 /*max items in collection*/);

                async Task TableReader()
                {
                    // The ReadRows response stream is disposed when the reader ends, whether it
                    // ends normally or by an exception.
                    await using var stream = bigQueryReadClient.ReadRows(readRowsRequest).GetResponseStream();
                    try
                    {
                        while (await stream.MoveNextAsync(combinedCancellationToken).ConfigureAwait(false))
                        {
                            using var recordBatch =
                                ArrowHelper.DeserializeArrowRecordBatch(stream.Current.ArrowRecordBatch,
                                    serializedArrowSchema);
                            WriteRecordBatchToQueue(recordBatch, columnNames, arrayReaders, queue,
                                combinedCancellationToken);
                        }
                    }
                    finally
                    {
                        // Completing the queue in a finally block lets the writer's consuming
                        // enumeration end even when this reader fails or is cancelled. Without it
                        // the writer would wait forever on this queue.
                        queue.CompleteAdding();
                    }
                }

                // If the combined token is already cancelled, the task is cancelled without
                // running TableReader.
                var task = Task.Run(TableReader, combinedCancellationToken);
                return (queue, task);
            }

            // ToList starts every reader now, before any queue is consumed.
            var substreamAndTableReaderTasks =
                session.Streams.Select(subStream => PipelinePerSubStream(subStream)).ToList();
            var collections = substreamAndTableReaderTasks.Select(x => x.queue).ToList();
            var subStreamTasks = substreamAndTableReaderTasks.Select(x => x.pipelineTask).ToList();
            try
            {
                var backgroundTask = Task.Run(() =>
                {
                    // This thread simply waits for completion of all tasks. It may throw an exception.
                    // We call WaitAll() here since we need to compute an aggregated exception,
                    // that includes all the exceptions that happened in the sub-tasks.
                    try
                    {
                        // Waits for all readers. If the combined token is cancelled, this throws
                        // OperationCanceledException, which the AggregateException handler below
                        // does not catch.
                        Task.WaitAll(subStreamTasks.ToArray(), combinedCancellationToken);
                    }
                    catch (AggregateException aggregateException)
                    {
                        // If something goes wrong we want to trigger the cancellation token so that
                        // the other data loading tasks stop producing data (AKA fail-fast)
                        // (this will actually throw an exception in the queue)
                        dataLoadingCancellationSource.Cancel();
                        
                        // In case of failure we generate a proper client error
                        if (aggregateException.InnerException != null)
                        {
                            // Rethrowing the first inner exception faults backgroundTask, and the
                            // wait after the writer finishes reports it to Execute.
                            throw aggregateException.InnerException;
                        }
                    }
                }, cancellationToken);
                    
                // Queues are consumed in stream order, so rows from the second stream are read
                // only after the first queue has completed. Meanwhile the other readers keep
                // filling their queues up to capacity. The inner SelectMany flattens each batch's
                // row list.
                var iterable = collections.SelectMany(queue => queue.GetConsumingEnumerable(combinedCancellationToken).SelectMany(x => x));
                using var writer = new BigQueryStorageValueWriter(resultWriter, query, columnNames);
                var dataAdapterMethodError = writer.WriteValues(iterable, diagnostics);
                // This also takes care of throwing in case the result adding above hit a problem
                backgroundTask.WaitWithUnwrappedExceptions(cancellationToken);
                    
                return dataAdapterMethodError;
            }
            catch (AggregateException ex)
            {
                // A DataAdapterMethodException keeps its own error. Any other inner exception
                // becomes an unknown external error carrying the aggregate's message.
                if (ex.InnerException is DataAdapterMethodException dataAdapterMethodException)
                {
                    return dataAdapterMethodException.Error;
                }
                    
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
            finally
            {
                // Cancelling first frees readers that are still blocked in Add on a full queue,
                // for example after the writer stopped early. Their exceptions are swallowed, and
                // queues and tasks are disposed only after every reader has ended.
                dataLoadingCancellationSource.Cancel();
                try
                {
                    Task.WaitAll(subStreamTasks.ToArray());
                }
                catch (AggregateException)
                {
                }
                collections.ForEach(q => q.Dispose());
                subStreamTasks.ForEach(t => t.Dispose());
            }
        }
        finally
        {
            dataLoadingCancellationSource?.Dispose();
        }
    }

    /// <summary>
    /// No SQL text is sent on this path, so a fixed marker stands in the query string field.
    /// </summary>
    public override QueryExecutionInfo UpdateQueryExecutionInfo(MutableQueryExecutionInfo mutableExecutionInfo)
    {
        mutableExecutionInfo.QueryString = "N/A (Using Storage API)";
        return mutableExecutionInfo.AsImmutable(); ;
    }

    /// <summary>
    /// Starts the walk at the top-level fields with an empty path prefix.
    /// </summary>
    private static IEnumerable<IDictionary<string, object>> FlattenRecordBatch(List<string> columnNames, RecordBatch recordBatch, IDictionary<string, IArrowArrayReader> arrowArrayReaders)
    {
        var schemaFields = recordBatch.Schema.FieldsList
                                      .Select(f => (f, recordBatch.Column(f.Name), String.Empty))
                                      .ToList();
        return GetRows(schemaFields, columnNames, arrowArrayReaders);
    }

    /// <summary>
    /// Builds one dictionary per row from the flat leaf columns, then multiplies rows by each list
    /// column's elements. Example: a row with a=1, list [b]=[x, y] and list [c]=[p] becomes two
    /// rows, {a=1, [b]=x, [c]=p} and {a=1, [b]=y, [c]=p}.
    /// </summary>
    private static IEnumerable<IDictionary<string, object>> GetRows(ICollection<(Field, IArrowArray, string)> fields,
        List<string> columnNames, IDictionary<string, IArrowArrayReader> arrowArrayReaders)
    {
        var (flatFields, listFields) = SeparateListFields(fields, columnNames);

        // Row count is the longest top-level array, or 0 when there are no fields.
        var numberOfFlatRows = fields.Select(f => f.Item2.Length).DefaultIfEmpty().Max();
        var flatRows = Enumerable.Range(0, numberOfFlatRows).Select(a => new Dictionary<string, object>(flatFields.Count)).ToList();
        foreach (var (_, array, name) in flatFields)
        {
            int i = 0;
            // Values come out in row order, and the i-th value lands in the i-th row dictionary.
            foreach (var value in arrowArrayReaders[name].ReadArrowArray(array))
            {
                flatRows[i++][name] = value;
            }
        }

        if (listFields.Count == 0)
        {
            return flatRows;
        }

        // Create a list per row by picking elements from each array of type[]
        var nestedRows = flatRows.Select(d => new IEnumerable<KeyValuePair<string, object>>[] { d })
                                 .ToList<IEnumerable<IEnumerable<KeyValuePair<string, object>>>>();
        // Each list element is handled as a field named "[listName]" under the list's own path
        // prefix, so a list "tags" yields the path "[tags]" and a struct member x inside list
        // "items" yields "[items].x".
        foreach (var (listField, listArray, name) in listFields)
        {
            var listElementSchema = ((ListType)listField.DataType).ValueField;
            var newField = new Field("[" + listField.Name + "]", listElementSchema.DataType, listElementSchema.IsNullable, listElementSchema.Metadata);

            for (var i = 0; i < numberOfFlatRows; i++)
            {
                var arrowData = listArray.GetSlicedValues(i);

                // An empty list yields one empty dictionary, so the row is kept with no element
                // values instead of being dropped.
                var elementRows = GetRows(new List<(Field, IArrowArray, string)>{(newField, arrowData, name)}, columnNames, arrowArrayReaders).DefaultIfEmpty(new Dictionary<string, object>());
                // The current sequence is copied to a local before nestedRows[i] is reassigned.
                // Otherwise the lazy lambda would read the new value and refer to itself.
                var iterator = nestedRows[i];
                nestedRows[i] = elementRows.SelectMany(elementRow => iterator.Select(nestedRow => nestedRow.Concat(elementRow)));
            }
        }

        return nestedRows.SelectMany(nestedRow => nestedRow.Select(row =>
                             row.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)));
    }

    /// <summary>
    /// Walks struct members recursively, building dotted paths, and splits leaves from lists. A
    /// leaf is kept only when its path is a requested column name, while every list found is
    /// returned with its prefix.
    /// </summary>
    private static (IList<(Field, IArrowArray, string)> flatFields, IList<(Field, ListArray, string)> listFields) SeparateListFields(
        IEnumerable<(Field, IArrowArray, string)> fields, IList<string> columnNames)
    {
        var flatFields = new List<(Field, IArrowArray, string)>();
        var listFields = new List<(Field, ListArray, string)>();

        void Inner(IEnumerable<(Field, IArrowArray, string)> tuples)
        {
            foreach (var tuple in tuples)
            {
                switch (tuple.Item1.DataType)
                {
                    case ListType:
                        listFields.Add((tuple.Item1, tuple.Item2 as ListArray, tuple.Item3));
                        break;
                    case StructType structType:
                    {
                        // Child arrays of a struct receive the parent's offset, null count and
                        // length, so they line up with the parent's rows. Their paths get the
                        // prefix "parent.".
                        var structTuples = structType.Fields
                                                .Zip(((StructArray)tuple.Item2).Fields,
                                                     (f, q) => (f, q.UpdateArrowArrayMetadata(f.DataType, tuple.Item2.Offset, tuple.Item2.NullCount, tuple.Item2.Length), $"{tuple.Item3}{tuple.Item1.Name}."));
                        Inner(structTuples);
                        break;
                    }
                    default:
                    {
                        var newPath = $"{tuple.Item3}{tuple.Item1.Name}";
                        if (columnNames.Contains(newPath))
                        {
                            flatFields.Add((tuple.Item1, tuple.Item2, newPath));
                        }

                        break;
                    }
                }
            }
        }

        Inner(fields);
        return (flatFields, listFields);
    }

    /// <summary>
    /// GroupBy removes duplicate column names, and the first SqlColumnName of each group chooses
    /// the reader. A name that is missing from schemaFields throws KeyNotFoundException.
    /// </summary>
    private static IDictionary<string, IArrowArrayReader> CreateArrowArrayReaders(Dictionary<string, Field> schemaFields, IList<SqlColumnName> sqlColumnNames)
    {
        return sqlColumnNames.GroupBy(x => x.ColumnName).ToDictionary(g => g.Key, g => schemaFields[g.Key].DataType.GetArrowArrayReader(g.First()));
    }

    /// <summary>
    /// Returns null on success, or the RpcException on a failed session RPC. Other exceptions
    /// propagate. The client is assigned even when the RPC fails.
    /// </summary>
    private static Exception TryCreateReadSession(BigQueryTable table, IEnumerable<string> columnNames,
        string whereClause, Google.Apis.Auth.OAuth2.ICredential credential, out BigQueryReadClient bigQueryReadClient,
        out ReadSession session)
    {
        var builder = new BigQueryReadClientBuilder
        {
            Credential = credential
        };

        session = null;
        bigQueryReadClient = builder.Build();

        // Create read session request
        var billingProject = ProjectName.FromProject(table.Reference.ProjectId);
        var name = TableName.FromProjectDatasetTable(table.Reference.ProjectId, table.Reference.DatasetId, table.Reference.TableId);
        var tableReadOptions = new ReadSession.Types.TableReadOptions();
        // Only top-level fields are named, so nested paths such as "a.x" and "a.y" both select
        // "a".
        tableReadOptions.SelectedFields.Add(columnNames.Select(GetStructSelector));
        if (whereClause != null)
        {
            tableReadOptions.RowRestriction = whereClause;
        }

        var readSession = new ReadSession
        {
            Table = name.ToString(),
            DataFormat = DataFormat.Arrow,
            ReadOptions = tableReadOptions
        };
            
        var request = new CreateReadSessionRequest
        {
            Parent = billingProject.ToString(),
            ReadSession = readSession,
            MaxStreamCount = Environment.ProcessorCount
        };

        try
        {
            session = bigQueryReadClient.CreateReadSession(request);
            return null;
        }
        catch (RpcException ex)
        {
            return ex;
        }
    }

    /// <summary>
    /// Reduces a column path to its top-level field name. For example, "[items].x" becomes
    /// "items.x" and then "items".
    /// </summary>
    private static string GetStructSelector(string columnName)
    {
        //we replace bracets in case there is another field row[someothern.field].nested 
        return Strings.ReplaceOrdinal(Strings.ReplaceOrdinal(columnName, "[", ""), "]", "").Split('.')[0];
    }
}
