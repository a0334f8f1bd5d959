/*
 * Turns a high-level query string into a CxxSelectStatement and runs it through
 * CxxQueryExecutorUtilities, giving an index set of rows, one result row, or a stream of one
 * column's values. Each entry point takes a CxxSession, opens a CxxQueryExecutionContext in a
 * using block, uses that same context to build and then execute the low-level query, and disposes
 * it afterwards. Every translation ends in the five-argument GetLowlevelQuery. That overload
 * type-checks the parsed query against a QualifiedTypeCheckContext for a named main table, then
 * builds the statement with the metadata from a MetadataBuilder.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;

namespace Elteno.Dxp.Data
{
    internal static class QueryExecutionUtilities
    {
        /// <summary>
        /// The table's RowCount is passed to the executor alongside the query, presumably as the
        /// size of the row space the index set covers.
        /// </summary>
        public static IndexSet CalculateIndexSet(string highLevelQuery, Elteno.Dxp.Data.DataTable dataTable)
        {
            var session = dataTable.Context.GetService<CxxSession>();
            using (var queryContext = new CxxQueryExecutionContext(session))
            {
                var lowLevelQuery = GetLowlevelQuery(highLevelQuery, dataTable, queryContext);
                return CxxQueryExecutorUtilities.CalculateIndexSet(
                    session,
                    lowLevelQuery,
                    dataTable.RowCount,
                    queryContext);
            }
        }

        /// <summary>
        /// Unlike the DataTable overload, this one builds its own type-check context and metadata
        /// from the view. It uses the GlobalMethodRegistry and IDataPropertyRegistry services
        /// rather than DataManager, and the view's GetRowCount supplies the row count.
        /// </summary>
        public static IndexSet CalculateIndexSet(string highLevelQuery, DataView2 dataView)
        {
            var session = dataView.Context.GetService<CxxSession>();
            var dataManager = dataView.Context.GetService<GlobalMethodRegistry>();
            var dataPropertyManager = dataView.Context.GetService<IDataPropertyRegistry>();

            var context = new QualifiedTypeCheckContext(dataManager, dataPropertyManager, session);
            context.Add(dataView);
            using (var queryContext = new CxxQueryExecutionContext(session))
            {
                var query = QueryExpressionParsed.Create(highLevelQuery);
                var md = new MetadataBuilder(dataPropertyManager);
                md.Add(dataView);

                var lowLevelQuery = GetLowlevelQuery(query, context, dataView.Name, queryContext, md);
                return CxxQueryExecutorUtilities.CalculateIndexSet(session,
                    lowLevelQuery,
                    dataView.GetRowCount(),
                    queryContext);
            }
        }

        /// <summary>
        /// For callers that already hold a type-check context and metadata. The session is taken
        /// from the context, so both must belong to the same session.
        /// </summary>
        public static IndexSet CalculateIndexSet(string highLevelQuery,
                                                 QualifiedTypeCheckContext context,
                                                 MetadataBuilder metadata,
                                                 string mainTableName,
                                                 int rowCount)
        {
            using (var queryContext = new CxxQueryExecutionContext(context.Session))
            {
                var lowLevelQuery = GetLowlevelQuery(QueryExpressionParsed.Create(highLevelQuery), context, mainTableName, queryContext, metadata);
                return CxxQueryExecutorUtilities.CalculateIndexSet(context.Session, lowLevelQuery, rowCount, queryContext);
            }
        }

        /// <summary>
        /// The query is executed as a single-row, multi-column query, and only the first column's
        /// value is returned.
        /// </summary>
        public static object CalculateSingleRowOneColumn(string highLevelQuery, Elteno.Dxp.Data.DataTable dataTable)
        {
            var session = dataTable.Context.GetService<CxxSession>();
            using (var queryContext = new CxxQueryExecutionContext(session))
            {
                var lowLevelQuery = QueryExecutionUtilities.GetLowlevelQuery(highLevelQuery, dataTable, queryContext);
                var result = CxxQueryExecutorUtilities.CalculateSingleRowMultipleColumns(
                    session,
                    lowLevelQuery,
                    queryContext);
                return result[0];
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts. The query context stays
        /// open until the loop ends or the enumerator is disposed, so callers should finish or
        /// dispose the enumeration.
        /// </summary>
        public static IEnumerable<object> CalculateSingleColumnValues(string highLevelQuery, DataTable dataTable)
        {
            var session = dataTable.Context.GetService<CxxSession>();
            using (var queryContext = new CxxQueryExecutionContext(session))
            {
                var lowLevelQuery = QueryExecutionUtilities.GetLowlevelQuery(highLevelQuery, dataTable, queryContext);
                foreach (object val in CxxQueryExecutorUtilities.CalculateSingleColumnValues(
                    session,
                    lowLevelQuery,
                    queryContext))
                {
                    yield return val;
                }
            }
        }

        public static object[] CalculateSingleRowMultipleColumns(string highLevelQuery, DataTable dataTable)
        {
            var session = dataTable.Context.GetService<CxxSession>();
            using (var queryContext = new CxxQueryExecutionContext(session))
            {
                var lowLevelQuery = QueryExecutionUtilities.GetLowlevelQuery(highLevelQuery, dataTable, queryContext);
                return CxxQueryExecutorUtilities.CalculateSingleRowMultipleColumns(session, lowLevelQuery, queryContext);
            }
        }

        /// <summary>
        /// Both builders receive the parsed query before CreateTypecheckedExpression runs.
        /// Metadata.Build is called only after type checking, so any change those two calls make is
        /// in place when the statement is created.
        /// </summary>
        public static CxxSelectStatement GetLowlevelQuery(QueryExpressionParsed query,
                                                          QualifiedTypeCheckContext context,
                                                          string mainTableName,
                                                          CxxQueryExecutionContext queryContext,
                                                          MetadataBuilder metadata)
        {
            metadata.HorribleHackForFreeColumnsDoNotUse(query);
            context.HorribleHackForFreeColumnsDoNotUse(query);
            var expression = query.CreateTypecheckedExpression(context, mainTableName);
            return expression.CreateLowLevelQuery(context.Session, metadata.Build(), queryContext);
        }

        /// <summary>
        /// Builds the context with DataManager and a null property registry. The table is added to
        /// the context and the metadata only when it is a DataView; any other table is known to
        /// them only by the name passed as the main table.
        /// </summary>
        public static CxxSelectStatement GetLowlevelQuery(string highLevelQuery,
                                                          Elteno.Dxp.Data.DataTable dataTable,
                                                          CxxQueryExecutionContext queryContext)
        {
            var dataManager = dataTable.Context.GetService<DataManager>();
            var context = new QualifiedTypeCheckContext(dataManager, (IDataPropertyRegistry)null);
            var metadata = MetadataBuilder.Create(dataManager);
            if (dataTable is DataView)
            {
                context.Add(dataTable);
                metadata.Add(dataTable, true);
            }
            return GetLowlevelQuery(QueryExpressionParsed.Create(highLevelQuery),
                                    context,
                                    dataTable.Name,
                                    queryContext,
                                    metadata);
        }
    }
}
