/*
 * Implements an adapter connection for a tabular source by handing each operation to pluggable
 * implementations. The connection handler opens a native connection, runs a lambda on it and turns
 * adapter or native exceptions into a method error. It returns null on success and passes the
 * lambda's value out. Query execution prepares the SQL and registers execution info with the
 * native query tracker service. It then streams reader rows through per-column converters into an
 * SBDF table writer. Where an optional implementation is null, the base class behaviour is used
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    internal sealed class TabularAdapterConnection<TNativeConnection, TNativeException> : DataAdapterConnection
        where TNativeConnection : IDisposable
        where TNativeException : Exception
    {
        private readonly ILog logger;
        private readonly DataAdapterTypeIdentifier typeId;
        /// <summary>
        /// Supplies value converters keyed by schema value type and runtime type when per-column
        /// writers are built.
        /// </summary>
        private readonly TypeMappings typeMappings;
        /// <summary>
        /// Passed unchanged as the data source info in every query's execution info.
        /// </summary>
        private readonly ReadOnlyAttributes dataSourceInfo;
        /// <summary>
        /// Holds the pluggable parts. When CustomQueryValidator, ForeignKeysLoader or
        /// SchemaInfoLoader is null, the matching method defers to the base class.
        /// </summary>
        private readonly TabularConnectionImpls<TNativeConnection, TNativeException> impls;

        public TabularAdapterConnection(ILog logger, IDataAdapterExecutionContext executionContext, DataAdapterTypeIdentifier typeId, TypeMappings typeMappings, ReadOnlyAttributes dataSourceInfo, TabularConnectionImpls<TNativeConnection, TNativeException> impls)
            : base(executionContext)
        {
            this.logger = logger;
            this.typeId = typeId;
            this.typeMappings = typeMappings;
            this.dataSourceInfo = dataSourceInfo;
            this.impls = impls;
        }

        protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
        {
            // Without a validator the base implementation answers, and the query is not even
            // prepared.
            if (impls.CustomQueryValidator == null)
            {
                return base.ValidateCustomQueryCore(cancellationToken, name, query, parameters, out schema);
            }

            PreparedQuery customQuery;
            try
            {
                // Preparation runs before any connection is opened, so a
                // DataAdapterMethodException thrown here is returned as its own error with a null
                // schema.
                customQuery = impls.QueryPreparer.PrepareCustomQuery(name, query, parameters);
            }
            catch (DataAdapterMethodException ex)
            {
                schema = null;
                return ex.Error;
            }

            // Putting the formatted query in the context makes a native exception map to a query
            // error that names this query text.
            return impls.ConnectionHandler.ExecuteMethod(new MethodContext(logger, customQuery.FormattedQuery, cancellationToken), connection =>
            {
                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Running custom query validation: {0}", customQuery.FormattedQuery);
                    logger.Debug("Parameters:");
                    foreach (PreparedParameter parameter in customQuery.ParameterValues)
                    {
                        // A null parameter value is logged as the text Null value instead of an
                        // empty string.
                        logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}; Value = '{1}'", parameter.Key, parameter.Value ?? "Null value");
                    }
                }

                DataTableSchema validatedSchema =
                    impls.CustomQueryValidator.ValidateCustomQuery(connection, name, customQuery, cancellationToken);

                logger.DebugFormat("Mapped {0} column(s).", validatedSchema.Columns.Count);

                return validatedSchema;
            }, out schema);
        }

        protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            return impls.ConnectionHandler.ExecuteMethod(new MethodContext(logger), connection =>
            {
                // ToList forces the loader to run inside the lambda while the connection is still
                // open. A lazy sequence would be enumerated after the handler had disposed the
                // connection.
                var tableIdentifiers = impls.TablesLoader.GetTables(connection, cancellationToken).ToList();
                return tableIdentifiers;
            }, out tables);
        }

        protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            return impls.ConnectionHandler.ExecuteMethod(new MethodContext(logger), connection =>
            {
                var ts = new List<DataTableSchema>();
                foreach (DataTableSchema schema in impls.TableSchemaLoader.GetTableSchemas(connection, tables, cancellationToken))
                {
                    // A table whose columns were all dropped is still returned; it is only warned
                    // about, and only when it does not allow a custom definition.
                    if (schema.Columns.Count == 0 && !schema.SupportsCustomDefinition)
                    {
                        logger.WarnFormat("All columns for table {0} ({1}) have unsupported types.", schema.Name, schema.DisplayName);
                    }

                    ts.Add(schema);
                }

                // The cast makes the lambda's result type match the out parameter, so the generic
                // ExecuteMethod infers T as IReadOnlyList<DataTableSchema>.
                return (IReadOnlyList<DataTableSchema>)ts;
            }, out tableSchemas);
        }

        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
        {
            // Relations can only be built when foreign keys can be loaded; otherwise the base
            // class answers.
            if (impls.ForeignKeysLoader != null)
            {
                return impls.ConnectionHandler.ExecuteMethod(new MethodContext(logger), connection =>
                {
                    return GetTableRelations(connection, tables, recursive, cancellationToken);
                }, out relations);
            }

            return base.GetTableRelationsCore(cancellationToken, tables, recursive, out relations);
        }

        protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
        {
            var loader = impls.SchemaInfoLoader;
            if (loader == null)
            {
                return base.GetAdapterSchemaInfoCore(cancellationToken, dataSchema, out adapterSchemaInfo);
            }

            // A loader that needs no connection uses the parameterless overload, so no connection
            // is opened and it receives default(TNativeConnection).
            if (loader.RequiresConnection)
            {
                return impls.ConnectionHandler.ExecuteMethod(new MethodContext(logger), connection =>
                {
                    return loader.GetAdapterSchemaInfo(connection, dataSchema, cancellationToken);
                }, out adapterSchemaInfo);
            }
            else
            {
                return impls.ConnectionHandler.ExecuteMethod(new MethodContext(logger), () =>
                {
                    return loader.GetAdapterSchemaInfo(default, dataSchema, cancellationToken);
                }, out adapterSchemaInfo);
            }
        }

        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            // Preparation runs outside the handler and the tracker, so its exceptions leave this
            // method as they are.
            PreparedQuery preparedQuery = impls.QueryPreparer.PrepareQuery(query, schema);

            var paramInfos = new List<QueryParameterInfo>();
            foreach (PreparedParameter parameter in preparedQuery.ParameterValues)
            {
                // Values are recorded as strings; a null value yields a null string rather than an
                // exception.
                paramInfos.Add(new QueryParameterInfo(parameter.Key, parameter.Value?.ToString()));
            }

            if (logger.IsDebugEnabled)
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Running query: {0}", preparedQuery.FormattedQuery);
                logger.Debug("Parameters:");
                foreach (QueryParameterInfo parameter in paramInfos)
                {
                    logger.DebugFormat(CultureInfo.InvariantCulture, "- {0}", parameter);
                }
            }

            // When the query has no parameters, the parameter list is set to null rather than to
            // an empty list.
            var executionInfo = new MutableQueryExecutionInfo
            {
                QueryString = preparedQuery.FormattedQuery,
                QueryParameters = paramInfos.Count > 0 ? paramInfos : null,
                DataSourceType = typeId,
                DataSourceInfo = dataSourceInfo,
                LogContext = new ReadOnlyAttributes(logContext),
            }.AsImmutable();

            // The tracker calls QueryExecution with a diagnostics object that receives the column
            // and row counts.
            return ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(executionInfo, executionDia => QueryExecution(query, preparedQuery, resultWriter, executionDia, cancellationToken), cancellationToken);
        }

        private DataAdapterMethodError QueryExecution(SqlQuery query, PreparedQuery preparedQuery, QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
        {
            // Starts empty and is indexed per reader column below, so GetSbdfTableMetadata must
            // add one expected type per result column, in column order.
            var expectedTypes = new List<Type>();
            StdfTableMetadata tableMetadata = TypeInformation.GetSbdfTableMetadata(query, expectedTypes);
            // Only the error matters here, because the lambda returns null. The native query in
            // the context makes native failures become query errors.
            return impls.ConnectionHandler.ExecuteMethod<object>(new MethodContext(logger, preparedQuery.FormattedQuery, cancellationToken), connection =>
            {
                using ITabularDataReader reader = impls.QueryExecutor.ExecuteQueryReader(connection, preparedQuery, cancellationToken);

                int columnCount = reader.ColumnTypes.Count;
                var writerMappings = new List<Action<object>>(columnCount);
                // The table metadata comes from the query, not from the reader, so the reader's
                // columns must line up with it.
                SbdfTableWriter resultTableWriter = resultWriter.AcquireSbdfTableWriter(tableMetadata);

                for (int i = 0; i < columnCount; ++i)
                {
                    // Each column writer is chosen from the reader's runtime type and the schema's
                    // expected type at the same index.
                    writerMappings.Add(CreateValueWriter(resultTableWriter, reader.ColumnTypes[i], expectedTypes[i]));
                }

                using var monitoredScope = new QueryExecutionMonitoredScope();

                int rowCount = 0;

                foreach (object[] row in reader.ReadRows(cancellationToken))
                {
                    rowCount++;

                    // AddValue takes no column index, so values are written in row-major order and
                    // every row must supply its columns in order.
                    for (int i = 0; i < row.Length; ++i)
                    {
                        object entry = row[i];
                        writerMappings[i].Invoke(entry);
                    }

                    // Cancellation is checked after each full row, so a cancelled query stops
                    // between rows, never in the middle of one.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Checked again after the loop, which also covers a result with zero rows, before
                // the table writer is finished.
                cancellationToken.ThrowIfCancellationRequested();

                // Disposed only after every row is written and cancellation has been checked; an
                // exception earlier skips this call.
                resultTableWriter.Dispose();

                // The row count is stored on both the monitored scope and the tracker diagnostics.
                monitoredScope.RecordsReturned = rowCount;

                executionDiagnostics.NumberOfColumns = columnCount;
                executionDiagnostics.RecordsReturned = rowCount;

                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieved {0} columns and {1} rows.", columnCount, rowCount);
                }

                // The returned value is discarded; the handler's null error is what reports
                // success.
                return null;
            }, out object result);
        }

        private Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeType, Type schemaType)
        {
            // The key combines the schema's value type with the reader's type; for example, schema
            // double with reader decimal forms one key.
            var key = new ValueConverterKey(DataValueType.FromType(schemaType), runtimeType);
            if (!typeMappings.TryGetValueConverter(key, out ValueConverter converter))
            {
                // The fallback uses Convert.ChangeType with the invariant culture, so a string
                // such as 1.5 converts the same under any thread culture.
                converter = o => Convert.ChangeType(o, schemaType, CultureInfo.InvariantCulture);
            }

            return o =>
            {
                // A missing value skips conversion entirely, so no converter ever sees null or
                // DBNull.
                if (o is DBNull || o is null)
                {
                    // For an illegal value the schema type is irrelevant.
                    writer.AddValue(StdfValueType.Int.InvalidValue);
                }
                else
                {
                    try
                    {
                        object convertedValue = converter(o);
                        writer.AddValue(convertedValue);
                    }
                    catch
                    {
                        // The failing value and target type are logged, then the original
                        // exception is rethrown. The handler maps it only if it is a native or
                        // adapter exception.
                        logger.ErrorFormat("Unable to convert object '{0}' to type '{1}'.", o, schemaType);
                        throw;
                    }
                }
            };
        }

        private IReadOnlyList<DataRelationSchema> GetTableRelations(TNativeConnection connection, IEnumerable<TableIdentifier> tables, bool recursive, CancellationToken cancellationToken)
        {
            // All foreign keys of the source are loaded up front, and the loop below filters them
            // in memory.
            List<ForeignKey> foreignKeys = impls.ForeignKeysLoader.GetForeignKeys(connection, cancellationToken).ToList();

            // A HashSet keeps each table once, so Add reports whether a table is new.
            var tablesToGet = new HashSet<TableIdentifier>(tables);
            var followedForeignKeys = new List<ForeignKey>();

            bool loadTables;
            // Each pass follows unfollowed keys whose foreign table is already in the set, adding
            // the primary table; tables match by Name only. The filter is lazy, so a table added
            // earlier in a pass can match keys later in the same list. Example: requested
            // {Orders}, keys listed as Customers→Regions then Orders→Customers. Pass one follows
            // only the second key and adds Customers. With recursive set, pass two follows
            // Customers→Regions, and pass three adds nothing and ends.
            do
            {
                loadTables = false;
                // ForeignKey does not override equality, so Contains compares references and each
                // key object is followed at most once.
                foreach (ForeignKey foreignKey in foreignKeys.Where(fk => !followedForeignKeys.Contains(fk) && tablesToGet.Any(t => t.Name == fk.ForeignTable.Name)))
                {
                    // The |= operator keeps loadTables true if any key in the pass added a new
                    // table. A key to an already known table is still followed but does not force
                    // another pass.
                    loadTables |= tablesToGet.Add(foreignKey.PrimaryTable);
                    followedForeignKeys.Add(foreignKey);
                }
            }
            while (recursive && loadTables);

            // Requested and reached tables are loaded in one call and made mutable so that
            // relations can be attached to them.
            var tableSchemas = impls.TableSchemaLoader.GetTableSchemas(connection, tablesToGet, cancellationToken)
                .Select(t => t.AsMutable())
                .ToList();

            var schema = new MutableDataSchema();
            foreach (MutableDataTableSchema table in tableSchemas)
            {
                schema.Tables.Add(table);
            }

            foreach (ForeignKey foreignKey in followedForeignKeys)
            {
                // Single matches by name and throws if the loader returned none, or several,
                // tables with that name.
                MutableDataTableSchema primaryTableSchema = tableSchemas.Single(t => t.Name == foreignKey.PrimaryTable.Name);
                MutableDataTableSchema foreignTableSchema = tableSchemas.Single(t => t.Name == foreignKey.ForeignTable.Name);

                var columnPairs = new List<Tuple<MutableDataColumnSchema, MutableDataColumnSchema>>();
                bool addRelation = true;

                foreach ((string primaryColumn, string foreignColumn) in foreignKey.Columns)
                {
                    // If any pair names a column missing from a loaded schema, for instance one
                    // dropped for an unsupported type, the whole key is skipped rather than added
                    // as a partial relation.
                    if (!primaryTableSchema.Columns.Contains(primaryColumn) || !foreignTableSchema.Columns.Contains(foreignColumn))
                    {
                        logger.InfoFormat("Foreign key '{0}' references unsupported column(s) and will not be added. Primary column: '{1}', foreign column: '{2}'.", foreignKey.Name, primaryColumn, foreignColumn);
                        addRelation = false;
                        break;
                    }

                    columnPairs.Add(Tuple.Create(primaryTableSchema.Columns[primaryColumn], foreignTableSchema.Columns[foreignColumn]));
                }

                if (addRelation)
                {
                    // The primary table becomes the left side and the foreign table the right, as
                    // the debug line shows with left <- right.
                    MutableDataRelationSchema relation = schema.AddRelation(foreignKey.Name, primaryTableSchema, foreignTableSchema);

                    foreach ((MutableDataColumnSchema left, MutableDataColumnSchema right) in columnPairs)
                    {
                        relation.AddColumnPair(left, right);
                    }

                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat(CultureInfo.InvariantCulture, "Added relation {0}: {1} ({2}) <- {3} ({4})", relation.Name, relation.LeftTable.Name, string.Join(", ", relation.ColumnPairs.Select(c => c.Item1.Name)), relation.RightTable.Name, string.Join(", ", relation.ColumnPairs.Select(c => c.Item2.Name)));
                    }
                }
            }

            // Only the relations are returned; the loaded table schemas are used to build them and
            // are then discarded.
            return schema.AsImmutable().Relations.ToList();
        }
    }
}
