/*
 * Rewrites a query into Redshift form in several stages. RedshiftQueryTransformer.TransformQuery
 * first runs the PostgreSQL base transformation. RedshiftNestedTablesCollector then walks that
 * result and gathers, keyed by alias, the array paths named in each column's "Path" metadata.
 * RedshiftNestedTypesTransformer copies the query, replacing those columns with NESTED_COLUMN_NAME
 * calls and left-joining one table reference per collected alias onto the FROM clause.
 * CustomFunctionQueryTransformer runs last, and the Visit overrides of RedshiftQueryTransformer
 * also rewrite time-zone and geometry columns and cast arguments of ROUND, LOG, LN and MOD.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Types;
using NodaTime;
using Newtonsoft.Json;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Redshift.Transformers
{
    /// <summary>
    /// Collects tables in Query
    /// </summary>
    internal class RedshiftNestedTablesCollector : SqlQueryWalker
    {
        
        /// <summary>
        /// map paths/json to redshiftpath
        /// </summary>
        private readonly Dictionary<string, RedshiftPath> tableDictionary =
                new Dictionary<string, RedshiftPath>();

        /// <summary>
        /// constructor
        /// </summary>
        public RedshiftNestedTablesCollector()
        {
        }
        /// <summary>
        /// visit columnName
        /// </summary>
        /// <param name="columnName"></param>
        public override void Visit(SqlColumnName columnName)
        {
            // Columns with no metadata, or with no Path attribute, add nothing; the
            // null-conditional guards against missing metadata.
            var metadata = columnName.Metadata?.Attributes;
            if (metadata != null && metadata.ContainsKey("Path"))
            {
                var jsonString = metadata["Path"];
                // The deserialized path is anchored to the column's own table, so its array paths
                // and aliases resolve relative to that table.
                var redshiftPath = JsonConvert.DeserializeObject<RedshiftPath>(jsonString).WithBaseIdentifier(new RedshiftPath(columnName.TableName, IdentifierType.Table, null));
                foreach (var arrayType in redshiftPath.ArrayPaths)
                {
                    var arrayAlias = arrayType.Alias;
                    // The indexer is used instead of Add, so columns sharing an array alias
                    // overwrite one another rather than throwing, and the last one visited wins.
                    tableDictionary[arrayAlias] = arrayType;
                }
            }

            // The walk still continues into the column's children whether or not a path was
            // recorded.
            base.Visit(columnName);
        }
        /// <summary>
        /// A fresh collector per call means the dictionary starts empty for each query; the caller
        /// receives the collector's own dictionary through a read-only interface.
        /// </summary>
        internal static IReadOnlyDictionary<string, RedshiftPath> GetTableDictionary(SqlQuery query)
        {
            var nestedTablesCollector = new RedshiftNestedTablesCollector();
            query.Accept(nestedTablesCollector);
            return nestedTablesCollector.tableDictionary;
        }

    }
    /// <summary>
    /// Redshift transformer
    /// </summary>
    internal class RedshiftNestedTypesTransformer : CopyVisitor
    {
        /// <summary>
        /// list table references
        /// </summary>
        private readonly IList<SqlTableNameReference> tableReferences;

        /// <summary>
        /// true value
        /// </summary>
        private readonly SqlTruthValue trueExpr = SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool, null);

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="tableReferences"></param>
        public RedshiftNestedTypesTransformer(IList<SqlTableNameReference> tableReferences)
        {
            // The order of this list is the order in which the tables are left-joined onto the
            // FROM clause.
            this.tableReferences = tableReferences;
        }

        /// <summary>
        /// creates markers for nested columns
        /// </summary>
        /// <param name="columnName"></param>
        public override void Visit(SqlColumnName columnName)
        {
            // The same Path attribute that the collector reads decides the replacement here, so
            // every column that contributed aliases becomes a marker.
            if (columnName.Metadata != null && columnName.Metadata.Attributes.TryGetValue("Path", out var jsonString))
            {
                var mapping = JsonConvert.DeserializeObject<RedshiftPath>(jsonString);
                var nestedColumnMarker = CreateNestedColumnMarker(mapping.WithBaseIdentifier(new RedshiftPath(columnName.TableName, IdentifierType.Table, null)), columnName.ExpectedType);
                // Accepting the marker makes this copier push the copied marker onto the stack in
                // place of the column.
                nestedColumnMarker.Accept(this);
            }
            else
            {
                base.Visit(columnName);
            }
        }
        /// <summary>
        /// visit from clause to append tables
        /// </summary>
        /// <param name="fromClause"></param>
        public override void Visit(SqlFromClause fromClause)
        {
            // The original table reference is copied first and popped so the joins can be built
            // around it.
            fromClause.TableReference.Accept(this);
            var mainTableRef = (SqlTableReference)Stack.Pop();
            // Aggregate left-joins each nested table onto the tree built so far with an ON TRUE
            // condition; main table T with aliases a and b gives (T LEFT JOIN a ON TRUE) LEFT JOIN
            // b ON TRUE, and an empty list leaves T alone.
            var newFromClause = SqlQueryFactory.CreateFromClause(tableReferences.Aggregate(mainTableRef, (joinedTables, tableRef) =>
                 SqlQueryFactory.CreateLeftOuterJoin(joinedTables, tableRef, this.trueExpr)));

            // Only the new clause is pushed, without calling base, so the stack holds exactly one
            // result for the FROM clause.
            this.Stack.Push(newFromClause);

        }
        /// <summary>
        ///  transforms query to incorporate nested columns
        /// </summary>
        /// <param name="query"></param>
        /// <param name="nestedTablesDictionary"></param>
        /// <returns>transformed query</returns>
        internal static SqlQuery Transform(SqlQuery query,
            IReadOnlyDictionary<string, RedshiftPath> nestedTablesDictionary)
        {
            // Sorting by alias makes the join order deterministic; each alias serves as both the
            // table name and the reference name.
            var transformer = new RedshiftNestedTypesTransformer(nestedTablesDictionary.OrderBy(x => x.Key).Select(kvp => SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(kvp.Key), (string)kvp.Key)).ToList());
            query.Accept(transformer);
            return (SqlQuery)transformer.Result;
        }
        /// <summary>
        /// convert nested column name to sql function call
        /// </summary>
        /// <param name="args"></param>
        /// <returns>List of expressions</returns>
        internal static IList<SqlExpression> AsMarkerArguments(IEnumerable<string> args)
        {
            // Each path segment becomes a string literal argument of the marker call.
            return args
                .Select(p => SqlQueryFactory.CreateValue(p, DataValueType.String, null))
                .Cast<SqlExpression>().ToList();
        }

        /// <summary>
        /// create column marker for nested json
        /// </summary>
        /// <param name="path"></param>
        /// <param name="expectedType"></param>
        /// <returns></returns>
        private static SqlFunctionCall CreateNestedColumnMarker(RedshiftPath path,
            DataValueType expectedType)
        {
            // The column's expected type is carried onto the marker, so the expression keeps the
            // type of the column it replaces.
            IList<SqlExpression> arguments = AsMarkerArguments(path.PathWithAliasInclusive);
            return SqlQueryFactory.CreateFunctionCall("NESTED_COLUMN_NAME",
                arguments,
                expectedType);
        }
    }
    /// <summary>
    /// Redshift query transformer
    /// </summary>
    internal class RedshiftQueryTransformer : PostgreSqlBaseQueryTransformation
    {
        /// <summary>
        /// constructor
        /// </summary>
        public RedshiftQueryTransformer()
        {
        }

        /// <inheritdoc cref="SqlColumnName" /> 
        public override void Visit(SqlColumnName columnName)
        {
            // Columns without an ExternalDataType attribute get the PostgreSQL base handling
            // unchanged.
            if (columnName.Metadata == null ||
                !columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out string dataType))
            {
                base.Visit(columnName);
                return;
            }

            // The comparison is case-insensitive, and both spellings of a zoned timestamp share
            // one branch.
            switch (dataType.ToUpperInvariant())
            {
                case "TIMESTAMPTZ":
                case "TIMESTAMP WITH TIME ZONE":
                    // The zone name is read from the system default zone in the Tzdb provider when
                    // the query is transformed, so the generated SQL depends on the host's zone
                    // setting.
                    var timezone = SqlQueryFactory.CreateValue(DateTimeZoneProviders.Tzdb.GetSystemDefault().Id,
                        DataValueType.String,
                        new ExternalTypeInfo("TEXT"));
                    // The column is cast before it is handed to CONVERT_TIMEZONE(zone, value).
                    var value = SqlQueryFactory.CreateCast(columnName, SqlQueryFactory.CreateTimeSpanType(), null);
                    var newTimestamp = SqlQueryFactory.CreateFunctionCall("CONVERT_TIMEZONE", new SqlExpression[] {timezone, value},
                        DataValueType.DateTime);

                    // The replacement is pushed directly, so the base visit does not run for this
                    // column and the column node is embedded as it is.
                    this.Stack.Push(newTimestamp);
                    break;
                case "GEOMETRY":
                    // A long literal 0 is passed as the SRID argument of ST_SetSRID.
                    var defaultSRID = SqlQueryFactory.CreateValue((long)0,
                        DataValueType.Int,
                        new ExternalTypeInfo("integer"));
                    var shapeWithSRID = SqlQueryFactory.CreateFunctionCall("ST_SetSRID", new SqlExpression[] { columnName, defaultSRID },
                        DataValueType.Binary);

                    this.Stack.Push(shapeWithSRID);
                    break;
                default:
                    base.Visit(columnName);
                    break;
            }
        }
        /// <summary>
        /// visit function call
        /// </summary>
        /// <param name="sqlFunctionCall"></param>
        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            switch (sqlFunctionCall.Name.ToUpperInvariant())
            {
                case "ROUND":
                    // A second ROUND argument not typed Int is cast to integer; for example,
                    // ROUND(x, 2.0) becomes ROUND(x, CAST(2.0 AS integer)).
                    if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 2 && sqlFunctionCall.Parameters[1].ExpectedType != DataValueType.Int)
                    {
                        sqlFunctionCall = SqlQueryFactory.CreateFunctionCall(sqlFunctionCall.Name, new List<SqlExpression>() {
                            sqlFunctionCall.Parameters[0],
                            SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[1], "integer", DataValueType.Decimal)
                        }, sqlFunctionCall.ExpectedType);
                    }
                    break;
                case "LOG":
                case "LN":
                    // A single LOG or LN argument is cast to double precision unless it is already
                    // a cast of either kind, which avoids wrapping it twice.
                    if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 1 && !(sqlFunctionCall.Parameters[0] is SqlCastExpression) && !(sqlFunctionCall.Parameters[0] is SqlSystemSpecificCastExpression))
                    {
                        sqlFunctionCall = SqlQueryFactory.CreateFunctionCall(sqlFunctionCall.Name, new List<SqlExpression>() {
                            SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[0], "double precision", DataValueType.Double)
                        }, sqlFunctionCall.ExpectedType);
                    }
                    break;
                case "MOD":
                    // Both MOD operands are cast to bigint whatever their current types.
                    if (sqlFunctionCall.Parameters != null && sqlFunctionCall.Parameters.Count == 2)
                    {
                        sqlFunctionCall = SqlQueryFactory.CreateFunctionCall(sqlFunctionCall.Name, new List<SqlExpression>() {
                            SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[0], "bigint", DataValueType.Long),
                            SqlQueryFactory.CreateCast(sqlFunctionCall.Parameters[1], "bigint", DataValueType.Long),
                        }, sqlFunctionCall.ExpectedType);
                    }
                    break;
            }

            // The base visit runs on the call as it now stands, so a rebuilt call's new casts and
            // operands are transformed as well.
            base.Visit(sqlFunctionCall);
        }
        /// <summary>
        /// transforms query to Redshift syntax
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        internal static SqlQuery Transform(SqlQuery query)
        {
            // Each static call uses a fresh transformer, so no stack state carries over between
            // queries.
            return Transform(query, new RedshiftQueryTransformer());
        }

        /// <summary>
        /// transforms query
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        protected override SqlQuery TransformQuery(SqlQuery query)
        {
            // The order is required: the collector must see the columns with Path metadata before
            // the nested transformer replaces them, otherwise no aliases would be found and no
            // joins added.
            query = base.TransformQuery(query);
            var nestedTablesDictionary = RedshiftNestedTablesCollector.GetTableDictionary(query);
            query = RedshiftNestedTypesTransformer.Transform(query, nestedTablesDictionary);
            query = CustomFunctionQueryTransformer.Transform(query);
            return query;
        }
    }
}
