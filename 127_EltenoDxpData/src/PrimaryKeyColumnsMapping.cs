/*
 * Maps a set of rows selected in a table's previous data onto row indexes in its new data by
 * matching primary-key values. Create builds a mapping only when a previous key exists and the
 * table has a primary key; the constructor captures the table's current key columns and row count.
 * GetNewRowIndexes copies the old selection onto the old table as a boolean column and builds a
 * query over both key sets. The query joins each new row to the old key groups whose selection
 * flag is set, and the matching new row indexes are returned as an IndexSet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using log4net;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data {
    [DoNotUseOutsideAssembly]
    internal sealed class PrimaryKeyColumnsMapping {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PrimaryKeyColumnsMapping));

        private readonly CxxSession session;
        /// <summary>
        /// Key columns of the previous data, in caller order; the first one supplies the old table
        /// id and OldRowCount.
        /// </summary>
        private readonly ImmutableList<CxxDataColumn> previousKey;
        /// <summary>
        /// Current primary-key columns, positionally paired with previousKey in the join condition.
        /// </summary>
        private readonly ImmutableList<CxxDataColumn> newKey;
        /// <summary>
        /// Size of every IndexSet this mapping returns.
        /// </summary>
        private readonly int newRowCount;
        private readonly GlobalMethodRegistry methodRegistry;
        private readonly IDataPropertyRegistry propertyRegistry;

        public PrimaryKeyColumnsMapping(DataTable table, IList<CxxDataColumn> previousKey,
            CxxSession session, GlobalMethodRegistry methodRegistry) {
            this.session = session;
            this.methodRegistry = methodRegistry;
            // The type check context and the metadata builder both use this empty registry.
            this.propertyRegistry = EmptyDataPropertyRegistry.Instance;
            // At least one previous column is required, since index 0 is read later for the table
            // id and row count.
            if (previousKey.Count < 1) {
                throw new ArgumentException("There are no previous values.");
            }
            this.previousKey = new ImmutableList<CxxDataColumn>(previousKey);
            ImmutableListBuilder<CxxDataColumn> newKeyBuilder = new ImmutableListBuilder<CxxDataColumn>(table.PrimaryKey.Count);
            foreach (DataColumn column in table.PrimaryKey) {
                newKeyBuilder.Add(column.ImplementationColumn);
            }
            this.newKey = newKeyBuilder.Build();

            newRowCount = table.RowCount;

            // Columns are matched only by position in the ON clause, so the counts must agree;
            // names and types are not compared here.
            if (newKey.Count != this.previousKey.Count) {
                throw new ArgumentException("The primary key does not match the previous values.");
            }
        }

        /// <summary>
        /// Returns null when there is no previous key or the table defines no primary key, so
        /// callers must handle a null mapping.
        /// </summary>
        public static PrimaryKeyColumnsMapping Create(DataTable dataTable, IList<CxxDataColumn> previousPrimaryKey) {
            PrimaryKeyColumnsMapping result = null;
            if (previousPrimaryKey != null && previousPrimaryKey.Count > 0 && dataTable.IsPrimaryKeyDefined) {
                result = new PrimaryKeyColumnsMapping(dataTable, previousPrimaryKey,
                    dataTable.Context.GetService<CxxSession>(),
                    dataTable.Context.GetService<GlobalMethodRegistry>());
            }
            return result;
        }

        public int OldRowCount { get { return previousKey.Count == 0 ? 0 : previousKey[0].RowCount; } }

        /// <summary>
        /// Uses the INNER join form of the query.
        /// </summary>
        public IndexSet GetNewRowIndexes(IndexSet oldRows) {
            return GetNewRowIndexes(oldRows, false);
        }

        public IndexSet GetNewRowIndexes(IndexSet oldRows, bool fillNewRows) {
            // GUID suffixes keep every alias and generated column name distinct per call, so they
            // cannot collide with real column names.
            String oldTrueIndexColumnName = "Result" + Guid.NewGuid();
            String thisJoinTableAlias = "ThisJoinTable" + Guid.NewGuid();
            String otherJoinTableAlias = "OtherJoinTable" + Guid.NewGuid();
            String newResultRowIndexColumnName = "RowId" + Guid.NewGuid();

            QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
            String newTableAlias = "NewTable" + Guid.NewGuid();
            String oldTableAlias = "OldTable" + Guid.NewGuid();

            // Registers the new key columns under a table alias so the query text can refer to
            // them.
            typeCheckContext.AddColumnsAsTable(newTableAlias, newKey);

            //If previous row index is not to the new table then we have to transfer the original IndexSet into here.
            CxxTableId tableId = previousKey[0].TableId;
            // The transferred column holds true for each old row in oldRows and is removed again
            // once the index set is computed.
            CxxColumnId transferredOldTrueIndexSetColumnId = CxxDataTransfer.TransferIndexSet(tableId, oldRows, session);
            CxxDataColumn oldTrueIndexColumn = CxxDataColumn.Create(session,
                methodRegistry,
                DataType.Boolean.DefaultProperties,
                transferredOldTrueIndexSetColumnId, tableId, oldTrueIndexColumnName, ColumnOrigin.IndexSet);
            // The flag column is appended to a copy of previousKey so it shares the old table
            // alias with the key columns.
            List<CxxDataColumn> oldKeyAndIndexSet = new List<CxxDataColumn>(previousKey);
            oldKeyAndIndexSet.Add(oldTrueIndexColumn);

            typeCheckContext.AddColumnsAsTable(oldTableAlias, oldKeyAndIndexSet);

            // The builder gives the low-level query the same two aliases that the type check
            // context knows.
            MetadataBuilder builder = new MetadataBuilder(propertyRegistry);

            builder.Add(newTableAlias, newKey);
            builder.Add(oldTableAlias, oldKeyAndIndexSet);

            // The generated shape is SELECT RowId FROM ((SELECT _InternalRowIndex() AS RowId, new
            // keys FROM NewTable) ThisJoinTable JOIN (SELECT Max(flag), old keys FROM OldTable
            // GROUP BY old keys) OtherJoinTable ON keys equal) WHERE flag.
            StringBuilder sb = new StringBuilder("SELECT ");
            Utilities.AppendIdentifier(sb, newResultRowIndexColumnName, thisJoinTableAlias);
            Utilities.AppendAlias(sb, newResultRowIndexColumnName);
            sb.Append(" FROM ((SELECT ");
            // Each new row's own index becomes the value collected into the result set.
            sb.Append("_InternalRowIndex()");
            Utilities.AppendAlias(sb, newResultRowIndexColumnName);
            List<String> newTableNewKeyAlises = new List<string>();
            foreach (CxxDataColumn newKeyCol in newKey) {
                sb.Append(", ");
                Utilities.AppendIdentifier(sb, newKeyCol.Properties.Name, newTableAlias);
                // A fresh alias is stored in key order so the ON clause can pair position i with
                // the old side.
                String newNewKeyColumnName = Guid.NewGuid().ToString();
                Utilities.AppendAlias(sb, newNewKeyColumnName);
                newTableNewKeyAlises.Add(newNewKeyColumnName);
            }
            sb.Append(" FROM ");
            Utilities.AppendIdentifier(sb, newTableAlias);
            sb.Append(')');
            Utilities.AppendAlias(sb, thisJoinTableAlias);

            // fillNewRows selects LEFT OUTER instead of INNER for this join.
            sb.Append(fillNewRows ? " LEFT OUTER" : " INNER");

            // Max over the boolean flag is true for a key group if any old row with that key was
            // selected. For example, old rows 0 and 3 both have key A and only row 3 is selected,
            // so the group for A is true.
            sb.Append(" JOIN (SELECT Max(");
            Utilities.AppendIdentifier(sb, oldTrueIndexColumnName, oldTableAlias);
            sb.Append(')');
            Utilities.AppendAlias(sb, oldTrueIndexColumnName);

            //It is important that we keep the same ordering for the old-key columns as previous-key columns.
            List<String> oldKeyColumnAliases = new List<string>();
            // This loop must run over previousKey in the same order as the GROUP BY loop.
            foreach (CxxDataColumn oldKeyCol in previousKey) {
                sb.Append(", ");
                Utilities.AppendIdentifier(sb, oldKeyCol.Properties.Name, oldTableAlias);
                String hashColumnName = Guid.NewGuid().ToString();
                Utilities.AppendAlias(sb, hashColumnName);
                oldKeyColumnAliases.Add(hashColumnName);
            }

            sb.Append(" FROM ");
            Utilities.AppendIdentifier(sb, oldTableAlias);

            //From the docs: "Grouping is not performed on empty data values; the result grouped over an empty value will be NULL as well."
            //That means we can skip the where clause here.
            sb.Append(" GROUP BY ");
            bool first = true;
            foreach (CxxDataColumn oldKeyCol in previousKey) {
                if (first) {
                    first = false;
                }
                else {
                    sb.Append(", ");
                }
                Utilities.AppendIdentifier(sb, oldKeyCol.Properties.Name, oldTableAlias);
            }

            sb.Append(')');
            Utilities.AppendAlias(sb, otherJoinTableAlias);

            sb.Append(" ON ");

            first = true;
            // Pairs the i-th new key alias with the i-th old key alias; this relies on the equal
            // counts checked in the constructor.
            for (int i = 0; i < newTableNewKeyAlises.Count; i++) {
                if (first) {
                    first = false;
                }
                else {
                    sb.Append(" AND ");
                }
                Utilities.AppendIdentifier(sb, newTableNewKeyAlises[i], thisJoinTableAlias);
                sb.Append('=');
                Utilities.AppendIdentifier(sb, oldKeyColumnAliases[i], otherJoinTableAlias);
            }
            sb.Append(')');

            // Keeps only the joined rows whose grouped flag is true.
            sb.Append(" WHERE ");
            Utilities.AppendIdentifier(sb, oldTrueIndexColumnName, otherJoinTableAlias);

            QueryExpressionParsed queryExpression = QueryExpressionParsed.Create(sb.ToString());
            try {
                // newTableAlias is passed as the table that the expression is checked against.
                QueryExpressionTypeChecked typeCheckedExpression = queryExpression.CreateTypecheckedExpression(typeCheckContext, newTableAlias);
                using (CxxQueryExecutionContext executionContext = new CxxQueryExecutionContext(session)) {
                    CxxSelectStatement selectStatement = typeCheckedExpression.CreateLowLevelQuery(session, builder.Build(), executionContext);
                    // The result is sized to the new row count; in the example, every new row with
                    // key A is set.
                    IndexSet newRows = CxxQueryExecutorUtilities.CalculateIndexSet(session, selectStatement, newRowCount, executionContext);

                    session.ColumnManager.RemoveColumn(transferredOldTrueIndexSetColumnId);

                    return newRows;
                }
            }
            catch (ExpressionException ex) {
                Logger.Warn("Exception while evaluating Primary key column mapping; returning empty selection.", ex);
                return new IndexSet(newRowCount, false);
            }
        }
    }
}
