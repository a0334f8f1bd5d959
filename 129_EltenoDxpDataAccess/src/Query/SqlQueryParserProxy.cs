/*
 * Turns SQL text into a query tree and, when adapter capabilities and a schema are given, rebuilds
 * that tree with value types attached to the expressions it annotates. Parsing runs an ANTLR lexer
 * over a character stream that reports upper-cased lookahead, then the generated parser.
 * Annotation is a copying visitor: after each child's Accept call the caller pops one rebuilt node
 * from the shared result stack and assembles its own node from them. A separate stack of table
 * scopes lets column references find their table schema; a scope is pushed while a FROM clause or
 * join is handled and popped when that query or join is done. Operator and function result types
 * come from hardcoded rules or from the best-scoring adapter method whose signature fits the
 * argument types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Antlr.Runtime;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Helper class that parses SQL queries from their string representation.
    /// </summary>
    [DataAccessApi]
    public static class SqlQueryParserProxy
    {
        /// <summary>
        /// ANTLR character stream whose lookahead is upper-cased, so the lexer can match keywords
        /// in any letter case; the buffered characters themselves are not modified.
        /// </summary>
        private class CaseInsensitiveStringStream : ANTLRStringStream
        {
            public CaseInsensitiveStringStream(string input)
                : base(input)
            {
            }

            /// <summary>
            /// Returns the character i positions ahead of the current index p, upper-cased with the
            /// invariant culture. A negative i looks behind, 0 yields 0, and reading past the end
            /// of the n buffered characters yields -1, the end-of-input value.
            /// </summary>
            public override int LA(int i)
            {
                if (i == 0)
                {
                    return 0;
                }

                if (i < 0)
                {
                    // Shifts negative offsets so that LA(-1) reads the character just before p:
                    // with p = 3, i becomes 0 and data[2] is returned.
                    i++;
                }

                if ((p + i - 1) >= n)
                {
                    return -1;
                }

                // For input "select" at p = 0, LA(1) returns 'S' and LA(6) returns 'T'; LA(7) hits
                // the bound check above and returns -1.
                return Char.ToUpperInvariant(data[p + i - 1]);
            }
        }

        /// <summary>
        /// Parses a SQL query from its string representation.
        /// </summary>
        /// <param name="queryString">The string representation of the query.</param>
        /// <returns>The parsed SQL query.</returns>
        public static SqlQuery ParseQuery(string queryString)
        {
            // Lexer, token stream and parser are created on each call, so nothing is shared
            // between parses.
            var sqlQueryLexer = new SqlQueryLexer(new CaseInsensitiveStringStream(queryString));
            var tokenStream = new CommonTokenStream(sqlQueryLexer);
            var sqlQueryParser = new SqlQueryParser(tokenStream);
            return sqlQueryParser.Parse();
        }

        /// <summary>
        /// Parses a SQL query from its string representation.
        /// </summary>
        /// <param name="queryString">The string representation of the query.</param>
        /// <param name="capabilities">Capabilities of the target data adapter.</param>
        /// <param name="schema">Schema of the target data adapter.</param>
        /// <returns>The parsed SQL query.</returns>
        public static SqlQuery ParseQuery(string queryString, DataAdapterCapabilities capabilities, DataSchema schema)
        {
            // Parses first without any schema, then runs the annotator on the resulting tree, so
            // parse errors surface before capabilities or schema are used.
            return QueryAnnotator.Annotate(ParseQuery(queryString), capabilities, schema);
        }

        /// <summary>
        /// Rebuilds a parsed query with expected value types, resolving columns against the schema
        /// scopes and functions against the adapter's methods. Each instance handles one query
        /// through Annotate.
        /// </summary>
        private sealed class QueryAnnotator : CopyVisitor
        {
            /// <summary>
            /// Adapter methods grouped by upper-cased name. Registry methods come first and derived
            /// methods after them, and GetMethod keeps this order when scores tie.
            /// </summary>
            private readonly ILookup<string, DataAdapterMethod> methods;
            /// <summary>
            /// Innermost table scope is on top. Each scope maps a table name or alias to its
            /// schema, and column references are checked against it.
            /// </summary>
            private readonly Stack<IDictionary<string, DataTableSchema>> scope;
            private readonly DataSchema schema;

            private QueryAnnotator(DataAdapterCapabilities capabilities, DataSchema schema)
            {
                this.methods = capabilities.MethodRegistry.GetMethods().Concat(GetDerivedMethods(capabilities.SqlQueryCapabilities)).ToLookup(m => m.Name.ToUpperInvariant());
                this.scope = new Stack<IDictionary<string, DataTableSchema>>();
                this.schema = schema;
            }

            /// <summary>
            /// Result holds the rebuilt root after Accept returns; the cast assumes that root is a
            /// query.
            /// </summary>
            public static SqlQuery Annotate(SqlQuery query, DataAdapterCapabilities capabilities, DataSchema schema)
            {
                var annotator = new QueryAnnotator(capabilities, schema);
                query.Accept(annotator);
                return (SqlQuery)annotator.Result;
            }

            /// <summary>
            /// Every query node comes through here, including each subquery met during the walk.
            /// </summary>
            public override void Visit(SqlQuery query)
            {
                SqlWhereClause whereClause = null;
                SqlGroupByClause groupByClause = null;
                SqlHavingClause havingClause = null;
                SqlOrderByClause orderByClause = null;

                // FROM is visited first because it pushes the table scope used to resolve columns
                // in SELECT, WHERE, GROUP BY, HAVING and ORDER BY.
                query.FromClause.Accept(this);
                var fromClause = (SqlFromClause)Stack.Pop();

                query.SelectClause.Accept(this);
                var selectClause = (SqlSelectClause)Stack.Pop();

                if (query.WhereClause != null)
                {
                    query.WhereClause.Accept(this);
                    whereClause = (SqlWhereClause)Stack.Pop();
                }

                if (query.GroupByClause != null)
                {
                    query.GroupByClause.Accept(this);
                    groupByClause = (SqlGroupByClause)Stack.Pop();
                }

                if (query.HavingClause != null)
                {
                    query.HavingClause.Accept(this);
                    havingClause = (SqlHavingClause)Stack.Pop();
                }

                if (query.OrderByClause != null)
                {
                    query.OrderByClause.Accept(this);
                    orderByClause = (SqlOrderByClause)Stack.Pop();
                }

                query.Parameters.Accept(this);
                var parameters = (SqlParameterCollection)Stack.Pop();

                Stack.Push(SqlQueryFactory.CreateQuery(selectClause, fromClause, whereClause, groupByClause, havingClause, orderByClause, parameters));
                // Drops the scope pushed by this query's FROM clause, so an enclosing query sees
                // its own tables again once a subquery ends.
                scope.Pop();
            }

            /// <summary>
            /// The base visitor rebuilds the clause first. The scope for the rest of the query is
            /// then pushed from the rebuilt table reference, and Visit(SqlQuery) pops it at the
            /// end.
            /// </summary>
            public override void Visit(SqlFromClause fromClause)
            {
                base.Visit(fromClause);
                var outputClause = (SqlFromClause)Stack.Peek();
                // A derived table exposes a schema built from its subquery's select list. The
                // alias is the table name, and each column is typed by the expression type the
                // annotator already assigned.
                var subqueryReference = outputClause.TableReference as SqlSubqueryTableReference;
                if (subqueryReference != null)
                {
                    var query = subqueryReference.Subquery as SqlSelectTableReference;
                    if (query != null)
                    {
                        var tableSchemaBuilder = new MutableDataTableSchema(subqueryReference.Alias, subqueryReference.Alias);
                        foreach (var c in query.Query.SelectClause.Columns)
                        {
                            // Column names come from GetAlias, so SELECT a.x, y + 1 AS z FROM ...
                            // AS s gives columns s.x and s.z.
                            var name = GetAlias(c);
                            tableSchemaBuilder.AddColumn(name, c.Expression.ExpectedType);
                        }

                        this.scope.Push(new Dictionary<string, DataTableSchema> { { tableSchemaBuilder.Name, tableSchemaBuilder.AsImmutable() } });
                        return;
                    }
                }

                // A plain table is looked up in the schema and keyed by its alias, or by its name
                // when no alias is given.
                var tableName = outputClause.TableReference as SqlTableNameReference;
                if (tableName != null)
                {
                    var tableSchema = TableSchemaFinder.FindTableSchema(this.schema, tableName);
                    scope.Push(new Dictionary<string, DataTableSchema> { { tableSchema.Item1, tableSchema.Item2 } });
                    return;
                }

                // For a join, the scope holds every named table found on both sides, so columns of
                // any joined table resolve in SELECT and WHERE.
                var joinOperation = outputClause.TableReference as SqlJoinOperation;
                if (joinOperation != null)
                {
                    this.NavigateScope(joinOperation);
                    return;
                }

                // Reached for any other reference type, and for a subquery reference whose
                // subquery is not a select.
                throw ExceptionHelper.NotSupported("Unsupported from table reference: '{0}'.", fromClause.TableReference.GetType().Name);
            }

            /// <summary>
            /// Join kinds differ only in the factory used to rebuild them; the scope handling lives
            /// in HandleJoinOperation.
            /// </summary>
            public override void Visit(SqlInnerJoinOperation innerJoinOperation)
            {
                this.HandleJoinOperation(innerJoinOperation, SqlQueryFactory.CreateInnerJoin);
            }

            public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
            {
                this.HandleJoinOperation(leftOuterJoinOperation, SqlQueryFactory.CreateLeftOuterJoin);
            }

            public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
            {
                this.HandleJoinOperation(rightOuterJoinOperation, SqlQueryFactory.CreateRightOuterJoin);
            }

            public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
            {
                this.HandleJoinOperation(fullOuterJoinOperation, SqlQueryFactory.CreateFullOuterJoin);
            }

            public override void Visit(SqlCrossJoinOperation crossJoinOperation)
            {
                this.HandleJoinOperation(crossJoinOperation, SqlQueryFactory.CreateCrossJoin);
            }

            /// <summary>
            /// Collects the schemas of all named tables under both sides of the join and pushes
            /// them as one scope. The caller must pop it.
            /// </summary>
            private void NavigateScope(SqlJoinOperation join)
            {
                var finder = new TableSchemaFinder(this.schema);
                join.Left.Accept(finder);
                join.Right.Accept(finder);
                this.scope.Push(finder.FoundTables);
            }

            /// <summary>
            /// Pushes the join's tables as a temporary scope so the ON condition can refer to
            /// columns of either side. It then rebuilds condition, left and right from the result
            /// stack and pops that scope before pushing the new join.
            /// </summary>
            private void HandleJoinOperation(SqlJoinOperation join, Func<SqlTableReference, SqlTableReference, SqlExpression, SqlJoinOperation> factory)
            {
                this.NavigateScope(join);

                // Joins without a condition, such as cross joins, keep a null condition.
                SqlExpression condition = null;
                if (join.Condition != null)
                {
                    join.Condition.Accept(this);
                    condition = (SqlExpression)Stack.Pop();
                }

                // Nested joins on either side push and pop their own scopes, so this join's scope
                // is back on top after each side.
                join.Left.Accept(this);
                var left = (SqlTableReference)Stack.Pop();

                join.Right.Accept(this);
                var right = (SqlTableReference)Stack.Pop();

                // Without this pop the join's temporary scope would stay below the one
                // Visit(SqlFromClause) pushes next, and Visit(SqlQuery) pops only one scope per
                // query.
                scope.Pop();

                var joinOperation = factory(left, right, condition);

                Stack.Push(joinOperation);
            }


            /// <summary>
            /// Annotates each argument of a "_" call in order and replaces the call with a row
            /// value expression built from them, so it never goes through method lookup.
            /// </summary>
            private void HandleTuplesFunctionCall(SqlFunctionCall sqlFunctionCall)
            {
                var parameters = new List<SqlExpression>();
                foreach (var p in sqlFunctionCall.Parameters)
                {
                    p.Accept(this);
                    var r = (SqlExpression)Stack.Pop();
                    parameters.Add(r);
                }

                Stack.Push(SqlQueryFactory.CreateRowValueExpression(parameters));
            }

            /// <summary>
            /// The special call forms below are rewritten into their own node kinds first; every
            /// other call is annotated as an adapter method call.
            /// </summary>
            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                if (sqlFunctionCall.Name == "_")
                {
                    this.HandleTuplesFunctionCall(sqlFunctionCall);
                    return;
                }

                // A three-argument call that IsFunction matches to "_OP_", with a string literal
                // as first argument, becomes a binary expression using that string as operator
                // name. The new node is then visited, so Visit(SqlBinaryExpression) annotates its
                // operands and result type.
                if (sqlFunctionCall.IsFunction("_OP_") && sqlFunctionCall.Parameters.Count == 3)
                {
                    var operatorString = sqlFunctionCall.Parameters[0] as SqlStringValue;
                    if (operatorString != null)
                    {
                        var operatorName = operatorString.Value;
                        var operatorExpression = SqlQueryFactory.CreateBinaryOperatorExpression(operatorName, sqlFunctionCall.Parameters[1], sqlFunctionCall.Parameters[2], null);
                        operatorExpression.Accept(this);
                        return;
                    }
                }

                // Calls with one string-literal argument and one of these names become typed
                // temporal literals, parsed with the invariant culture. DateTime.Parse and
                // TimeSpan.Parse throw FormatException on text they cannot read.
                if (sqlFunctionCall.Parameters.Count == 1)
                {
                    var stringValue = sqlFunctionCall.Parameters[0] as SqlStringValue;
                    if (stringValue != null)
                    {
                        SqlConstantValue constantValue = null;
                        // Names are matched after upper-casing, so any letter case works. Other
                        // names leave constantValue null and fall through.
                        switch (sqlFunctionCall.Name.ToUpperInvariant())
                        {
                            case "_TIMESPAN_":
                                constantValue = SqlQueryFactory.CreateTimeSpanValue(TimeSpan.Parse(stringValue.Value, CultureInfo.InvariantCulture), DataValueType.TimeSpan);
                                break;
                            case "_DATETIME_":
                                constantValue = SqlQueryFactory.CreateDateTimeValue(DateTime.Parse(stringValue.Value, CultureInfo.InvariantCulture), DataValueType.DateTime);
                                break;
                            case "_DATE_":
                                constantValue = SqlQueryFactory.CreateDateValue(DateTime.Parse(stringValue.Value, CultureInfo.InvariantCulture), DataValueType.Date);
                                break;
                            case "_TIME_":
                                constantValue = SqlQueryFactory.CreateTimeValue(DateTime.Parse(stringValue.Value, CultureInfo.InvariantCulture), DataValueType.Time);
                                break;
                        }

                        if (constantValue != null)
                        {
                            // The literal is visited so that its own Visit overload pushes the
                            // rebuilt value.
                            constantValue.Accept(this);
                            return;
                        }
                    }
                }

                // Calls not handled above are resolved against the adapter's methods. An expected
                // type already set on the call takes precedence over the method's result type.
                var r = this.AnnotateFunction(sqlFunctionCall.Name, sqlFunctionCall.Parameters, false, sqlFunctionCall.ExpectedType);
                Stack.Push(r);
            }

            /// <summary>
            /// Aggregate calls keep their DISTINCT flag, which AnnotateFunction allows only for
            /// aggregation methods.
            /// </summary>
            public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
            {
                var r = this.AnnotateFunction(sqlSetFunctionCall.Name, sqlSetFunctionCall.Parameters, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType);
                Stack.Push(r);
            }

            /// <summary>
            /// This and the following predicate overloads rebuild the node with a Bool result type
            /// and hand it to the base visitor's handling of that node kind.
            /// </summary>
            public override void Visit(SqlIsNullExpression sqlIsNullExpression)
            {
                base.Visit(SqlQueryFactory.CreateIsNullExpression(sqlIsNullExpression.Expression, DataValueType.Bool));
            }

            public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
            {
                base.Visit(SqlQueryFactory.CreateIsNotNullExpression(sqlIsNotNullExpression.Expression, DataValueType.Bool));
            }

            public override void Visit(SqlCastExpression sqlCastExpression)
            {
                // The cast's type comes from the SQL target type, so CAST(x AS VARCHAR) gets
                // String. A target type SqlTypeConverter does not handle leaves the type null.
                var expectedType = SqlTypeConverter.Convert(sqlCastExpression.DataType);
                base.Visit(SqlQueryFactory.CreateCast(sqlCastExpression.Expression, sqlCastExpression.DataType, expectedType));
            }

            public override void Visit(SqlBetweenExpression sqlBetweenExpression)
            {
                var result = SqlQueryFactory.CreateBetweenExpression(sqlBetweenExpression.Expression, sqlBetweenExpression.LowerBound, sqlBetweenExpression.UpperBound, DataValueType.Bool);
                base.Visit(result);
            }

            public override void Visit(SqlNotExpression notExpression)
            {
                var sqlNotExpression = SqlQueryFactory.CreateNotExpression(notExpression.Expression, DataValueType.Bool);
                base.Visit(sqlNotExpression);
            }

            /// <summary>
            /// Operands are annotated first, left then right, because the result type depends on
            /// their expected types.
            /// </summary>
            public override void Visit(SqlBinaryExpression binaryOperatorExpression)
            {
                binaryOperatorExpression.Left.Accept(this);
                SqlExpression left = (SqlExpression)Stack.Pop();

                binaryOperatorExpression.Right.Accept(this);
                SqlExpression right = (SqlExpression)Stack.Pop();

                DataValueType resultType = null;
                switch (binaryOperatorExpression.OperatorName)
                {
                    case "+":
                    case "-":
                    case "*":
                    case "/":
                    case "^":
                        {
                            // Hardcode the legacy approximate type propagation for math operations between numeric types.
                            var knownNumericTypes = new[] { DataValueType.Double, DataValueType.Float, DataValueType.Decimal, DataValueType.Long, DataValueType.Int };
                            // The first type in this list that either operand has wins, so Int +
                            // Double gives Double and Long * Int gives Long. If neither operand
                            // has one of these types, resultType stays null and the adapter lookup
                            // below decides.
                            resultType = knownNumericTypes.FirstOrDefault(t => t == left.ExpectedType || t == right.ExpectedType);
                            break;
                        }
                    case "||":
                        // Hardcode the string concatenation result.
                        resultType = DataValueType.String;
                        break;
                    case "=":
                    case "<>":
                    case ">=":
                    case "<=":
                    case ">":
                    case "<":
                    case "AND":
                    case "OR":
                        // Hardcode the bool-on-bool result that is common and safe.
                        resultType = DataValueType.Bool;
                        break;
                }

                // Other operators, and arithmetic on unlisted types, are resolved as a
                // two-argument adapter method named after the operator. GetMethod throws if none
                // fits.
                if (resultType == null)
                {
                    resultType = this.GetMethod(binaryOperatorExpression.OperatorName, new[] { left.ExpectedType, right.ExpectedType }).ResultType;
                }

                var result = SqlQueryFactory.CreateBinaryOperatorExpression(binaryOperatorExpression.OperatorName, left, right, resultType);
                Stack.Push(result);
            }

            /// <summary>
            /// IN over a value list and IN over a subquery are both rebuilt through the same
            /// factory with a Bool result.
            /// </summary>
            public override void Visit(SqlInValuesExpression sqlInValuesExpression)
            {
                var result = SqlQueryFactory.CreateInExpression(sqlInValuesExpression.Left, sqlInValuesExpression.Right, sqlInValuesExpression.Negated, DataValueType.Bool);
                base.Visit(result);
            }

            public override void Visit(SqlInQueryExpression sqlInQueryExpression)
            {
                var result = SqlQueryFactory.CreateInExpression(sqlInQueryExpression.Left, sqlInQueryExpression.Right, sqlInQueryExpression.Negated, DataValueType.Bool);
                base.Visit(result);
            }

            /// <summary>
            /// Coalesce is annotated as a call named "SN", and GetMethod takes that call's type
            /// from the last argument.
            /// </summary>
            public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
            {
                var result = this.AnnotateFunction("SN", sqlCoalesceExpression.Parameters, false, sqlCoalesceExpression.ExpectedType);
                Stack.Push(result);
            }

            public override void Visit(SqlUnaryMinusExpression sqlUnaryMinusExpression)
            {
                var expression = sqlUnaryMinusExpression.Expression;

                // Fold negation if it is applied to numeric constants.
                SqlConstantValue constant = null;
                // The folded constant keeps its expected type and external type info, so -5
                // becomes a single integer literal instead of a call.
                switch (expression)
                {
                    case SqlIntegerValue constantInt:
                        constant = SqlQueryFactory.CreateValue(-constantInt.Value, constantInt.ExpectedType, constantInt.ExpectedExternalTypeInfo);
                        break;
                    case SqlDecimalValue constantDecimal:
                        constant = SqlQueryFactory.CreateValue(-constantDecimal.Value, constantDecimal.ExpectedType, constantDecimal.ExpectedExternalTypeInfo);
                        break;
                    case SqlFloatingPointValue constantFloatingPoint:
                        constant = SqlQueryFactory.CreateValue(-constantFloatingPoint.Value, constantFloatingPoint.ExpectedType, constantFloatingPoint.ExpectedExternalTypeInfo);
                        break;
                }

                if (constant != null)
                {
                    // Visiting the folded literal lets the matching literal overload push it, so
                    // it is typed like any other literal.
                    constant.Accept(this);
                    return;
                }

                // For non-constants, emit the negation function call.
                var result = this.AnnotateFunction("-", new[] { expression }, false, sqlUnaryMinusExpression.ExpectedType);
                Stack.Push(result);
            }

            /// <summary>
            /// Resolves the column in the innermost scope only. The table part must match one of
            /// that scope's keys exactly as stored, and the column must exist in that table's
            /// schema.
            /// </summary>
            public override void Visit(SqlColumnName columnName)
            {
                DataTableSchema table;
                // Throws when the scope has no such table. With an empty scope stack, Peek itself
                // throws InvalidOperationException.
                Robustness.Validate(scope.Peek().TryGetValue(columnName.TableName, out table), $"Could not find table '{columnName.TableName}'.");
                // A missing column throws, and the message lists the columns the table does have.
                if (!table.Columns.TryGet(columnName.ColumnName, out DataColumnSchema column))
                {
                    throw ExceptionHelper.InvalidOperation("Could not find column '{0}.{1}'. The following columns are in scope: {2}.", columnName.TableName, columnName.ColumnName, string.Join(", ", table.Columns.Select(c => c.Name)));
                }

                // The rebuilt column carries the schema column and its value type.
                base.Visit(SqlQueryFactory.CreateQualifiedColumnName(columnName.TableName, columnName.ColumnName, column.ValueType, column));
            }

            public override void Visit(SqlTruthValue value)
            {
                // A known truth value becomes a Bool literal; an unknown one becomes a Bool-typed
                // null.
                if (value.Value.HasValue)
                {
                    base.Visit(SqlQueryFactory.CreateTruthValue(value.Value.Value, DataValueType.Bool));
                    return;
                }

                this.Visit(SqlQueryFactory.CreateNull(DataValueType.Bool));
            }

            public override void Visit(SqlDateTimeValue value)
            {
                base.Visit(SqlQueryFactory.CreateDateTimeValue(value.Value, DataValueType.DateTime));
            }

            public override void Visit(SqlDateValue value)
            {
                base.Visit(SqlQueryFactory.CreateDateValue(value.Value, DataValueType.Date));
            }

            public override void Visit(SqlTimeValue value)
            {
                base.Visit(SqlQueryFactory.CreateTimeValue(value.Value, DataValueType.Time));
            }

            public override void Visit(SqlTimeSpanValue value)
            {
                base.Visit(SqlQueryFactory.CreateTimeSpanValue(value.Value, DataValueType.TimeSpan));
            }

            public override void Visit(SqlFloatingPointValue value)
            {
                // Floating-point literals are always typed Float, even when negation folding kept
                // another type.
                base.Visit(SqlQueryFactory.CreateValue(value.Value, DataValueType.Float));
            }

            public override void Visit(SqlIntegerValue value)
            {
                // Integer literals keep a type already set on them, such as one carried over by
                // negation folding, and default to Int.
                base.Visit(SqlQueryFactory.CreateValue(value.Value, value.ExpectedType ?? DataValueType.Int));
            }

            public override void Visit(SqlDecimalValue value)
            {
                base.Visit(SqlQueryFactory.CreateValue(value.Value, DataValueType.Decimal));
            }

            public override void Visit(SqlStringValue value)
            {
                base.Visit(SqlQueryFactory.CreateValue(value.Value, DataValueType.String));
            }

            /// <summary>
            /// Annotates each argument in order, depth first, and gathers their types. The method
            /// is resolved from those types, and the result type is the one passed in if not null,
            /// else the method's.
            /// </summary>
            private SqlExpression AnnotateFunction(string name, IList<SqlExpression> parameters, bool distinct, DataValueType expectedType)
            {
                var annotatedParameters = new List<SqlExpression>();
                var argumentTypes = new List<DataValueType>();
                foreach (var p in parameters)
                {
                    p.Accept(this);
                    SqlExpression r = (SqlExpression)Stack.Pop();
                    annotatedParameters.Add(r);

                    argumentTypes.Add(r.ExpectedType);
                }

                var method = this.GetMethod(name, argumentTypes);

                expectedType = expectedType ?? method.ResultType;

                // Aggregation methods become set function calls that may carry DISTINCT; any other
                // method becomes a plain call, and DISTINCT is rejected for it.
                if (method.Category == DataAdapterMethodCategory.Aggregation)
                {
                    return SqlQueryFactory.CreateMultipleArgumentSetFunctionCall(name, annotatedParameters, distinct, expectedType);
                }
                else
                {
                    Robustness.Validate(!distinct, "DISTINCT is only supported for aggregation methods.");
                    return SqlQueryFactory.CreateFunctionCall(name, annotatedParameters, expectedType);
                }
            }

            /// <summary>
            /// Hardcoded cases run first and return a synthetic method. Otherwise each adapter
            /// method with this name is scored against the argument types, and the best
            /// non-negative score wins.
            /// </summary>
            private DataAdapterMethod GetMethod(string name, IList<DataValueType> argumentTypes)
            {
                // Legacy adapters don't provide adequate method resolution info.
                // Hardcode result types for minimal set of methods that can be necessary.
                DataValueType type = null;
                switch (name)
                {
                    case "MIN":
                    case "MAX":
                        // MIN and MAX over a single Bool get a Bool result; with other argument
                        // types they fall through to the adapter lookup.
                        if (argumentTypes.Count == 1 && argumentTypes[0] == DataValueType.Bool)
                        {
                            type = DataValueType.Bool;
                            break;
                        }
                        break;
                    case "SN":
                        // "SN" takes the type of its last argument. Last throws
                        // InvalidOperationException when there are no arguments.
                        type = argumentTypes.Last();
                        break;
                    case "FIRST":
                    case "LAST":
                        // FIRST and LAST take the type of their only argument. Single throws
                        // InvalidOperationException unless exactly one argument is given.
                        type = argumentTypes.Single();
                        break;
                }

                // A null type, such as an unknown last argument type for "SN", also falls through
                // to the lookup.
                if (type != null)
                {
                    // Synthetic methods are aggregations, except "SN", which is a column method.
                    // The category decides in AnnotateFunction whether DISTINCT is allowed.
                    var category = name == "SN" ? DataAdapterMethodCategory.Column : DataAdapterMethodCategory.Aggregation;
                    return new DataAdapterMethod(name, name, string.Empty, string.Empty, category, type, false, argumentTypes.Select(ArgumentType.Single).ToList());
                }

                var methods = new List<Tuple<int, DataAdapterMethod>>();
                // The lookup key is upper-cased, so name case does not matter here. A name with no
                // methods yields an empty sequence rather than throwing.
                foreach (var method in this.methods[name.ToUpperInvariant()])
                {
                    var matchness = GetMatchness(method, argumentTypes);
                    if (matchness >= 0)
                    {
                        methods.Add(Tuple.Create(matchness, method));
                    }
                }

                if (methods.Any())
                {
                    // OrderByDescending is stable, so among equal scores the method that comes
                    // first in the lookup wins.
                    return methods.OrderByDescending(m => m.Item1).First().Item2;
                }

                // Argument types that are unknown print as <unknown> in the error message.
                var argumentTypesAsString = string.Join(", ", argumentTypes.Select(a => a == null ? "<unknown>" : a.TypeName));
                throw ExceptionHelper.InvalidOperation("The adapter does not support {0}({1}).", name, argumentTypesAsString);
            }

            /// <summary>
            /// Expands the signature to the call's length, then sums the per-argument scores; -1
            /// means no match. For signature (Int, ANY) and arguments (Int, String) the sum is 3 +
            /// 2 = 5.
            /// </summary>
            private static int GetMatchness(DataAdapterMethod method, IList<DataValueType> argumentTypes)
            {
                var signature = Expand(method.ArgumentTypes, argumentTypes.Count);
                if (signature.Count != argumentTypes.Count)
                {
                    // There is no way to expand the signature to match the number of arguments.
                    return -1;
                }

                var sum = 0;
                for (var i = 0; i < signature.Count; i += 1)
                {
                    var score = Score(signature[i], argumentTypes[i]);
                    if (score == -1)
                    {
                        return -1;
                    }

                    sum += score;
                }

                return sum;
            }

            /// <summary>
            /// Flattens a signature into one slot per argument. Single and ANY entries yield one
            /// slot each. A variable entry repeats its type group as many whole times as fit into
            /// the arguments left after counting every other entry once.
            /// </summary>
            private static IReadOnlyList<SingleArgumentType> Expand(IEnumerable<ArgumentType> signature, int targetArgumentCount)
            {
                var result = new List<SingleArgumentType>();
                var remainingSignature = new Queue<ArgumentType>(signature);
                var encounteredVariableArg = false;
                // Every entry of the signature is expanded, so a signature longer than the call
                // yields more slots than arguments. Either way, GetMatchness compares the resulting
                // length with the argument count.
                while (remainingSignature.Any())
                {
                    remainingSignature.Dequeue().Unwrap(
                        t => result.Add(ArgumentType.Single(t)),
                        () => result.Add(ArgumentType.Any),
                        t =>
                        {
                            // A second variable entry in the same signature throws.
                            Robustness.Validate(!encounteredVariableArg, "No more than one variable argument is supported.");
                            encounteredVariableArg = true;
                            // remainingSignature already excludes this entry. For (Int,
                            // variable(String), Bool) with 5 arguments, (5 - 1 - 1) / 1 = 3
                            // repeats give 5 slots. With a two-type group, (5 - 1 - 1) / 2 = 1
                            // repeat gives only 4 slots, so GetMatchness rejects the method.
                            var count = Math.Max(0, (targetArgumentCount - result.Count - remainingSignature.Count) / t.Count);
                            result.AddRange(Enumerable.Repeat(t, count).SelectMany(x => x));
                        });
                }

                return result;
            }

            /// <summary>
            /// Ranks how well an argument type fits a slot: an exact match scores 3, ANY scores 2,
            /// a widening scores 1, anything else -1. This way exact signatures outrank catch-all
            /// ones.
            /// </summary>
            private static int Score(SingleArgumentType assignee, DataValueType value)
            {
                // An argument of unknown type fits no slot, not even ANY.
                if (value == null)
                {
                    return -1;
                }

                return assignee.Unwrap(
                    t =>
                    {
                        if (t == value)
                        {
                            // Exact match is best.
                            return 3;
                        }

                        // Int widens into any numeric slot, and Float or Double widen into Double
                        // or Decimal slots; each widening scores 1.
                        if (value == DataValueType.Int && t.IsNumeric)
                        {
                            return 1;
                        }

                        if ((value == DataValueType.Float || value == DataValueType.Double) && (t == DataValueType.Double || t == DataValueType.Decimal))
                        {
                            return 1;
                        }

                        return -1;
                    },
                    () => 2 /* ANY match is always good. */);
            }

            /// <summary>
            /// Yields methods that the query capabilities imply on top of the registry; they come
            /// after the registry methods in the lookup.
            /// </summary>
            private static IEnumerable<DataAdapterMethod> GetDerivedMethods(SqlQueryCapabilities queryCapabilities)
            {
                // Yields one If(Bool, T, T) returning T for each data value type. They are found
                // under "IF" because lookup keys are upper-cased.
                if (queryCapabilities.SupportsCaseExpressions)
                {
                    foreach (var t in DataValueType.AllTypes)
                    {
                        yield return new DataAdapterMethod("If", "If", string.Empty, "Required", DataAdapterMethodCategory.Column, t, false, new SingleArgumentType[] { DataValueType.Bool, t, t });
                    }
                }

                if (queryCapabilities.WhenBetweenMethodName != null)
                {
                    // The method with the adapter-supplied name takes three DateTime arguments and
                    // returns Bool.
                    yield return new DataAdapterMethod(queryCapabilities.WhenBetweenMethodName, queryCapabilities.WhenBetweenMethodName, string.Empty, "Required", DataAdapterMethodCategory.Column, DataValueType.Bool, false, new SingleArgumentType[] { DataValueType.DateTime, DataValueType.DateTime, DataValueType.DateTime });
                }
            }

            /// <summary>
            /// Picks the column name a derived table exposes for a select item: the explicit alias,
            /// else the bare column name, else the expression's formatted SQL text.
            /// </summary>
            private static string GetAlias(SqlColumnReference expr)
            {
                if (!string.IsNullOrWhiteSpace(expr.Alias))
                {
                    return expr.Alias;
                }

                if (expr.Expression is SqlColumnName simpleColumnName)
                {
                    return simpleColumnName.ColumnName;
                }

                return new SqlQueryFormatter().DoFormat(expr.Expression);
            }
        }

        /// <summary>
        /// Walks a table reference tree and records the schema of each named table it reaches,
        /// keyed by alias or table name. When a key repeats, the last schema is kept.
        /// </summary>
        private class TableSchemaFinder : SqlQueryWalker
        {
            private readonly DataSchema schema;
            public Dictionary<string, DataTableSchema> FoundTables { get; } = new Dictionary<string, DataTableSchema>();

            public TableSchemaFinder(DataSchema schema)
            {
                this.schema = schema;
            }

            /// <summary>
            /// Throws when the schema has no table of that name. Otherwise returns the key to use
            /// in a scope together with the table's schema.
            /// </summary>
            public static Tuple<string, DataTableSchema> FindTableSchema(DataSchema schema, SqlTableNameReference tableName)
            {
                Robustness.Validate(schema.Tables.TryGet(tableName.TableName.Name, out DataTableSchema table), $"The table '{tableName.TableName.Name}' is missing from the data schema.");
                return Tuple.Create(string.IsNullOrWhiteSpace(tableName.Alias) ? tableName.TableName.Name : tableName.Alias, table);
            }

            public override void Visit(SqlTableNameReference tableNameReference)
            {
                var tableSchema = FindTableSchema(this.schema, tableNameReference);
                this.FoundTables[tableSchema.Item1] = tableSchema.Item2;
            }
        }

        /// <summary>
        /// Maps a SQL type node from a CAST to the value type used as the expected type. result
        /// stays null for type nodes without an overload here.
        /// </summary>
        private sealed class SqlTypeConverter : SqlQueryWalker
        {
            private DataValueType result;

            public SqlTypeConverter()
            {
            }

            /// <summary>
            /// A fresh converter is created on each call, so result never carries over between
            /// conversions.
            /// </summary>
            public static DataValueType Convert(SqlDataType type)
            {
                var converter = new SqlTypeConverter();
                type.Accept(converter);
                return converter.result;
            }

            public override void Visit(SqlBitType type)
            {
                this.result = DataValueType.Bool;
            }

            public override void Visit(SqlCharType type)
            {
                this.result = DataValueType.String;
            }

            public override void Visit(SqlVarcharType type)
            {
                this.result = DataValueType.String;
            }

            public override void Visit(SqlIntegerType type)
            {
                this.result = DataValueType.Int;
            }

            public override void Visit(SqlLongType type)
            {
                this.result = DataValueType.Long;
            }

            public override void Visit(SqlFloatType type)
            {
                this.result = DataValueType.Float;
            }

            public override void Visit(SqlDoubleType type)
            {
                this.result = DataValueType.Double;
            }

            public override void Visit(SqlNumericType type)
            {
                this.result = DataValueType.Decimal;
            }

            public override void Visit(SqlDecimalType type)
            {
                this.result = DataValueType.Decimal;
            }

            public override void Visit(SqlDateTimeType type)
            {
                this.result = DataValueType.DateTime;
            }

            public override void Visit(SqlDateType type)
            {
                this.result = DataValueType.Date;
            }

            public override void Visit(SqlTimeType type)
            {
                this.result = DataValueType.Time;
            }

            public override void Visit(SqlTimeSpanType type)
            {
                this.result = DataValueType.TimeSpan;
            }
        }
    }
}
