using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Composite.Data.CompositeClient;
using Composite.Data.Common;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using Elteno.Dxp.Data.Adapters.Internals.Tabular.Db;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    /// <summary>
    /// Builds the connection of a Data Virtualization (Composite) adapter on the ADO.NET
    /// provider: tables from the provider's table list, column and key metadata from the
    /// adapter's metadata queries.
    /// </summary>
    internal static class CompositeAdapterConnection
    {
        public static TabularAdapterConnection<CompositeConnection, SQLException> Create(
            IDataAdapterExecutionContext executionContext,
            ReadOnlyAttributes connectionInfo,
            CompositeConnectionInformation compositeConnectionInfo)
        {
            return new CompositeConnectionBuilder(executionContext, connectionInfo)
                .ConnectionHandler(new CompositeConnectionHandler(compositeConnectionInfo.ConnectionString))
                .QueryTransformer(new CompositeQueryTransformer())
                .TablesCollection("Tables", "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME")
                .TableSchemaQueries(
                    columnsQuery: "GetTableColumns.sql",
                    primaryKeyQuery: "GetPrimaryKeys.sql")
                .ForeignKeysQuery(
                    query: "GetForeignKeys.sql",
                    metadataColumnNames: null)
                .CustomQuerySchema("ColumnName", "ProviderType", "NumericPrecision", "NumericScale")
                .Build();
        }

        private sealed class CompositeConnectionBuilder : DbAdapterConnectionBuilder<CompositeConnection, SQLException>
        {
            public CompositeConnectionBuilder(IDataAdapterExecutionContext executionContext, ReadOnlyAttributes connectionInfo)
                : base(executionContext, connectionInfo)
            {
                this.SchemaInfo(new CompositeSchemaInfoLoader());
            }

            protected override ILog Logger => LogManager.GetLogger(typeof(CompositeAdapterConnection));

            protected override TypeMappings TypeMappings => CompositeCapabilities.TypeMappings;

            protected override DataAdapterTypeIdentifier TypeId => CompositeAdapterFactory.TypeIdSingleton;

            protected override DbIdentifierFactory IdentifierFactory => new CompositeIdentifierFactory();

            protected override IFormatterFactory FormatterFactory => new CompositeFormatterFactory();

            private sealed class CompositeFormatterFactory : IFormatterFactory
            {
                public SqlQueryFormatterVisitor CreateFormatterVisitor(AdapterDataSchema schema, SqlParameterCollection parameters)
                {
                    return CompositeQueryFormatter.CreateFormatterVisitor(schema, parameters);
                }
            }

            /// <summary>
            /// Maps each table of the schema to the catalog, schema and name that the identifier
            /// factory put in its attributes.
            /// </summary>
            private sealed class CompositeSchemaInfoLoader : ISchemaInfoLoader<CompositeConnection>
            {
                public bool RequiresConnection => false;

                public AdapterSchemaInfo GetAdapterSchemaInfo(CompositeConnection connection, DataSchema dataSchema, CancellationToken cancellationToken)
                {
                    var mapping = new Dictionary<string, CompositeQualifiedTableName>();
                    foreach (DataTableSchema table in dataSchema.Tables.Where(t => !t.IsCustomQuery))
                    {
                        table.Attributes.TryGetValue(CompositeIdentifierFactory.CatalogAttribute, out string catalog);
                        table.Attributes.TryGetValue(CompositeIdentifierFactory.SchemaAttribute, out string schema);
                        mapping[table.Name] = new CompositeQualifiedTableName(catalog, schema, table.TableDisplayName);
                    }

                    return new CompositeAdapterSchemaInfo(mapping);
                }
            }
        }
    }
}
