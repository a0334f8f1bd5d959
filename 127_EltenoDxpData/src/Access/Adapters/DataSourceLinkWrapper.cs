/*
 * Binds a data adapter execution context, a data source link and credentials together. Adapter
 * code can then open connections, materialize query results and run partitioned queries by
 * supplying only handlers and tokens. Service lookups pass straight to the execution context, and
 * connection calls go to the link with the stored context and credentials. Both result paths build
 * a data engine table through the CxxSession taken from the context. The four partitioning entry
 * points differ only in serial or parallel mode and in whether a schema is given, and all funnel
 * into one private method.
 */
using System;
using System.Threading;

using log4net;

using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal sealed class DataSourceLinkWrapper : IDataSourceLinkExecutionContext
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataSourceLinkWrapper));

        private readonly DataAdapterExecutionContext executionContext;
        private readonly DataAccessDataSourceLink dataSourceLink;
        private readonly AdapterCredentials credentials;

        public DataSourceLinkWrapper(
            DataAdapterExecutionContext executionContext,
            DataAccessDataSourceLink dataSourceLink,
            AdapterCredentials credentials)
        {
            this.executionContext = executionContext;
            this.dataSourceLink = dataSourceLink;
            this.credentials = credentials;
        }

        public T GetService<T>()
            where T : class
        {
            return executionContext.GetService<T>();
        }

        public object GetService(Type serviceType)
        {
            return executionContext.GetService(serviceType);
        }

        public void ExecuteWithConnection<TConnection>(
            CancellationToken? cancellationToken,
            ConnectionHandler<TConnection> method) where TConnection : Elteno.Dxp.Data.Access.Adapters.DataAdapterConnection
        {
            // Adapts the plain handler to the link's two-argument callback by discarding the
            // second argument, so one link entry point serves both handler kinds.
            this.dataSourceLink.ExecuteWithConnection<TConnection>(
                this.executionContext,
                this.credentials,
                cancellationToken,
                (connection, _) =>
                {
                    method(connection);
                    return;
                });
        }

        public void ExecuteWithConnection<TConnection>(
            CancellationToken? cancellationToken,
            CancelableConnectionHandler<TConnection> method) where TConnection : Elteno.Dxp.Data.Access.Adapters.DataAdapterConnection
        {
            this.dataSourceLink.ExecuteWithConnection(this.executionContext, this.credentials, cancellationToken, method);
        }

        public DataAdapterDirectQueryResult MaterializeQueryResult(SqlQuery query, QueryMaterializationExecutor queryExecutor)
        {
            // The context must supply a CxxSession. The query executor runs against the result
            // writer the link provides, and the finished table is wrapped as a direct query
            // result.
            CxxSession session = executionContext.GetService<CxxSession>();

            return DataAccessDataSourceLink.CreateTableForQueryResult(
                query,
                session,
                resultWriter => queryExecutor(resultWriter),
                null).AsDirectQueryResult();
        }

        public bool TryPartitionQuery(SqlQuery originalQuery, QueryPartExecutor partitionExecutor, CancellationToken cancellationToken, out DataAdapterDirectQueryResult completeResult)
        {
            return TryPartitionQuery(originalQuery, null, partitionExecutor, ImportQueryExecutionMode.Serial, cancellationToken, out completeResult);
        }

        public bool TryPartitionQueryParallel(
            SqlQuery originalQuery,
            QueryPartExecutor partitionExecutor,
            CancellationToken cancellationToken,
            out DataAdapterDirectQueryResult completeResult)
        {
            return TryPartitionQuery(originalQuery, null, partitionExecutor, ImportQueryExecutionMode.Parallel, cancellationToken, out completeResult);
        }

        public bool TryPartitionQuery(SqlQuery originalQuery, AdapterDataSchema schema, QueryPartExecutor partitionExecutor, CancellationToken cancellationToken, out DataAdapterDirectQueryResult completeResult)
        {
            // A null schema wrapper passes a null DataSchema, which is the same as calling the
            // overloads that take no schema.
            return TryPartitionQuery(originalQuery, schema?.DataSchema, partitionExecutor, ImportQueryExecutionMode.Serial, cancellationToken, out completeResult);
        }

        public bool TryPartitionQueryParallel(
            SqlQuery originalQuery,
            AdapterDataSchema schema,
            QueryPartExecutor partitionExecutor,
            CancellationToken cancellationToken,
            out DataAdapterDirectQueryResult completeResult)
        {
            return TryPartitionQuery(originalQuery, schema?.DataSchema, partitionExecutor, ImportQueryExecutionMode.Parallel, cancellationToken, out completeResult);
        }

        private bool TryPartitionQuery(SqlQuery originalQuery, DataSchema schema, QueryPartExecutor partitionExecutor, ImportQueryExecutionMode executionMode, CancellationToken cancellationToken, out DataAdapterDirectQueryResult completeResult)
        {
            ImportQueryExecutionPlan plan;
            try
            {
                Logger.Debug("Creating import plan.");
                // Only a NotSupportedException from planning counts as "cannot partition". Any
                // other exception, and any failure while executing the plan, propagates to the
                // caller.
                plan = ImportQueryPartitioning.CreatePlan(originalQuery, schema, executionMode);
            }
            catch (NotSupportedException exception)
            {
                Logger.InfoFormat("Query partitioning is not supported, reason: '{0}'.", exception.Message);
                completeResult = null;
                // The out parameter is assigned on every path; here the caller gets false together
                // with a null result.
                return false;
            }

            var session = executionContext.GetService<CxxSession>();
            var registry = executionContext.GetService<GlobalMethodRegistry>();

            // A fresh id per plan ties the plan's log line to the log lines of each of its part
            // queries.
            Guid loggingId = Guid.NewGuid();
            Logger.DebugFormat("Executing query partitioning plan '{0}'.", loggingId);
            var result = ImportQueryPartitioning.ExecutePlan(plan, session, registry, (q, token) =>
            {
                Logger.DebugFormat("Executing import query for plan '{0}': {1}", loggingId, q);
                // Each part query goes to the adapter's executor, and its result is unwrapped with
                // ExtractMethodResult before ExecutePlan uses it.
                return partitionExecutor(q, token).ExtractMethodResult();
            }, cancellationToken);

            completeResult = result.AsDirectQueryResult();
            return true;
        }
    }
}
