/*
 * Builds the tabular connection used by the Vertica adapter, driven by a connection string that is
 * already assembled. Create configures a builder through one fluent chain: a connection handler
 * and query transformer, a filtered table listing, named schema and foreign-key queries, the
 * custom-query schema columns and invariant-culture execution. The nested builder adds a
 * schema-info loader, type mappings and the identifier, formatter, parameter and table-schema
 * factories. The parameter factory translates provider type codes into Vertica parameter types.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using Elteno.Dxp.Data.Adapters.Internals.Tabular.Db;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using log4net;
using Vertica.Data.VerticaClient;

using ProviderType = Vertica.Data.VerticaClient.VerticaType;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
    /// <summary>
    /// Provides the Vertica implementation for <see cref="TabularAdapterConnection{TConnection, TException}"/>.
    /// </summary>
    internal static class VerticaAdapterConnection
    {

        /// <summary>
        /// Only the connection string from verticaConnectionInfo reaches the handler;
        /// connectionInfo goes to the builder unchanged.
        /// </summary>
        public static TabularAdapterConnection<VerticaConnection, SqlException> Create(
                IDataAdapterExecutionContext executionContext,
                ReadOnlyAttributes connectionInfo,
                VerticaConnectionInformation verticaConnectionInfo)
        {
            // The table filter drops rows whose second value is null or equals V_CATALOG or
            // V_MONITOR in any letter case, so a row with "v_monitor" is left out while one with
            // "public" is kept.
            return new VerticaConnectionBuilder(executionContext, connectionInfo)
                    .ConnectionHandler(new VerticaConnectionHandler(verticaConnectionInfo.ConnectionString))
                    .QueryTransformer(new VerticaQueryTransformer())
                    .TablesCollection("Tables", "TABLE_CAT", "TABLE_SCHEM", "TABLE_NAME", t => t.Item2 != null && !t.Item2.Equals("V_CATALOG", StringComparison.OrdinalIgnoreCase)
                        && !t.Item2.Equals("V_MONITOR", StringComparison.OrdinalIgnoreCase))
                    .TableSchemaQueries(
                            columnsQuery: "GetTableColumns.sql",
                            primaryKeyQuery: "GetPrimaryKeys.sql")
                    .ForeignKeysQuery(
                            query: "GetForeignKeys.sql",
                            metadataColumnNames: null)
                    .CustomQuerySchema("ColumnName", "ProviderType", "NumericPrecision", "NumericScale")
                    .ForceInvariantCultureQueryExecution()
                    .Build();
        }

        private sealed class VerticaConnectionBuilder : DbAdapterConnectionBuilder<VerticaConnection, SqlException>
        {
            public VerticaConnectionBuilder(IDataAdapterExecutionContext executionContext, ReadOnlyAttributes connectionInfo)
                : base(executionContext, connectionInfo)
            {
                // The loader is registered in the constructor, so every connection built from this
                // builder carries the same mapping logic.
                SchemaInfo(new VerticaSchemaInfoLoader());
            }

            class VerticaSchemaInfoLoader : ISchemaInfoLoader<VerticaConnection>
            {

                /// <summary>
                /// Works only from the data schema, so no open connection is needed.
                /// </summary>
                public bool RequiresConnection => false;

                /// <summary>
                /// The connection and cancellation token are not used; the result depends only on
                /// dataSchema.
                /// </summary>
                public AdapterSchemaInfo GetAdapterSchemaInfo(VerticaConnection connection, DataSchema dataSchema, System.Threading.CancellationToken cancellationToken)
                {
                    // Keys are table names and values are schema-and-table pairs; custom queries
                    // are skipped. For example, a table named "t1" in group "sales" with display
                    // name "orders" maps "t1" to sales.orders.
                    var tableMapping = new Dictionary<string, VerticaQualifiedTableName>();

                    // Custom queries have no schema-qualified table behind them and are left out
                    // of the mapping.
                    foreach (var t in dataSchema.Tables.Where(t => !t.IsCustomQuery))
                    {
                        // The table's group supplies the schema name and its display name supplies
                        // the table name.
                        var q = new VerticaQualifiedTableName(t.Group, t.TableDisplayName);
                        // Add throws if two tables share the same Name, so names must be unique
                        // within the schema.
                        tableMapping.Add(t.Name, q);
                    }
                    // The same schema info type is rebuilt from XML when saved metadata is read
                    // back.
                    return new VerticaAdapterSchemaInfo(tableMapping);
                }
            }
            protected override ILog Logger => LogManager.GetLogger(typeof(VerticaAdapterConnection));
            protected override TypeMappings TypeMappings => VerticaCapabilities.TypeMappings;
            protected override DataAdapterTypeIdentifier TypeId => VerticaAdapterFactory.TypeIdSingleton;
            /// <summary>
            /// Each read of these properties creates a new factory instance, so no state is shared
            /// between calls.
            /// </summary>
            protected override DbIdentifierFactory IdentifierFactory => new VerticaIdentifierFactory();
            protected override IFormatterFactory FormatterFactory => new VerticaFormatterFactory();
            protected override DbParameterFactory ParameterFactory => new VerticaParameterFactory();
            protected override DbTableSchemaFactory TableSchemaFactory => new VerticaTableSchemaFactory();

            private class VerticaFormatterFactory : IFormatterFactory
            {
                public SqlQueryFormatterVisitor CreateFormatterVisitor(AdapterDataSchema schema, Elteno.Dxp.Data.Access.Query.SqlParameterCollection parameters)
                {
                    return VerticaQueryFormatter.CreateFormatterVisitor(schema, parameters);
                }
            }

            private class VerticaParameterFactory : DbParameterFactory
            {
                public override System.Data.Common.DbParameter CreateParameter(System.Data.Common.DbCommand command, PreparedParameter parameterInfo)
                {
                    // The cast expects the base factory to have created a VerticaParameter; if it
                    // did not, the cast throws.
                    var p = (VerticaParameter)base.CreateParameter(command, parameterInfo);
                    var providerType = parameterInfo.TypeInfo.ProviderType;
                    // Provider type must be present, since the lookup and the cast below both
                    // depend on it.
                    Robustness.Validate(providerType.HasValue, "Provider type is required.");

                    // Codes with no entry in this map are cast straight to the Vertica type, so a
                    // code the enum does not define passes through unchecked.
                    var adoNetToProvider = new Dictionary<int?, ProviderType>
                    {
                        [-9] = ProviderType.Varchar,
                        [-10] = ProviderType.Varchar,
                        [36] = ProviderType.Long_Varbinary,
                        [2002] = ProviderType.Boolean
                    };


                    // The map is keyed by int?, so the nullable code can be looked up directly.
                    // For example, -9 and -10 both give Varchar and 36 gives Long_Varbinary, while
                    // an unlisted code such as 5 becomes (ProviderType)5.
                    p.Type = adoNetToProvider.TryGetValue(providerType, out ProviderType value) ? value : (ProviderType)providerType;
                    return p;
                }
            }

            private class VerticaTableSchemaFactory : DbTableSchemaFactory
            {
                public override MutableDataTableSchema CreateTableSchema(TableIdentifier table)
                {
                    // The base schema is built first; only the Schema attribute is added on top of
                    // it.
                    var tableSchema = base.CreateTableSchema(table);
                    // Carries the table's schema name across into the built schema so later
                    // queries can qualify the table.
                    if (table.Attributes.TryGetValue("Schema", out string s))
                    {
                        // If the table has no Schema attribute, the schema is returned exactly as
                        // the base factory built it.
                        tableSchema.Attributes["Schema"] = s;
                    }

                    return tableSchema;
                }
            }
        }
    }
}
