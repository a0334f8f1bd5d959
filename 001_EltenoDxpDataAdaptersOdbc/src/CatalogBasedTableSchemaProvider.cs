/*
 * Builds table schemas and foreign-key relations from ODBC catalog calls. GetTableSchemas and
 * GetTableRelations each run their core work through CancellationHelper and hand back either an
 * error or finished results. GetTableSchemaCoreImpl opens a connection and reads each table's
 * columns and, optionally, its primary key. GetTableRelationsCoreImpl collects foreign-key rows
 * whose referencing side is a requested table and adds the referenced tables, repeating the search
 * when recursive. It then reads schemas for all gathered tables through GetTableSchemaCoreImpl and
 * merges the key rows into relations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;

using Connection = System.Data.Odbc.OdbcConnection;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// This implementation gets the metadata for a table by using the ODBC catalog functions.
    /// <para>
    /// This implementation only reads the columns from the catalog functions. It does not try to
    /// deduce a relation structure from the names of the tables.
    /// </para>
    /// </summary>
    internal class CatalogBasedTableSchemaProvider : ITableSchemaProvider, ITableRelationsProvider
    {
        #region Private Fields

        /// <summary>
        /// Helper class for creating unique table and column names.
        /// </summary>
        private readonly UniqueNameProvider uniqueNameProvider;

        /// <summary>
        /// The connection provider responsible for creating database connections.
        /// </summary>
        private readonly IConnectionProvider connectionProvider;

        /// <summary>
        /// A bool indicating if primary keys should be read or not.
        /// </summary>
        private readonly bool readPrimaryKeys;

        /// <summary>
        /// Escape string written before "%", "_" and itself when schema and table names go to the
        /// Columns call as search patterns; a null or empty value turns escaping off.
        /// </summary>
        private readonly string searchPatternEscape;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="CatalogBasedTableSchemaProvider"/>.
        /// </summary>
        /// <param name="connectionProvider">The connection provider used to create database connections.</param>
        /// <param name="uniqueNameProvider">Helper class for creating unique table and column names.</param>
        /// <param name="readPrimaryKeys">A bool indicating if primary keys should be read or not.</param>
        /// <param name="searchPatternEscape">A string containing the escape symbol.</param>
        public CatalogBasedTableSchemaProvider(
            IConnectionProvider connectionProvider,
            UniqueNameProvider uniqueNameProvider,
            bool readPrimaryKeys,
            string searchPatternEscape)
        {
            // The arguments are stored as given with no checks; a null connection provider fails
            // only when a connection is first opened.
            this.uniqueNameProvider = uniqueNameProvider;
            this.readPrimaryKeys = readPrimaryKeys;
            this.searchPatternEscape = searchPatternEscape;
            this.connectionProvider = connectionProvider;
        }

        #endregion

        #region ITableSchemaProvider Members

        /// <inheritdoc />
        public DataAdapterMethodError GetTableSchemas(
            IEnumerable<TableIdentifier> tables,
            out IReadOnlyList<DataTableSchema> tableSchemas,
            CancellationToken cancellationToken)
        {
            // GetTableSchemaCoreImpl fills this list through the closure; when an error comes
            // back, any schemas already added are dropped.
            List<MutableDataTableSchema> schemas = new List<MutableDataTableSchema>();
            DataAdapterMethodError error = CancellationHelper.Execute(
                cancellationToken,
                () => this.GetTableSchemaCoreImpl(tables, schemas));
            if (error != null)
            {
                tableSchemas = null;
                return error;
            }

            // Schemas become immutable only after every table was processed without error.
            tableSchemas = schemas.Select(x => x.AsImmutable()).ToList();
            return null;
        }

        /// <inheritdoc />
        public DataAdapterMethodError GetTableRelations(
            IEnumerable<TableIdentifier> tables,
            bool recursive,
            out IReadOnlyList<DataRelationSchema> relations,
            CancellationToken cancellationToken)
        {
            List<DataRelationSchema> builder = new List<DataRelationSchema>();
            DataAdapterMethodError error = CancellationHelper.Execute(
                cancellationToken,
                () => this.GetTableRelationsCoreImpl(tables.ToList(), recursive, builder));
            if (error != null)
            {
                relations = null;
                return error;
            }

            relations = builder;
            return null;
        }

        #endregion

        /// <summary>
        /// Builds an identifier for a table reached through a foreign key. It carries the same
        /// catalog, schema and table attribute keys that GetTableSchemaCoreImpl reads, so that
        /// method can load its columns. The unique name serves as the identifier's first argument
        /// and as the unique table attribute.
        /// </summary>
        private static TableIdentifier BuildTableIdentifier(
            string foreignTableId,
            string primaryKeyForeignKeyCatalogName,
            string primaryKeyForeignKeySchemaName,
            string primaryKeyForeignKeyTableName)
        {
            var attributes = new Dictionary<string, string>()
            {
                { CustomAttributes.TableCatalogAttributeKey, primaryKeyForeignKeyCatalogName },
                { CustomAttributes.SchemaNameAttributeKey, primaryKeyForeignKeySchemaName },
                { CustomAttributes.TableNameAttributeKey, primaryKeyForeignKeyTableName },
                { CustomAttributes.UniqueTableTypeAttributeKey, foreignTableId }
            };
            return new TableIdentifier(
                foreignTableId,
                primaryKeyForeignKeyTableName,
                "Fk",
                attributes);
        }

        /// <summary>
        /// The implementation of %GetTableSchemaCore.
        /// </summary>
        private DataAdapterMethodError GetTableSchemaCoreImpl(
            IEnumerable<TableIdentifier> selectedTables,
            List<MutableDataTableSchema> schemas)
        {
            Connection100 connection;
            DataAdapterMethodError error = this.connectionProvider.OpenConnection(out connection);
            // The using block comes before the error check; C# using accepts a null resource, so a
            // failed open that leaves the connection null disposes nothing.
            using (connection)
            {
                if (error != null)
                {
                    return error;
                }

                foreach (TableIdentifier table in selectedTables)
                {
                    MutableDataTableSchema schema;
                    // Tables carrying this attribute get no schema, so the result can hold fewer
                    // entries than the input.
                    if (table.Attributes.ContainsKey("SupportsCustomDefinition"))
                    {
                        continue;
                    }

                    schema = new MutableDataTableSchema(table.Name, table.Attributes["ODBC.TableName"]);
                    schema.Attributes.Add("SupportsRelations", bool.TrueString);
                    schema.Attributes.Add("CaseInsensitiveCollation", bool.FalseString);

                    // Group is set only for a non-empty catalog, so drivers without catalogs yield
                    // schemas without a Group attribute.
                    string group = table.Attributes["ODBC.TableCatalog"];
                    if (!string.IsNullOrEmpty(group))
                    {
                        schema.Attributes.Add("Group", group);
                    }

                    schema.Attributes.Add("ODBC.TableCatalog", table.Attributes["ODBC.TableCatalog"]);
                    schema.Attributes.Add("ODBC.TableName", table.Attributes["ODBC.TableName"]);
                    schema.Attributes.Add("ODBC.SchemaName", table.Attributes["ODBC.SchemaName"]);

                    // With the metadata id attribute set, the arguments would be taken as
                    // identifiers, which have no form for "all columns" and may not be null, so the
                    // attribute is cleared for this call. Schema and table are search patterns and
                    // must be escaped so that "_" or "%" in a name is matched literally. The
                    // catalog is never escaped.
                    bool metadataId = connection.Attributes.MetadataId;
                    if (metadataId)
                    {
                        connection.Attributes.MetadataId = false;
                    }

                    SqlColumnsResultSet columns = connection.Columns(
                        table.Attributes["ODBC.TableCatalog"],
                        this.EscapeOrdinaryArgument(table.Attributes["ODBC.SchemaName"]),
                        this.EscapeOrdinaryArgument(table.Attributes["ODBC.TableName"]),
                        null);
                    // Restores the attribute so later calls on this connection, including
                    // PrimaryKeys below, see the setting it had before.
                    if (metadataId)
                    {
                        connection.Attributes.MetadataId = true;
                    }

                    foreach (var column in columns)
                    {
                        // Catalog rows can belong to other tables, for example when escaping is
                        // off and the pattern "A_B" also matches "AXB". The exact comparison keeps
                        // only this table's rows; object.Equals also treats two nulls as a match.
                        if (object.Equals(table.Attributes["ODBC.SchemaName"], column.TableSchema) &&
                            object.Equals(table.Attributes["ODBC.TableName"], column.TableName) &&
                            object.Equals(
                                table.Attributes["ODBC.TableCatalog"],
                                column.TableCatalog))
                        {
                            DataValueType scope;
                            scope = SqlTypeScope.TypeFromColumnSpec(column.DataType);
                            // Columns whose ODBC type code maps to no value type are left out of
                            // the schema.
                            if (scope != null)
                            {
                                MutableDataColumnSchema columnSchema = schema.AddColumn(
                                    column.ColumnName,
                                    scope);

                                columnSchema.DisplayName = column.ColumnName;
                                columnSchema.ValueType = scope;
                                columnSchema.Attributes.Add("ExternalDataType", column.TypeName);
                                // The type code is stored as uppercase hexadecimal, so code 12 is
                                // stored as "C".
                                columnSchema.Attributes.Add(
                                    "ODBC.TypeCode",
                                    column.DataType.ToString("X", CultureInfo.InvariantCulture));
                                columnSchema.Attributes.Add("ODBC.TableName", column.TableName);
                            }
                        }
                    }

                    if (this.readPrimaryKeys)
                    {
                        if (connection.Attributes.MetadataId)
                        {
                            throw new NotImplementedException("Add quotes?");
                        }

                        // Unlike Columns, the names go in unescaped, since ODBC treats these
                        // arguments as plain names rather than search patterns.
                        PrimaryKeysResultSet primaryKeys = connection.PrimaryKeys(
                            table.Attributes["ODBC.TableCatalog"],
                            table.Attributes["ODBC.SchemaName"],
                            table.Attributes["ODBC.TableName"]);

                        var pkColumns = new List<MutableDataColumnSchema>();
                        // Joins one entry per key row, using the key name or, if it is blank, the
                        // column name. A key PK_Order over two columns gives "PK_Order, PK_Order";
                        // an unnamed key on Id and Line gives "Id, Line".
                        string compositeConstraintName = string.Join(
                            ", ",
                            primaryKeys.Select(
                                pk => string.IsNullOrWhiteSpace(pk.PrimaryKeyName) ? pk.ColumnName : pk.PrimaryKeyName));
                        foreach (var key in primaryKeys)
                        {
                            // Key columns are looked up among the columns just added to this
                            // schema, in the order the catalog returned the key rows.
                            pkColumns.Add(schema.Columns[key.ColumnName]);
                        }

                        // A table with no primary key rows gets no constraint.
                        if (pkColumns.Any())
                        {
                            schema.AddConstraint(compositeConstraintName, DataTableConstraintType.PrimaryKey, pkColumns.ToArray());
                        }
                    }

                    schemas.Add(schema);
                }

                return null;
            }
        }

        /// <summary>
        /// Finds relations for the given tables. It follows foreign keys from each requested table
        /// to the tables it references, loads schemas for all of them, and turns each key-column
        /// row into a column pair of a relation.
        /// </summary>
        private DataAdapterMethodError GetTableRelationsCoreImpl(
            IReadOnlyCollection<TableIdentifier> tableIdentifiers,
            bool recursive,
            List<DataRelationSchema> relationSchemas)
        {
            // Any exception from the catalog calls or the lookups below is turned into an unknown
            // external error carrying only the exception message.
            try
            {
                Connection100 connection;
                DataAdapterMethodError error = this.connectionProvider.OpenConnection(out connection);
                using (connection)
                {
                    if (error != null)
                    {
                        return error;
                    }

                    // The three primary-side arguments are null and the foreign-side ones are set,
                    // so each call returns the keys by which that table references other tables,
                    // one row per key column.
                    var foreignKeys = tableIdentifiers
                        .SelectMany(
                            id =>
                            connection.ForeignKeys(
                                    null,
                                    null,
                                    null,
                                    id.Attributes["ODBC.TableCatalog"],
                                    id.Attributes["ODBC.SchemaName"],
                                    id.Attributes["ODBC.TableName"])
                                .Content)
                        .ToList();

                    // Holds the requested tables plus the referenced tables found so far; Add
                    // returns false for an identifier equal to one already present.
                    HashSet<TableIdentifier> tablesToGet = new HashSet<TableIdentifier>(tableIdentifiers);
                    // Rows already handled are kept here so that repeated passes never process a
                    // row twice.
                    List<ForeignKeysResultSet.ForeignKeySet> followedForeignKeys =
                        new List<ForeignKeysResultSet.ForeignKeySet>();

                    bool foundNewTables;
                    do
                    {
                        foundNewTables = false;
                        // Picks rows not yet handled whose referencing table is already gathered.
                        // ToArray takes a snapshot because the loop body adds to foreignKeys and
                        // tablesToGet.
                        foreach (var foreignKeySet in foreignKeys
                            .Where(
                                fk => !followedForeignKeys.Contains(fk) &&
                                      tablesToGet.Any(
                                          t => t.Attributes["ODBC.TableCatalog"] == fk.ForeignKeyCatalogName &&
                                              t.Attributes["ODBC.SchemaName"] == fk.ForeignKeySchemaName &&
                                              t.Attributes["ODBC.TableName"] == fk.ForeignKeyTableName)).ToArray())
                        {
                            // The new identifier names the referenced (primary-key side) table of
                            // the row.
                            TableIdentifier tableIdentifier = BuildTableIdentifier(
                                this.uniqueNameProvider.UniqueTableName(
                                    foreignKeySet.PrimaryKeyCatalogName,
                                    foreignKeySet.PrimaryKeySchemaName,
                                    foreignKeySet.PrimaryKeyTableName),
                                foreignKeySet.PrimaryKeyCatalogName,
                                foreignKeySet.PrimaryKeySchemaName,
                                foreignKeySet.PrimaryKeyTableName);

                            if (tablesToGet.Add(tableIdentifier))
                            {
                                foundNewTables = true;
                                // In recursive mode, the new table's own foreign keys are fetched
                                // so the next pass can follow them. Example: Order references
                                // Customer, and Customer references Region. Non-recursive mode
                                // runs one pass and gathers Order and Customer. Recursive mode
                                // adds Region in the second pass and stops after a third pass
                                // finds nothing new.
                                if (recursive)
                                {
                                    foreignKeys.AddRange(
                                        connection.ForeignKeys(
                                                null,
                                                null,
                                                null,
                                                foreignKeySet.PrimaryKeyCatalogName,
                                                foreignKeySet.PrimaryKeySchemaName,
                                                foreignKeySet.PrimaryKeyTableName)
                                            .Content);
                                }
                            }

                            // A row is marked as handled even when its referenced table was
                            // already known, so self-references and shared targets still produce
                            // relations.
                            followedForeignKeys.Add(foreignKeySet);
                        }
                    }
                    while (recursive && foundNewTables);

                    var additionalEntries = new List<MutableDataTableSchema>();
                    // Schemas are read for every gathered table, requested ones included; this
                    // opens a second connection while the current one is still open.
                    error = this.GetTableSchemaCoreImpl(tablesToGet.ToList(), additionalEntries);
                    if (error != null)
                    {
                        return error;
                    }

                    // The tables are placed in one data schema so that AddRelation can link them.
                    var dataSchema = new MutableDataSchema();
                    foreach (MutableDataTableSchema entry in additionalEntries)
                    {
                        dataSchema.Tables.Add(entry);
                    }

                    var relationsByKey = new Dictionary<Tuple<MutableDataTableSchema, MutableDataTableSchema, string, string>, MutableDataRelationSchema>();
                    foreach (var foreignKey in followedForeignKeys)
                    {
                        // Single requires exactly one matching schema on each side; zero or
                        // several matches throw, and the catch below returns that as an error.
                        MutableDataTableSchema primaryTable = additionalEntries.Single(
                            t => t.Attributes["ODBC.SchemaName"] == foreignKey.PrimaryKeySchemaName &&
                                t.Attributes["ODBC.TableName"] == foreignKey.PrimaryKeyTableName &&
                                t.Attributes["ODBC.TableCatalog"] == foreignKey.PrimaryKeyCatalogName);

                        MutableDataTableSchema foreignTable = additionalEntries.Single(
                            t => t.Attributes["ODBC.SchemaName"] == foreignKey.ForeignKeySchemaName &&
                                t.Attributes["ODBC.TableName"] == foreignKey.ForeignKeyTableName &&
                                t.Attributes["ODBC.TableCatalog"] == foreignKey.ForeignKeyCatalogName);

                        // Key rows for a composite foreign key arrive as separate rows. They are
                        // merged into one relation per table pair and key name by adding a
                        // column pair each time. Two distinct named keys between the same pair of
                        // tables stay separate relations.
                        MutableDataRelationSchema relationSchema;
                        var relationKey = Tuple.Create(primaryTable, foreignTable, foreignKey.ForeignKeyName, foreignKey.PrimaryKeyName);
                        if (!relationsByKey.TryGetValue(relationKey, out relationSchema))
                        {
                            // The relation is named from both key names, so FK_Order and
                            // PK_Customer give "FK_Order -> PK_Customer".
                            relationSchema = dataSchema.AddRelation(
                                foreignKey.ForeignKeyName + " -> " + foreignKey.PrimaryKeyName,
                                primaryTable,
                                foreignTable);
                            relationsByKey.Add(relationKey, relationSchema);
                        }

                        // Each row adds one column pair, so a two-column key ends as one relation
                        // with two pairs.
                        relationSchema.AddColumnPair(
                            primaryTable.Columns[foreignKey.PrimaryKeyColumnName],
                            foreignTable.Columns[foreignKey.ForeignKeyColumnName]);
                    }

                    // Only the relations are returned; the table schemas built for them are
                    // discarded.
                    relationSchemas.AddRange(dataSchema.AsImmutable().Relations);
                    return null;
                }
            }
            catch (Exception e)
            {
                return DataAdapterMethodError.CreateUnknownExternalError(e.Message);
            }
        }

        /// <summary>
        /// Escapes an ordinary argument for use as an ODBC search pattern. The escape string is
        /// doubled first; otherwise the escapes added before "%" and "_" would be doubled as well.
        /// With escape "\", "a_b%c" becomes "a\_b\%c" and "a\b" becomes "a\\b". A null argument
        /// stays null, and a null or empty escape string leaves the text unchanged.
        /// </summary>
        private string EscapeOrdinaryArgument(string identifier)
        {
            if (identifier == null)
            {
                return null;
            }

            string escape = this.searchPatternEscape;
            if (string.IsNullOrEmpty(escape))
            {
                return identifier;
            }

            return identifier.ReplaceOrdinal(escape, escape + escape)
                .ReplaceOrdinal("%", escape + "%")
                .ReplaceOrdinal("_", escape + "_");
        }
    }
}
