/*
 * Translates a typechecked SQL syntax tree into the query object model built by SqlQueryFactory,
 * through a private visitor whose Visit overloads each convert one node kind and recurse into
 * their children via VisitChild. The two static Convert entry points create a fresh visitor for
 * each call: one converts a whole select statement, the other a lone column expression. The only
 * shared state is the visitor's current FROM clause. A select statement sets it after converting
 * its own FROM and restores the enclosing value before returning, and function calls read it to
 * turn aggregations in a plain select list into scalar subqueries over that FROM. Node kinds the
 * query model cannot express stop conversion with an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Access.QueryExecution
{
    /// <summary>

    /// A helper class to convert a typechecked SQL tree to a query tree defined in 

    /// <see cref="Query.SqlQuery" />. This class doesn't deal with low level symbols.

    /// </summary>

    internal sealed class ExternalQueryConverter
    {
        #region private classes
        /// <summary>
        /// Implements one Visit per typechecked node kind and returns the matching SqlTreeNode.
        /// Parents cast each child's result to the node subtype they expect, so every overload must
        /// return the kind its parent needs.
        /// </summary>
        private class SqlQueryConverterVisitor : ITypecheckedSqlAstVisitor<SqlTreeNode>
        {
            #region constants
            /// <summary>
            /// Function names, binary operator names and unary operators are matched after
            /// upper-casing with the invariant culture, so these constants are upper-case. The
            /// search comparison operators are compared exactly as written.
            /// </summary>
            private const string Max = "MAX";
            private const string Min = "MIN";
            private const string Count = "COUNT";
            private const string UniqueCount = "UNIQUECOUNT";
            private const string Sn = "SN";
            private const string NumericValue = "NUMERICVALUE";
            private const string DateFunc = "DATE";
            private const string TimeFunc = "TIME";
            private const string DateTimeFunc = "DATETIME";
            private const string TimeSpanFunc = "TIMESPAN";
            private const string Xor = "XOR";
            private const string Not = "NOT";
            private const string Minus = "-";
            private const string LessThan = "<";
            private const string LessThanEqual = "<=";
            private const string Equal = "=";
            private const string NotEqualAlt1 = "!=";
            private const string NotEqualAlt2 = "<>";
            private const string GreaterThan = ">";
            private const string GreaterThanEqual = ">=";
            private const string Concat = "&";
            /// <summary>
            /// Internal names for variadic AND/OR calls, which are folded into one chain of binary
            /// operator expressions.
            /// </summary>
            private const string BigAnd = "_INTERNALBIGAND";
            private const string BigOr = "_INTERNALBIGOR";
            private const string If = "IF";
            #endregion

            #region fields

            /// <summary>

            /// Used when we encounter aggregations in the select clause.

            /// </summary>
            private SqlFromClause currentFromClause;

            #endregion

            #region Implementation of ITypecheckedSqlAstVisitor

            public SqlTreeNode Visit(TypeCheckedCreateViewExpression createViewExpression)
            {
               // A view definition converts to the conversion of its query alone; nothing else of
               // the view is kept.
               return createViewExpression.Query.Accept(this);
            }

            public SqlTreeNode Visit(TypecheckedSelectStatement selectStatement)
            {
                // Saves the enclosing statement's FROM clause so that a nested select can set its
                // own, and the outer value is put back before returning.
                SqlFromClause outerFromClause = this.currentFromClause;
                // FROM is converted first because the aggregation rewrite needs the resulting
                // clause. While FROM is being converted, the enclosing statement's value is still
                // in effect.
                SqlFromClause fromClause = VisitChild<SqlFromClause>(selectStatement.From);
                // Aggregations are rewritten into subqueries only when the select list is not
                // aggregated and there is no WHERE or GROUP BY; otherwise null switches the
                // rewrite off. The subquery built for an aggregate carries no WHERE or GROUP BY,
                // so it would ignore them.
                this.currentFromClause = (selectStatement.Select.Parsed.NotAggregated && selectStatement.Where == null && selectStatement.GroupBy == null) ? fromClause : null;

                SqlSelectClause selectClause = VisitChild<SqlSelectClause>(selectStatement.Select);
                // Absent WHERE, GROUP BY or ORDER BY parts come back from VisitChild as null and
                // are passed to the factory as null clauses.
                SqlWhereClause whereClause = VisitChild<SqlWhereClause>(selectStatement.Where);
                SqlGroupByClause groupBy = VisitChild<SqlGroupByClause>(selectStatement.GroupBy);
                SqlOrderByClause orderBy = VisitChild<SqlOrderByClause>(selectStatement.OrderBy);
                this.currentFromClause = outerFromClause;

                // The query is built with null in the slot after GROUP BY and with a new, empty
                // parameter collection.
                return SqlQueryFactory.CreateQuery(selectClause, fromClause, whereClause, groupBy, null, orderBy, SqlQueryFactory.CreateParameterCollection());
            }

            public SqlTreeNode Visit(TypecheckedSelectClause selectClause)
            {
                List<SqlColumnReference> columns = new List<SqlColumnReference>();

                // Columns keep their select-list order. A column with an alias becomes an aliased
                // reference under the parsed alias name; any other column becomes a plain
                // reference.
                foreach (TypecheckedColumnExpression expression in selectClause.Columns)
                {
                    SqlExpression sqlExpression = VisitChild<SqlExpression>(expression);
                    columns.Add(expression.Alias != null ?
                        SqlQueryFactory.CreateAliasColumnReference(sqlExpression, expression.Alias.Parsed.Name) :
                        SqlQueryFactory.CreateColumnReference(sqlExpression));
                }

                // DISTINCT and TOP are copied unchanged from the parsed clause.
                return SqlQueryFactory.CreateSelectClause(columns, selectClause.Parsed.Distinct, selectClause.Parsed.TopClause);
            }

            public SqlTreeNode Visit(TypecheckedFromClause fromClause)
            {
                return SqlQueryFactory.CreateFromClause(VisitChild<SqlTableReference>(fromClause.TableDefinition));
            }

            public SqlTreeNode Visit(TypeCheckedJoinDefinition joinDefinition)
            {
                SqlTableReference left = VisitChild<SqlTableReference>(joinDefinition.Left);
                SqlTableReference right = VisitChild<SqlTableReference>(joinDefinition.Right);
                // The condition is converted for every join type, cross joins included, and is
                // null when the join has none.
                SqlExpression condition = VisitChild<SqlExpression>(joinDefinition.Condition);

                switch (joinDefinition.Parsed.JoinType)
                {
                    case InternalJoinType.InnerJoin:
                        return SqlQueryFactory.CreateInnerJoin(left, right, condition);
                    case InternalJoinType.LeftOuterJoin:
                        return SqlQueryFactory.CreateLeftOuterJoin(left, right, condition);
                    case InternalJoinType.RightOuterJoin:
                        return SqlQueryFactory.CreateRightOuterJoin(left, right, condition);
                    case InternalJoinType.FullOuterJoin:
                        return SqlQueryFactory.CreateFullOuterJoin(left, right, condition);
                    case InternalJoinType.CrossJoin:
                        return SqlQueryFactory.CreateCrossJoin(left, right, condition);
                    default:
                        // Any join type not handled above stops conversion with an exception that
                        // names the type.
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unexpected join type '{0}'", joinDefinition.Parsed.JoinType));
                }
            }

            public SqlTreeNode Visit(TypecheckedWhereClause whereClause)
            {
                return SqlQueryFactory.CreateWhereClause(VisitChild<SqlExpression>(whereClause.Statement));
            }

            public SqlTreeNode Visit(TypecheckedGroupByClause groupByClause)
            {
                List<SqlColumnReference> columns = new List<SqlColumnReference>();

                // Group-by columns are converted exactly like select-list columns, keeping their
                // aliases.
                foreach (TypecheckedColumnExpression expression in groupByClause.GroupByColumns)
                {
                    SqlExpression sqlExpr = VisitChild<SqlExpression>(expression);
                    columns.Add(expression.Alias != null ?
                        SqlQueryFactory.CreateAliasColumnReference(sqlExpr, expression.Alias.Parsed.Name) :
                        SqlQueryFactory.CreateColumnReference(sqlExpr));
                }
                return SqlQueryFactory.CreateGroupByClause(columns);
            }

            public SqlTreeNode Visit(TypeCheckedOrderByClause orderByClause)
            {
                // The list is presized to the number of sort specifications, which are converted
                // in order.
                List<SqlOrderBySpecification> specifications = new List<SqlOrderBySpecification>(orderByClause.SortSpecifications.Count);

                foreach (TypeCheckedSortSpecification sortSpecification in orderByClause.SortSpecifications)
                {
                    specifications.Add(VisitChild<SqlOrderBySpecification>(sortSpecification));
                }
                return SqlQueryFactory.CreateOrderByClause(specifications);
            }

            public SqlTreeNode Visit(TypeCheckedSortSpecification sortSpecification)
            {
                SqlOrderBySpecification.SortOrdering ordering;
                // Only ascending and descending orders are recognised; any other value throws.
                switch (sortSpecification.Parsed.SortOrder)
                {
                    case SortOrder.Ascending: ordering = SqlOrderBySpecification.SortOrdering.Ascending; break;
                    case SortOrder.Descending: ordering = SqlOrderBySpecification.SortOrdering.Descending; break;
                    default: throw new InvalidOperationException("Unrecognized sort order" + sortSpecification.Parsed.SortOrder.ToString());
                }
                // The sort key is emitted by name only; no expression behind it is converted.
                return SqlQueryFactory.CreateOrderBySpecification(sortSpecification.Parsed.SortKey.Name, ordering);
            }

            public SqlTreeNode Visit(TypeCheckedSubQuery subquery)
            {
                // A derived table without an alias is given an empty-string alias rather than
                // null.
                return SqlQueryFactory.CreateSubqueryTableReference(
                    SqlQueryFactory.CreateSelectTableReference(VisitChild<SqlQuery>(subquery.Query)),
                    subquery.Alias != null ? subquery.Alias.Parsed.Name : string.Empty);
            }

            public SqlTreeNode Visit(TypecheckedColumnObject column)
            {
                DataValueType valueType = CreateDataValueType(column.ReturnType);

                // The column keeps its table qualifier and name from the parsed node. Its value
                // type comes from the typechecked return type.
                return SqlQueryFactory.CreateQualifiedColumnName(column.Parsed.QualifiedColumnName.TableName, column.Parsed.QualifiedColumnName.Name, valueType);
            }

            public SqlTreeNode Visit(TypecheckedInComparison inComparison)
            {
                DataValueType valueType = CreateDataValueType(inComparison.ReturnType);

                // The NOT IN flag comes from the parsed node. Right-hand items are converted in
                // order with no special handling of NULLs, unlike the tuple comparison further
                // down.
                SqlExpression lhs = VisitChild<SqlExpression>(inComparison.LeftHandSide);
                List<SqlExpression> rhs = new List<SqlExpression>();
                foreach (TypecheckedColumnExpression expression in inComparison.RightHandSide)
                {
                    rhs.Add(VisitChild<SqlExpression>(expression));
                }
                return SqlQueryFactory.CreateInExpression(lhs, rhs, inComparison.Parsed.CheckForNotIn, valueType);
            }

            public SqlTreeNode Visit(TypecheckedBinaryOperator binaryOperator)
            {
                // The operator is identified by the name of its implementing method, not by the
                // parsed operator text.
                string operatorString = binaryOperator.ImplementationMethod.Name;
                SqlExpression left = VisitChild<SqlExpression>(binaryOperator.LeftHandSide);
                SqlExpression right = VisitChild<SqlExpression>(binaryOperator.RightHandSide);
                DataValueType valueType = CreateDataValueType(binaryOperator.ReturnType);

                // XOR and & get dedicated factory nodes. Every other operator becomes a generic
                // binary expression carrying the name in its original casing; for example, a
                // method named "xor" matches XOR, while "+" passes through as "+".
                switch (operatorString.ToUpper(CultureInfo.InvariantCulture))
                {
                    case Xor:
                        return SqlQueryFactory.CreateXorExpression(left, right, valueType);
                    case Concat:
                        return SqlQueryFactory.CreateConcatenationExpression(left, right, valueType);
                    default:
                        return new SqlBinaryExpression(operatorString, left, right, valueType);
                }
            }

            /// <summary>
            /// Function calls with special names map to dedicated factory nodes. When no special
            /// form applies, the result depends on whether the call aggregates.
            /// </summary>
            public SqlTreeNode Visit(TypecheckedFunctionCall functionCall)
            {
                string name = functionCall.Parsed.FunctionName;
                DataValueType returnType = CreateDataValueType(functionCall.ReturnType);

                SqlExpression expression = null;
                // Name matching is case-insensitive. Cases that return skip the code after the
                // switch. Cases that break leave expression either set or null and continue to the
                // aggregating or generic path below.
                switch (name.ToUpperInvariant())
                {
                    case Min:
                        // MIN and MAX use only the first argument and are never distinct. The
                        // expression built here is used only for an aggregating call, because the
                        // non-aggregating path rebuilds a generic call from all the arguments.
                        expression = SqlQueryFactory.CreateMinFunction(CreateSqlExpressionFromArguments(functionCall.Arguments), false, returnType);
                        break;
                    case Max:
                        expression = SqlQueryFactory.CreateMaxFunction(CreateSqlExpressionFromArguments(functionCall.Arguments), false, returnType);
                        break;
                    case Count:
                        // COUNT with arguments leaves expression null. It is then built by the
                        // generic aggregation path after the switch, which honours the parsed
                        // DISTINCT flag.
                        if (functionCall.Arguments.Count == 0)
                        { // COUNT(*)
                            expression = SqlQueryFactory.CreateCountAllFunction(returnType);
                        }
                        break;
                    case UniqueCount:
                        // With no arguments, UNIQUECOUNT counts distinct rows of the source. With
                        // arguments, only the first one is used, as a distinct count.
                        if (functionCall.Arguments.Count == 0)
                        { // Unique Count of all the rows in the source table (or tables)
                            expression = SqlQueryFactory.CreateCountAllFunction(returnType, true);
                        }
                        else
                        { // COUNT(UNIQUE(...))
                            expression = SqlQueryFactory.CreateCountFunction(
                                CreateSqlExpressionFromArguments(functionCall.Arguments), true, returnType);
                        }
                        break;
                    case Sn:
                        // The first argument is converted before the second so that its result can
                        // be inspected.
                        SqlExpression expr1 = VisitChild<SqlExpression>(functionCall.Arguments[0]);
                        // If the first argument converts to an SN function call whose second
                        // parameter is a constant, that inner node is returned unchanged, and this
                        // call's own second argument is neither converted nor used.
                        if (expr1 is SqlFunctionCall && ((SqlFunctionCall)expr1).Name.Equals(Sn, StringComparison.OrdinalIgnoreCase) && ((SqlFunctionCall)expr1).Parameters[1] is SqlConstantValue)
                        { //propagate substitution symbol
                            return expr1;
                        }
                        SqlExpression expr2 = VisitChild<SqlExpression>(functionCall.Arguments[1]);
                        // Otherwise both arguments form a substitute-null expression typed by the
                        // call's return type.
                        return SqlQueryFactory.CreateSubstituteNull(expr1, expr2, returnType);
                    case NumericValue:
                        // The NUMERICVALUE wrapper is dropped: the result is the conversion of its
                        // first argument alone.
                        return CreateSqlExpressionFromArguments(functionCall.Arguments);
                    case DateFunc:
                        {
                            // A call with a single long constant argument is folded into a
                            // literal, with the long read as a count of 100-nanosecond ticks. For
                            // example, TIMESPAN(600000000) becomes a time span of 60 seconds. Any
                            // other argument shape breaks out of the switch and ends as a generic
                            // function call.
                            long ticks;
                            if (TryGetSingleConstantArgument(out ticks))
                            {
                                DateTime tmpDate = new DateTime(ticks);
                                return SqlQueryFactory.CreateDateValue(tmpDate, returnType, null);
                            }
                            break;
                        }

                    case TimeFunc:
                        {
                            long ticks;
                            // Same tick folding as for DATE, producing a time literal.
                            if (TryGetSingleConstantArgument(out ticks))
                            {
                                DateTime time = new DateTime(ticks);
                                return SqlQueryFactory.CreateTimeValue(time, returnType, null);
                            }
                            break;
                        }

                    case DateTimeFunc:
                        {
                            long ticks;
                            // Same tick folding, producing a date-time literal.
                            if (TryGetSingleConstantArgument(out ticks))
                            {
                                DateTime time = new DateTime(ticks);
                                return SqlQueryFactory.CreateDateTimeValue(time, returnType, null);
                            }
                            break;
                        }

                    case TimeSpanFunc:
                        {
                            long ticks;
                            // Ticks are read directly as a TimeSpan duration rather than as a
                            // point in time.
                            if (TryGetSingleConstantArgument(out ticks))
                            {
                                TimeSpan ts = new TimeSpan(ticks);
                                return SqlQueryFactory.CreateTimeSpanValue(ts, returnType, null);
                            }
                            break;
                        }

                    case BigAnd:
                        // The arguments become one chained AND expression typed Bool, whatever the
                        // call's own return type.
                        return SqlQueryFactory.CreateBinaryOperatorExpressions("AND", CreateSqlExpressionListFromArguments(functionCall.Arguments), DataValueType.Bool);

                    case BigOr:
                        return SqlQueryFactory.CreateBinaryOperatorExpressions("OR", CreateSqlExpressionListFromArguments(functionCall.Arguments), DataValueType.Bool);

                    case "MATCH_TEXT":
                        // MATCH_TEXT with any argument count other than two gets no special form
                        // and falls through to the generic paths.
                        if (functionCall.Arguments.Count != 2)
                        {
                            break;
                        }

                        SqlExpression structure = VisitChild<SqlExpression>(functionCall.Arguments[0]);
                        SqlExpression textToMatch = VisitChild<SqlExpression>(functionCall.Arguments[1]);
                        // Backslash is passed as the LIKE escape character for the pattern in the
                        // second argument.
                        SqlStringValue escapeChar = SqlQueryFactory.CreateValue(@"\", DataValueType.String);

                        // The first argument is the text being tested and the second is the
                        // pattern; the fourth factory argument is passed as false.
                        return SqlQueryFactory.CreateLikeExpression(structure, textToMatch, escapeChar, false, returnType);

                    case If:
                        // Arguments alternate between condition and result, and the last one is
                        // the ELSE result. For example, IF(c1, v1, c2, v2, e) has 5 arguments, so
                        // 5 / 2 = 2 pairs are read at indexes 0-1 and 2-3, and e comes from index
                        // 4.
                        List<SqlWhenClause> whenClauses = new List<SqlWhenClause>();
                        int argCount = functionCall.Arguments.Count;
                        for (int i = 0; i < argCount / 2; ++i)
                        {
                            SqlExpression when = VisitChild<SqlExpression>(functionCall.Arguments[2 * i]);
                            SqlExpression then = VisitChild<SqlExpression>(functionCall.Arguments[2 * i + 1]);
                            whenClauses.Add(new SqlWhenClause(when, then));
                        }
                        SqlExpression elseReturns = VisitChild<SqlExpression>(functionCall.Arguments[argCount - 1]);
                        // The CASE expression takes its type from the converted ELSE branch, not
                        // from the call's return type.
                        return SqlQueryFactory.CreateCaseExpression(whenClauses, elseReturns, elseReturns.ExpectedType);

                    default:
                        break;
                }

                // Aggregating calls that the switch did not finish are built here.
                // Aggregation-category methods become a set function over all arguments with the
                // parsed DISTINCT flag; other methods become a plain function call.
                if (functionCall.IsAggregating)
                {
                    if (expression == null)
                    {
                        if (functionCall.ImplementationMethod.MethodCategory == DataMethodCategory.AggregationMethod)
                            expression = SqlQueryFactory.CreateMultipleArgumentSetFunctionCall(name,
                                CreateSqlExpressionListFromArguments(functionCall.Arguments),
                                functionCall.Parsed.Distinct, returnType);
                        else
                            expression = SqlQueryFactory.CreateFunctionCall(name, CreateSqlExpressionListFromArguments(functionCall.Arguments), returnType);
                    }

                    // Generate a subquery to cater for aggregations in the select clause.
                    if (currentFromClause == null || functionCall.ImplementationMethod.MethodCategory != DataMethodCategory.AggregationMethod)
                    {
                        // The aggregate stays in place in two cases: when there is no current FROM
                        // clause (aggregated select, WHERE or GROUP BY present, or a
                        // lone-expression conversion), or when the method is not in the
                        // aggregation category.
                        return expression;
                    }

                    // Otherwise the aggregate is wrapped in a scalar subquery that selects only
                    // that aggregate from the enclosing FROM clause, with no WHERE, GROUP BY or
                    // ORDER BY. This keeps the aggregate computed over all source rows while the
                    // outer select stays row-level.
                    return SqlQueryFactory.CreateSubquery(
                        new SqlQuery(new SqlSelectClause(new []
                                                            {
                                                                SqlQueryFactory.CreateColumnReference(expression),
                                                            },
                                                            functionCall.Parsed.Distinct),
                            this.currentFromClause,
                            null,
                            null,
                            null,
                            null,
                            SqlQueryFactory.CreateParameterCollection()),
                    returnType);
                }

                // Non-aggregating calls become a generic function call over all converted
                // arguments. This includes special names whose case broke out of the switch.
                return SqlQueryFactory.CreateFunctionCall(name, CreateSqlExpressionListFromArguments(functionCall.Arguments), returnType);

                // Local helper shared by the date and time cases. It succeeds only when the call
                // has exactly one argument and that argument is a constant of type T, returning
                // the parsed value; otherwise it yields default(T) and false.
                bool TryGetSingleConstantArgument<T>(out T constValue)
                {
                    if (functionCall.Arguments.IsSingle && functionCall.Arguments[0] is TypecheckedConstant<T>)
                    {
                        constValue = ((TypecheckedConstant<T>)functionCall.Arguments[0]).Parsed.Value;
                        return true;
                    }

                    constValue = default(T);
                    return false;
                }
            }

            public SqlTreeNode Visit(TypecheckedNullComparison isNullComparison)
            {
                SqlExpression childExpression = VisitChild<SqlExpression>(isNullComparison.Expression);
                DataValueType valueType = CreateDataValueType(isNullComparison.ReturnType);

                // The parsed flag chooses between IS NOT NULL and IS NULL.
                return isNullComparison.Parsed.CheckForNotNull ?
                    SqlQueryFactory.CreateIsNotNullExpression(childExpression, valueType)
                    : SqlQueryFactory.CreateIsNullExpression(childExpression, valueType);
            }

            public SqlTreeNode Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
            {
                string searchOperator = searchComparisonOperator.Parsed.Operator;
                SqlExpression left = VisitChild<SqlExpression>(searchComparisonOperator.First);
                SqlExpression right = VisitChild<SqlExpression>(searchComparisonOperator.Second);
                DataValueType valueType = CreateDataValueType(searchComparisonOperator.ReturnType);

                // Operators are compared exactly. Both != and <> map to not-equals, and any other
                // operator throws NotImplementedException.
                switch (searchOperator)
                {
                    case LessThan: return SqlQueryFactory.CreateLessThanExpression(left, right, valueType);
                    case LessThanEqual: return SqlQueryFactory.CreateLessThanOrEqualExpression(left, right, valueType);
                    case Equal: return SqlQueryFactory.CreateEqualsExpression(left, right, valueType);
                    case NotEqualAlt1: return SqlQueryFactory.CreateNotEqualsExpression(left, right, valueType);
                    case NotEqualAlt2: return SqlQueryFactory.CreateNotEqualsExpression(left, right, valueType);
                    case GreaterThan: return SqlQueryFactory.CreateGreaterThanExpression(left, right, valueType);
                    case GreaterThanEqual: return SqlQueryFactory.CreateGreaterThanOrEqualExpression(left, right, valueType);
                    default:
                        throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "{0} comparison not implemented", searchOperator));
                }
            }

            public SqlTreeNode Visit(TypecheckedCast cast)
            {
                SqlExpression expr = VisitChild<SqlExpression>(cast.Expression);

                // Both the SQL data type and the value type derive from the cast's target type;
                // the source expression's type is not consulted.
                return SqlQueryFactory.CreateCast(expr, CreateDataType(cast.Parsed.ResultingDataType), CreateDataValueType(cast.Parsed.ResultingDataType));
            }

            public SqlTreeNode Visit(TypecheckedUnaryOperator unaryOperator)
            {
                string name = unaryOperator.Parsed.Operator;
                SqlExpression argument = VisitChild<SqlExpression>(unaryOperator.Argument);
                DataValueType valueType = CreateDataValueType(unaryOperator.ReturnType);

                // NOT is matched case-insensitively and "-" becomes unary minus. Any other unary
                // operator throws.
                switch (name.ToUpper(CultureInfo.InvariantCulture))
                {
                    case Not:
                        return SqlQueryFactory.CreateNotExpression(argument, valueType);
                    case Minus:
                        return SqlQueryFactory.CreateUnaryMinusExpression(argument, valueType);
                    default:
                        throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "{0} unary operator not implemented", name));
                }
            }

            public SqlTreeNode Visit(TypecheckedHierarchyObject hierachyObject)
            {
                // Hierarchy, selection, alias, unpivot, plot, post-aggregating, union,
                // inline-table, select-tuple comparison and low-level column nodes have no
                // counterpart here. Reaching any of them stops conversion with
                // NotImplementedException.
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypecheckedHierarchyStatement hierarchyStatement)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypecheckedSelectionObject selectionObject)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypecheckedAlias alias)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypecheckedUnpivotExpression unpivotExpression)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypecheckedContinuousPlotExpression continuousPlotExpression)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypecheckedPostAggregatingExpression postAggregatingExpression)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypeCheckedColumnNames columnNames)
            {
                // Column-name lists are expected to be expanded before conversion, so meeting one
                // is treated as an invalid state.
                throw ExceptionHelper.InvalidOperation("Column names should've been replaced by now");
            }

            public SqlTreeNode Visit(TypeCheckedSubsets subsets)
            {
                // Subsets fail with the same invalid-state message as column-name lists.
                throw ExceptionHelper.InvalidOperation("Column names should've been replaced by now");
            }

            public SqlTreeNode Visit(TypeCheckedUnionDefinition unionDefinition)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypeCheckedInlineTableDefinition inlineTableDefinition)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypecheckedScalarSubQuery subQuery)
            {
                // The inner select goes through the select-statement overload, with its own save
                // and restore of the current FROM clause. It is then wrapped as a scalar subquery
                // typed by the subquery's return type.
                var query = VisitChild<SqlQuery>(subQuery.Query);

                return SqlQueryFactory.CreateSubquery(query, CreateDataValueType(subQuery.ReturnType));
            }

            public SqlTreeNode Visit(TypeCheckedSelectTupleComparison inComparison)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypeCheckedTuplesComparison inComparison)
            {
                // A single left-hand column maps to a plain IN list; several columns map to a
                // row-value IN.
                if (inComparison.Lhs.Count == 1)
                {
                    DataValueType valueType = CreateDataValueType(inComparison.ReturnType);

                    SqlExpression lhs = VisitChild<SqlExpression>((TypecheckedSqlAst)inComparison.Lhs[0]);
                    List<SqlExpression> rhs = new List<SqlExpression>();
                    bool foundNull = false;
                    foreach (ImmutableList<TypecheckedColumnExpression> colList in inComparison.Rhs)
                    {
                        // Only the first column of each right-hand row is read, because the left
                        // side has one column.
                        TypecheckedColumnExpression col = colList[0];
                        // NULL constants are recorded and kept out of the IN list.
                        if (col is TypeCheckedNullConstant)
                        {
                            foundNull = true;
                            // skip; we handle it below
                        }
                        else
                        {
                            rhs.Add(VisitChild<SqlExpression>(col));
                        }
                    }
                    // NULL items are kept out of the IN list and handled separately. When a NULL
                    // is present, the result is rewritten as "lhs IN (...) OR lhs IS NULL", so a
                    // null left side matches. For NOT IN it becomes "lhs NOT IN (...) AND lhs IS NOT
                    // NULL", so a null left side does not match.
                    var insql = SqlQueryFactory.CreateInExpression(lhs, rhs, inComparison.Parsed.IsNot, valueType);
                    if (foundNull)
                    {
                        // null in (null, ...) is false, but "x in (null)" is null thus false.
                        // Add special null check otherwise.
                        if (inComparison.Parsed.IsNot)
                        {
                            // For a left side of 2 and a list (1, NULL): 2 NOT IN (1) is true and
                            // 2 IS NOT NULL is true, so the row matches.
                            return SqlQueryFactory.CreateAndExpression(insql, SqlQueryFactory.CreateIsNotNullExpression(lhs, DataValueType.Bool), DataValueType.Bool);
                        }
                        // For a null left side and a list (1, NULL): NULL IN (1) is not true, but
                        // NULL IS NULL is, so the OR matches.
                        return SqlQueryFactory.CreateOrExpression(insql, SqlQueryFactory.CreateIsNullExpression(lhs, DataValueType.Bool), DataValueType.Bool);
                    }
                    return insql;
                }
                else
                {
                    // Each right-hand row becomes a row value of all its converted columns. NULL
                    // constants here are converted like any other value, without the rewrite used
                    // for single columns.
                    List<SqlExpression> outerRHS = new List<SqlExpression>();
                    foreach (ImmutableList<TypecheckedColumnExpression> colList in inComparison.Rhs)
                    {
                        List<SqlExpression> rhs = new List<SqlExpression>();
                        foreach (TypecheckedColumnExpression col in colList)
                        {
                            rhs.Add(VisitChild<SqlExpression>(col));
                        }
                        outerRHS.Add(SqlQueryFactory.CreateRowValueExpression(rhs));
                    }

                    List<SqlExpression> lhs = new List<SqlExpression>();
                    foreach (TypecheckedColumnExpression col in inComparison.Lhs)
                    {
                        lhs.Add(VisitChild<SqlExpression>(col));
                    }

                    // The row-value IN is typed Bool, regardless of the node's return type.
                    return SqlQueryFactory.CreateInExpression(SqlQueryFactory.CreateRowValueExpression(lhs),
                        outerRHS, inComparison.Parsed.IsNot, DataValueType.Bool);
                }
            }

            public SqlTreeNode Visit(TypecheckedLowLevelColumnExpression expression)
            {
                throw new NotImplementedException();
            }

            public SqlTreeNode Visit(TypeCheckedNullConstant nullConstant)
            {
                // A NULL literal keeps the typechecked return type, so it still carries a value
                // type in the query model.
                return SqlQueryFactory.CreateNull(CreateDataValueType(nullConstant.ReturnType));
            }

            public SqlTreeNode Visit<TConstant>(TypecheckedConstant<TConstant> constant)
            {
                // The constant's data type selects a ConstantCreator method, which reads the value
                // using the matching CLR type.
                return constant.ReturnType.DataType.Accept(new ConstantCreator<TConstant>(constant));
            }

            /// <summary>
            /// Each method casts the constant through object to the concrete TypecheckedConstant of
            /// its data type. If T does not match that type, the cast throws InvalidCastException.
            /// </summary>
            private sealed class ConstantCreator<T> : IDataTypeVisitor<SqlTreeNode>
            {
                private readonly TypecheckedConstant<T> constant;

                public ConstantCreator(TypecheckedConstant<T> constant)
                {
                    this.constant = constant;
                }

                #region Implementation of IDataTypeVisitor

                public SqlTreeNode VisitUndefined()
                {
                    // Constants of undefined type cannot be converted.
                    throw new InvalidOperationException();
                }

                public SqlTreeNode VisitString()
                {
                    // Each creator emits a fixed value type for its data type; here, String.
                    return SqlQueryFactory.CreateValue( ((TypecheckedConstant<string>)(object)constant).Parsed.Value, DataValueType.String);
                }

                public SqlTreeNode VisitInteger()
                {
                    return SqlQueryFactory.CreateValue(((TypecheckedConstant<int>)(object)constant).Parsed.Value, DataValueType.Int);
                }

                public SqlTreeNode VisitReal()
                {
                    return SqlQueryFactory.CreateValue(((TypecheckedConstant<double>)(object)constant).Parsed.Value, DataValueType.Double);
                }

                public SqlTreeNode VisitDate()
                {
                    return SqlQueryFactory.CreateDateValue(((TypecheckedConstant<DateTime>)(object)constant).Parsed.Value, DataValueType.Date);
                }

                public SqlTreeNode VisitDateTime()
                {
                    return SqlQueryFactory.CreateDateTimeValue(((TypecheckedConstant<DateTime>)(object)constant).Parsed.Value, DataValueType.DateTime);
                }

                public SqlTreeNode VisitTime()
                {
                    return SqlQueryFactory.CreateTimeValue(((TypecheckedConstant<DateTime>)(object)constant).Parsed.Value, DataValueType.Time);
                }

                public SqlTreeNode VisitCurrency()
                {
                    // Currency constants are read as decimal and emitted with the Decimal value
                    // type.
                    return SqlQueryFactory.CreateValue(((TypecheckedConstant<decimal>)(object)constant).Parsed.Value, DataValueType.Decimal);
                }

                public SqlTreeNode VisitBinary()
                {
                    // Binary constants are rejected with a message naming the constant's runtime
                    // type.
                    throw NotSupported();
                }

                public SqlTreeNode VisitBoolean()
                {
                    return SqlQueryFactory.CreateTruthValue(((TypecheckedConstant<bool>)(object)constant).Parsed.Value, DataValueType.Bool);
                }

                public SqlTreeNode VisitLongInteger()
                {
                    return SqlQueryFactory.CreateValue(((TypecheckedConstant<long>)(object)constant).Parsed.Value, DataValueType.Long);
                }

                public SqlTreeNode VisitTimeSpan()
                {
                    return SqlQueryFactory.CreateTimeSpanValue(((TypecheckedConstant<TimeSpan>)(object)constant).Parsed.Value, DataValueType.TimeSpan);
                }

                public SqlTreeNode VisitSingleReal()
                {
                    return SqlQueryFactory.CreateValue(((TypecheckedConstant<float>)(object)constant).Parsed.Value, DataValueType.Float);
                }

                #endregion

                private InvalidOperationException NotSupported()
                {
                    return new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Const value '{0}' not supported", constant.GetType()));
                }
            }
            
            public SqlTreeNode Visit(TypecheckedViewObject tableReference)
            {
                // The table is referenced by its main table name. It is aliased by the explicit
                // alias, or by the table name itself when there is none.
                return SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(tableReference.Parsed.MainTableName), tableReference.Alias != null ? tableReference.Alias.Parsed.Name : tableReference.Parsed.MainTableName);
            }
            #region misc properties / methods

            private static SqlDataType CreateDataType(DataType dataType)
            {
                // The SQL data type is derived from the data type's value type through
                // DataValueTypeConverter.
                return DataValueTypeConverter.ToSqlDataType(dataType.DataValueType);
            }

            private static DataValueType CreateDataValueType(CalculationType calculationType)
            {
                return CreateDataValueType(calculationType.DataType);
            }

            private static DataValueType CreateDataValueType(DataType dataType)
            {
                return dataType.DataValueType;
            }

            private SqlExpression CreateSqlExpressionFromArguments(ImmutableList<TypecheckedColumnExpression> list)
            {
                // Only the first argument is converted; any others are ignored.
                return VisitChild<SqlExpression>(list[0]);
            }

            private IList<SqlExpression> CreateSqlExpressionListFromArguments(ImmutableList<TypecheckedColumnExpression> columnExpressions)
            {
                List<SqlExpression> list = new List<SqlExpression>();

                foreach (TypecheckedColumnExpression expression in columnExpressions)
                {
                    list.Add(VisitChild<SqlExpression>(expression));
                }
                return list;
            }

            #endregion

            private T VisitChild<T>(TypecheckedSqlAst typechecked) where T : SqlTreeNode
            {
                // A null child yields null, so optional clauses pass straight through. A non-null
                // child's result is cast to T, which throws InvalidCastException if the node kind
                // differs.
                return (T)(typechecked == null ? default(T) : typechecked.Accept(this));
            }
            #endregion
        }

        #endregion

        #region public methods

        /// <summary>

        /// Converts a given sql node tree into an SqlQuery.

        /// </summary>

        /// <param name="selectStatement">The typechecked SQL-tree.</param>

        /// <returns>Returns the converted SqlQuery.</returns>
        public static SqlQuery Convert(TypecheckedSelectStatement selectStatement)
        {
            // Each call builds a new visitor, so no FROM-clause state carries over between
            // conversions.
            Robustness.ValidateArgumentNotNull("selectStatement", selectStatement);
            // Visit is called directly rather than through Accept, and the result is cast to
            // SqlQuery.
            return (SqlQuery)new SqlQueryConverterVisitor().Visit(selectStatement);
        }


        /// <summary>

        /// Converts a given column expression into an SqlExpression.

        /// </summary>

        /// <param name="columnExpression">The typechecked SQL-tree.</param>
        /// <returns>Returns the converted SqlExpression.</returns>
        public static SqlExpression Convert(TypecheckedColumnExpression columnExpression)
        {
            Robustness.ValidateArgumentNotNull("columnExpression", columnExpression);
            // A fresh visitor has no current FROM clause, so aggregations in a lone expression are
            // not rewritten into subqueries unless they sit inside a nested select.
            var converter = new SqlQueryConverterVisitor();

            return (SqlExpression)columnExpression.Accept(converter);
        }

        #endregion
    }
}
