/*
 * Keeps a persisted, serializable list of column references that make up a table's primary key,
 * together with static helpers for checking and choosing key columns. IsValidPrimaryKey resolves
 * each column by name, requires simple data types and at least one column, and for non-external
 * tables runs a grouping query to find repeated key values. Two finder methods lazily filter the
 * table's columns by column type and data type, and can optionally drop columns that carry
 * conversion expressions. Another helper returns the columns missing from a given set. All logging
 * goes through one static logger.
 */
namespace Elteno.Dxp.Data
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Text;
    using Cxx;
    using Columns;
    using Computations;
    using Computations.Internals;
    using DataProperties;
    using Expressions;
    using Framework.DocumentModel;
    using Framework.Persistence;
    using Hub;
    using log4net;
    using Internal.Utilities;
    using Transformations;

    /// <summary>
    /// Represents the primary key columns.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class PrimaryKeyColumns : DocumentNodeList<DataColumnReference>
    {
        /// <summary>
        /// Represents the property names.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Is accessed via reflection.")]
        public abstract class PropertyNames : DocumentNodeListBase<DataColumnReference>.PropertyNames
        {
            // Should not be possible to instantiate - used only for obtaining property descriptors
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public PrimaryKeyColumns()
        {
        }

        /// <summary>
        /// Creates a new instance of this class. Could be used by for instance search extension.
        /// </summary>
        /// <param name="info">The data needed to serialize or deserialize an object.</param>
        /// <param name="context">Describes the source of the serialized stream and provides an additional caller-defined context.</param>
        private PrimaryKeyColumns(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <same-as-internal-ds/>
        public static bool IsValidPrimaryKey(DataTable dataTable, IList<DataColumn> columns)
        {
            // Both arguments must be non-null; an empty columns list passes here but fails the
            // count check further down.
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            Robustness.ValidateArgumentNotNull("columns", columns);

            // Only names are kept, so each column is looked up again by name in dataTable; a
            // column from another table with the same name counts as found.
            var selectedColumnNames = new List<string>();

            foreach (DataColumn column in columns)
            {
                selectedColumnNames.Add(column.Name);
            }

            DataColumnCollection dataTabelColumns = dataTable.Columns;
            var selectedDataColumns = new List<DataColumn>();

            // Counts the columns that pass both checks; it stays zero only when columns is empty,
            // since any failing column returns at once.
            int selectedColumns = 0;
            foreach (string columnName in selectedColumnNames)
            {
                DataColumn dataColumn;
                // A name the table does not contain makes the key invalid straight away.
                if (!dataTabelColumns.TryGetValue(columnName, out dataColumn))
                {
                    // The guard skips formatting the message when debug logging is off.
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Invalid primary key since column {0} could not be found.", columnName);
                    }

                    return false;
                }

                // Key columns must have simple data types; the first column that does not rejects
                // the whole key.
                if (!dataColumn.Properties.DataType.IsSimple)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Invalid primary key since column {0} does not have a simple data type.", columnName);
                    }

                    return false;
                }

                selectedDataColumns.Add(dataColumn);
                selectedColumns++;
            }

            // An empty column list can never form a key.
            if (selectedColumns == 0)
            {
                log.Debug("Invalid primary key since there were no key columns defined.");
                return false;
            }

            // External tables are accepted after the name and type checks alone; the uniqueness
            // query below is never run for them.
            if (dataTable.IsExternal)
            {
                return true;
            }

            // There might be an issue with this approach if the user has created multiple existing columns with the same name
            // with different casing.
            using (Timing.BeginBlock("PrimaryKey.ValidatePrimaryKey"))
            {
                // The inner query counts rows per distinct key combination, and the outer query
                // asks whether any count exceeds 1. For example, keys (x,1), (x,1), (y,2) give
                // counts 2 and 1, so Max(2 > 1, 1 > 1) is true and the key is rejected.
                var queryStringBuilder = new StringBuilder("SELECT CACHED Max([Temp].[C] > 1) FROM (SELECT Count() as [C] FROM ");
                Utilities.AppendIdentifier(queryStringBuilder, dataTable.Name);
                queryStringBuilder.Append(" GROUP BY ");

                // The flag puts ", " between column identifiers but not before the first one.
                bool first = true;

                foreach (DataColumn column in selectedDataColumns)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        queryStringBuilder.Append(", ");
                    }

                    // Each key column identifier is written with the table name passed along,
                    // matching the table named in the FROM clause.
                    Utilities.AppendIdentifier(queryStringBuilder, column.Name, dataTable.Name);
                }

                queryStringBuilder.Append(") AS [Temp]");

                GlobalMethodRegistry gregistry = dataTable.Context.GetService<GlobalMethodRegistry>();
                var registry = dataTable.Context.GetService<IDataPropertyRegistry>();
                var session = dataTable.Context.GetService<CxxSession>();
                // The type-check context must contain this table before the query text can refer
                // to it by name.
                var context = new QualifiedTypeCheckContext(gregistry, registry, session);

                context.Add(dataTable);
                // Parses the text, then type-checks it against the context, with dataTable.Name as
                // the table argument.
                var queryEx = QueryExpressionParsed.Create(queryStringBuilder.ToString()).CreateTypecheckedExpression(context, dataTable.Name);

                // The execution context is disposed as soon as the single query has run.
                using (var executionContext = new CxxQueryExecutionContext(session))
                {
                    var builder = new MetadataBuilder(registry);
                    // Compiling the typed expression into a low-level statement needs metadata for
                    // the table.
                    builder.Add(dataTable, true);

                    CxxSelectStatement compiledStatement = queryEx.CreateLowLevelQuery(session, builder.Build(), executionContext);
                    // The query produces exactly one boolean cell.
                    object queryResult = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, compiledStatement, executionContext);

                    // A null result is treated like false, so only an explicit true rejects the
                    // key.
                    if (queryResult != null && (bool)queryResult)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug("Invalid primary key since the same valid value was mapped to multiple rows.");
                        }

                        return false;
                    }
                }

                // Reached when no key combination occurs in more than one row.
                return true;
            }
        }

        /// <same-as-internal-ds/>
        public static IEnumerable<DataColumn> FindNotIncludedColumns(DataTable dataTable, IEnumerable<DataColumn> columns)
        {
            // Names of the columns to exclude; matching is by name only.
            var set = new HashSet<string>();
            foreach (var col in columns)
            {
                set.Add(col.Name);
            }

            var list = new List<DataColumn>();

            // Builds the result eagerly and keeps the table's own column order, unlike the lazy
            // finder methods below.
            foreach (var col in dataTable.Columns)
            {
                if (!set.Contains(col.Name))
                {
                    list.Add(col);
                }
            }

            return list;
        }

        /// <same-as-internal-ds/>
        public static IEnumerable<DataColumn> FindAppropriateDataTypeColumns(DataTable dataTable, bool excludeColumnsThatCannotBeUsedInTransformations)
        {
            // Iterator method: filtering happens during enumeration, and the table's columns are
            // read at that time.
            foreach (var dataColumn in dataTable.Columns)
            {
                if (excludeColumnsThatCannotBeUsedInTransformations)
                {
                    // When requested, skips columns whose source has one or more conversion
                    // expressions; columns with any other kind of source pass this check.
                    var externalData = dataColumn.Source as SourceColumnImpl;
                    if (externalData != null && externalData.ConversionExpressions.Count > 0)
                    {
                        continue;
                    }
                }

                // Only imported, result and frozen columns qualify; any other column type falls
                // through the switch and is skipped.
                switch (dataColumn.Properties.ColumnType)
                {
                    case DataColumnType.Imported:
                    case DataColumnType.Result:
                    case DataColumnType.Frozen:
                        var dt = dataColumn.DataType;
                        // Of those, only string, integer and long integer columns are yielded.
                        if (dt == DataType.String || dt == DataType.Integer || dt == DataType.LongInteger)
                        {
                            yield return dataColumn;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Find all possible columns in a dataTable, exluding columns of BinaryDataType.
        /// </summary>
        /// <param name="dataTable">The current data table</param>
        /// <param name="excludeColumnsThatCannotBeUsedInTransformations">is `true` if columns with expression source and conversion expressions
        /// shuld be excluded, otherwise `false` </param>
        /// <returns>enumerable list of DataColumn</returns>
        public static IEnumerable<DataColumn> FindAllPossibleColumns(DataTable dataTable, bool excludeColumnsThatCannotBeUsedInTransformations)
        {
            // Applies the same source and column-type filtering as FindAppropriateDataTypeColumns;
            // only the data-type test differs.
            foreach (var dataColumn in dataTable.Columns)
            {
                if (excludeColumnsThatCannotBeUsedInTransformations)
                {
                    var externalData = dataColumn.Source as SourceColumnImpl;
                    if (externalData != null && externalData.ConversionExpressions.Count > 0)
                    {
                        continue;
                    }
                }

                switch (dataColumn.Properties.ColumnType)
                {
                    case DataColumnType.Imported:
                    case DataColumnType.Result:
                    case DataColumnType.Frozen:
                        var dt = dataColumn.DataType;
                        // Any data type other than binary qualifies.
                        if (dt != DataType.Binary)
                        {
                            yield return dataColumn;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Gets the object data object.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Nothing is written beyond what the base list serializes.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// The static logger is created when the type is initialized, so it is ready before any of
        /// the static helpers run.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(PrimaryKeyColumns));
    }
}
