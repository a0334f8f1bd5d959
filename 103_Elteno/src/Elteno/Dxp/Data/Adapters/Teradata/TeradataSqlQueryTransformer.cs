/*
 * Rewrites a parsed SQL query for Teradata by copying its tree and replacing selected nodes.
 * Transform first runs TeradataSqlQueryAnalyzer over the query to build a tree of scopes. It then
 * walks the query again with this visitor, which keeps the current scope in step with each nested
 * query it enters. Column references of certain Teradata types are wrapped in casts, an
 * XMLSERIALIZE call or a BEGIN/END extraction from a PERIOD. LOG10 becomes Log, and COUNT results
 * are cast to long, with each replacement pushed onto the inherited Stack in place of the copied
 * node.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.Teradata {
    internal class TeradataSqlQueryTransformer : CopyVisitor
    {
        /// <summary>
        /// Scope tree the analyzer built for the outermost query; it does not change for the
        /// transformer's lifetime.
        /// </summary>
        private readonly TeradataSqlQueryAnalyzer.Scope rootScope;

        /// <summary>
        /// Null only before the outermost query is entered, which is how Visit(SqlQuery) tells the
        /// root query apart from nested ones.
        /// </summary>
        private TeradataSqlQueryAnalyzer.Scope currentScope;
        /// <summary>
        /// Hands out the current scope's nested scopes one at a time, in the order the nested
        /// queries are reached during this walk.
        /// </summary>
        private IEnumerator<TeradataSqlQueryAnalyzer.Scope> currentSubscopeEnumerator;


        private TeradataSqlQueryTransformer(TeradataSqlQueryAnalyzer.Scope analysisResult)
        {
            this.rootScope = analysisResult;
        }


        /// <summary>
        /// A new transformer is built for each call, so scope state never carries over between
        /// queries; the cast relies on the copy visitor leaving the rebuilt query as its Result.
        /// </summary>
        public static SqlQuery Transform(SqlQuery query)
        {
            var analyzer = new TeradataSqlQueryAnalyzer();
            analyzer.Visit(query);

            var transformer = new TeradataSqlQueryTransformer(analyzer.RootResult);
            query.Accept(transformer);
            
            return (SqlQuery) transformer.Result;
        }

        
        
        public override void Visit(SqlQuery query)
        {
            var oldScope = currentScope;
            var oldEnumerator = currentSubscopeEnumerator;

            if (currentScope == null)
            {
                currentScope = rootScope;
            }
            else
            {
                // Each nested query takes the next nested scope of its parent. The pairing holds
                // only while the analyzer recorded nested scopes in the same order this visitor
                // meets the nested queries.
                currentSubscopeEnumerator.MoveNext();
                currentScope = currentSubscopeEnumerator.Current;
            }

            currentSubscopeEnumerator = currentScope.NestedScopes.GetEnumerator();

            base.Visit(query);

            // Restoring both values after the base walk lets the next sibling query continue from
            // the parent's enumerator where the previous sibling left it.
            currentScope = oldScope;
            currentSubscopeEnumerator = oldEnumerator;
        }
        

        public override void Visit(SqlColumnName columnName)
        {
            string externalTypeName;
            // Columns without an ExternalDataType attribute carry no Teradata type to adjust and
            // are copied as they are.
            if (!columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out externalTypeName))
            {
                base.Visit(columnName);
                return;
            }

            // Only columns whose qualifier the current scope resolves to a table are rewritten;
            // any other reference is copied unchanged.
            if (!currentScope.AliasRefersToTable(columnName.TableName))
            {
                base.Visit(columnName);
                return;
            }

            switch (externalTypeName)
            {
                case "TIME WITH TIME ZONE":
                    Stack.Push(SqlQueryFactory.CreateCast(columnName, SqlQueryFactory.CreateTimeType(), DataValueType.Time));
                    break;
                case "TIMESTAMP WITH TIME ZONE":
                    Stack.Push(SqlQueryFactory.CreateCast(columnName, SqlQueryFactory.CreateDateTimeType(), DataValueType.DateTime));
                    break;
                case "INTERVAL MINUTE":
                    Stack.Push(SqlQueryFactory.CreateCast(columnName, SqlQueryFactory.CreateTimeSpanType(), DataValueType.TimeSpan));
                    break;
                case "PERIOD DATE":
                    Stack.Push(CreateDatePeriodColumn(columnName));
                    break;
                case "PERIOD TIME":
                    // With both arguments null, a PERIOD TIME column becomes a bare BEGIN or END
                    // call, with neither NULLIF nor a cast.
                    Stack.Push(CreatePeriodColumn(columnName, null, null));
                    break;
                case "PERIOD TIME WITH TIME ZONE":
                    Stack.Push(CreatePeriodColumn(columnName, null, SqlQueryFactory.CreateTimeType()));
                    break;
                case "PERIOD TIMESTAMP":
                    Stack.Push(CreateTimestampPeriodColumn(columnName));
                    break;
                // Shares the timestamp path, so its END half is also compared against the
                // far-future literal with a +00:00 offset.
                case "PERIOD TIMESTAMP WITH TIME ZONE":
                    Stack.Push(CreateTimestampPeriodColumn(columnName));
                    break;
                case "ST_GEOMETRY":
                    Stack.Push(SqlQueryFactory.CreateCast(columnName, "VARCHAR(64000)", DataValueType.String));
                    break;
                case "JSON":
                    Stack.Push(SqlQueryFactory.CreateCast(columnName, "VARCHAR(32000)", DataValueType.String));
                    break;
                case "XML":
                    Stack.Push(SqlQueryFactory.CreateFunctionCall("XMLSERIALIZE", new SqlColumnName[] { columnName }, DataValueType.String));
                    break;
                default:
                    Stack.Push(columnName);
                    break;

            }
        }

        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            // LOG10 is rewritten as a call to Log
            if (sqlFunctionCall.Name.Equals("LOG10", StringComparison.OrdinalIgnoreCase))
            {
                // Accepting the rebuilt call with this visitor copies it, parameters included,
                // through the normal path, so the Log call is what ends up on the stack.
                SqlQueryFactory.CreateFunctionCall("Log", sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType).Accept(this);
            }
            else
            {
                base.Visit(sqlFunctionCall);
            }
        }

        
        public override void Visit(SqlSetFunctionCall setFunctionCall)
        {
            // The base visit pushes the copied call first; for COUNT that entry is popped and
            // replaced by its cast, so the stack depth stays the same.
            base.Visit(setFunctionCall);
            if (setFunctionCall.Name.Equals("COUNT", StringComparison.OrdinalIgnoreCase))
            {
                // Every COUNT result is cast to long.
                var castedToLong = SqlQueryFactory.CreateCast((SqlExpression)Stack.Pop(), SqlQueryFactory.CreateLongType(), DataValueType.Long);
                Stack.Push(castedToLong);
            }
        }


        /// <summary>
        /// Builds the BEGIN or END call, then optionally wraps an END result in NULLIF against the
        /// given constant, and finally casts to castToType using the column's expected type.
        /// </summary>
        private static SqlExpression CreatePeriodColumn(SqlColumnName columnName, SqlConstantValue untilChangedConstant,
            SqlDataType castToType)
        {
            SqlExpression columnExpression;
            string periodFunction = CreatePeriodFunction(columnName, out columnExpression);

            if (untilChangedConstant != null && periodFunction.Equals("END", StringComparison.Ordinal))
            {
                // Convert END values equal to the given constant into NULLs.
                columnExpression = SqlQueryFactory.CreateFunctionCall("NULLIF",
                    new[] { columnExpression , untilChangedConstant }, null);
            }

            if (castToType != null)
            {
                columnExpression = SqlQueryFactory.CreateCast(columnExpression, castToType, columnName.ExpectedType);
            }
            return columnExpression;
        }

        private static SqlExpression CreateDatePeriodColumn(SqlColumnName columnName)
        {
            SqlExpression columnExpression;
            string periodFunction = CreatePeriodFunction(columnName, out columnExpression);

            // NULLIF yields NULL when END equals 9999-12-31 and the END value otherwise; BEGIN
            // columns are returned without it.
            if (periodFunction.Equals("END", StringComparison.Ordinal))
            {
                // Convert far-far future PERIODS to NULL
                var farFarFutureConstant = SqlQueryFactory.CreateCast(SqlQueryFactory.CreateLiteralValue("'9999-12-31'", null),
                    "DATE FORMAT 'YYYY-MM-DD'", columnName.ExpectedType);

                columnExpression = SqlQueryFactory.CreateFunctionCall("NULLIF",
                    new[] { columnExpression, farFarFutureConstant }, null);
            }
            return columnExpression;
        }

        private static SqlExpression CreateTimestampPeriodColumn(SqlColumnName columnName)
        {
            SqlExpression columnExpression;
            string periodFunction = CreatePeriodFunction(columnName, out columnExpression);

            if (periodFunction.Equals("END", StringComparison.Ordinal))
            {
                // Convert far-far future PERIODS to NULL
                var farFarFutureConstant = SqlQueryFactory.CreateCast(SqlQueryFactory.CreateLiteralValue("'9999-12-31 23:59:59.999999+00:00'", DataValueType.String),
                    "TIMESTAMP(6) WITH TIME ZONE FORMAT 'YYYY-MM-DDBHH:MI:SSDS(F)Z'", columnName.ExpectedType);

                columnExpression = SqlQueryFactory.CreateFunctionCall("NULLIF",
                    new[] { columnExpression, farFarFutureConstant }, null);
            }
            return columnExpression;
        }

        /// <summary>
        /// Reads the PeriodColumnName and PeriodFunction attributes that the table-column PERIOD
        /// mapping sets on each split column, and uses PeriodFunction directly as the function
        /// name. For a column "DueDates (end)" under alias t, it yields END(t.DueDates) and returns
        /// "END", which callers test to decide on NULLIF.
        /// </summary>
        private static string CreatePeriodFunction(SqlColumnName columnName, out SqlExpression columnExpression)
        {
            string originalPeriodColumnName = columnName.Metadata.Attributes["PeriodColumnName"];
            string periodFunction = columnName.Metadata.Attributes["PeriodFunction"];

            // The column name that is exposed for the PERIOD type consists of the original name with a " (begin/end)" suffix
            var originalTableScopedColumn = SqlQueryFactory.CreateQualifiedColumnName(columnName.TableName, originalPeriodColumnName);
            columnExpression = SqlQueryFactory.CreateFunctionCall(periodFunction,
                new[] { originalTableScopedColumn }, null);
            
            return periodFunction;
        }
    }
}
