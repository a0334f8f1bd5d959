/*
 * Decides whether two parsed SQL syntax trees have the same structure. Match passes the first tree
 * to Accept, which dispatches to the Visit overload for that node's runtime type. Each overload
 * casts the stored other tree to the same node type, returns false when the types differ, then
 * compares scalar properties and recurses into child nodes. Recursion builds a fresh comparer for
 * each child pair, holding that child as its other tree and passing both flags down, so the object
 * state is never changed during a comparison. The flags decide whether aliases count and whether
 * identifier names ignore case.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    using Elteno.Dxp.Data.Expressions.SyntaxTree;

    /// <summary>
    /// Each instance is tied to one other tree and two flags, all read-only after construction.
    /// This lets Match be called more than once on the same instance.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class ParsedSqlAstComparer : IParsedSqlAstVisitor<bool>
    {
        /// <summary>
        /// The tree being matched against. The tree that is visited is always compared with this
        /// one, never the other way round.
        /// </summary>
        private readonly ParsedSqlAst otherAst;
        /// <summary>
        /// When false, VisitAlias reports every alias pair as equal, including a pair where only
        /// one side has an alias.
        /// </summary>
        private readonly bool compareAlias;
        /// <summary>
        /// Switches CompareStrings and CompareQualifiedNames to case-insensitive matching. Function
        /// names are case-insensitive regardless of this flag, and operator symbols are
        /// case-sensitive regardless of it.
        /// </summary>
        private readonly bool ignoreIdentifierCase;

        public ParsedSqlAstComparer(ParsedSqlAst other, bool compareAlias, bool ignoreIdentifierCase)
        {
            // A post-aggregating wrapper with an empty post-aggregation list is unwrapped here.
            // Its inner expression is rewritten by a TopLevelAliasReplacer built from the
            // wrapper's alias. Visit(ParsedPostAggregatingExpression) does the same to the visited
            // side, so such a wrapper on either side can match a plain expression.
            var o = other as ParsedPostAggregatingExpression;
            if (o != null && o.PostAggregationExpressions.Count == 0)
            {
                var tlar = new TopLevelAliasReplacer(o.Alias);
                otherAst = o.Expression.Accept(tlar);
            }
            else
            {
                otherAst = other;
            }

            this.compareAlias = compareAlias;
            this.ignoreIdentifierCase = ignoreIdentifierCase;
        }

        #region Implementation of IParsedSqlAstVisitor<bool>

        public bool Visit(ParsedSelectStatement selectStatement)
        {
            // The clauses are checked in a fixed order and the method stops at the first mismatch.
            // VisitChild treats a clause that is null on both sides as equal, so two statements
            // that both lack a WHERE clause still match.
            var other = otherAst as ParsedSelectStatement;
            if (other == null)
            {
                return false;
            }
            if (!VisitChild(selectStatement.SelectClause, other.SelectClause))
            {
                return false;
            }
            if (!VisitChild(selectStatement.FromClause, other.FromClause))
            {
                return false;
            }
            if (!VisitChild(selectStatement.GroupByClause, other.GroupByClause))
            {
                return false;
            }
            if (!VisitChild(selectStatement.WhereClause, other.WhereClause))
            {
                return false;
            }
            return VisitChild(selectStatement.OrderByClause, other.OrderByClause);
        }

        public bool Visit(ParsedGroupByClause groupByClause)
        {
            var o = otherAst as ParsedGroupByClause;
            if (o == null)
            {
                return false;
            }
            // Group-by columns are compared by position, so the same columns in a different order
            // do not match.
            return VisitChildren(groupByClause.GroupByColumns, o.GroupByColumns);
        }

        public bool Visit(ParsedFromClause fromClause)
        {
            var o = otherAst as ParsedFromClause;
            if (o == null)
            {
                return false;
            }
            // Source tables must match first; after that, the unpivot lists must have the same
            // length and match element by element.
            if (!VisitChild(fromClause.SourceTables, o.SourceTables))
            {
                return false;
            }
            return VisitChildren(fromClause.UnpivotExpressions, o.UnpivotExpressions);
        }

        public bool Visit<T>(ParsedConstant<T> constant)
        {
            // The cast also requires the same type argument, so a ParsedConstant<int> never equals
            // a ParsedConstant<long>, even when both hold 1.
            var other = otherAst as ParsedConstant<T>;
            if (other == null)
            {
                return false;
            }
            // Value uses its own Equals override, so the comparison depends on the value type and
            // not on the comparer's flags.
            return constant.Value.Equals(other.Value);
        }

        public bool Visit(ParsedBinaryOperator binaryOperator)
        {
            var other = otherAst as ParsedBinaryOperator;
            if (other == null)
            {
                return false;
            }
            // Both operands must match in order, so a + b does not equal b + a, even for an
            // operator that commutes.
            if (!VisitChild(binaryOperator.LeftHandSide, other.LeftHandSide))
            {
                return false;
            }
            if (!VisitChild(binaryOperator.RightHandSide, other.RightHandSide))
            {
                return false;
            }
            // string.Equals with no comparison argument is ordinal and case-sensitive, and
            // ignoreIdentifierCase does not apply to it.
            if (!string.Equals(binaryOperator.OperatorSymbol, other.OperatorSymbol))
            {
                return false;
            }
            return VisitAlias(binaryOperator.Alias, other.Alias);
        }

        public bool Visit(ParsedUnaryOperator unaryOperator)
        {
            var other = otherAst as ParsedUnaryOperator;
            if (other == null)
            {
                return false;
            }
            // The type argument is given explicitly, so both arguments are passed to VisitChild as
            // ParsedSelectItem.
            if (!this.VisitChild<ParsedSelectItem>(unaryOperator.Argument, other.Argument))
            {
                return false;
            }
            if (!string.Equals(unaryOperator.Operator, other.Operator))
            {
                return false;
            }
            return VisitAlias(unaryOperator.Alias, other.Alias);
        }

        public bool Visit(ParsedFunctionCall functionCall)
        {
            var other = otherAst as ParsedFunctionCall;
            if (other == null)
            {
                return false;
            }

            // The alias is checked before the arguments here, unlike most other overloads. The
            // order only changes how early the method returns, never the result.
            if (!this.VisitAlias(functionCall.Alias, other.Alias))
            {
                return false;
            }

            if (!this.VisitChildren(functionCall.Arguments.Expressions, other.Arguments.Expressions))
            {
                return false;
            }

            // The window (OVER) expressions must match by count and position, just as the ordinary
            // arguments do.
            if (!this.VisitChildren(functionCall.OverExpressions, other.OverExpressions))
            {
                return false;
            }

            // Function names always ignore case, so SUM and Sum match even when
            // ignoreIdentifierCase is false.
            return functionCall.FunctionName.Equals(other.FunctionName, StringComparison.OrdinalIgnoreCase);
        }

        public bool Visit(ParsedSelectClause selectClause)
        {
            var other = otherAst as ParsedSelectClause;
            if (other == null)
            {
                return false;
            }
            return VisitChildren(selectClause.Columns, other.Columns);
        }

        public bool Visit(ParsedSearchComparisonOperator searchComparisonOperator)
        {
            var other = otherAst as ParsedSearchComparisonOperator;
            if (other == null)
            {
                return false;
            }
            // First and Second are compared by position, so x < y does not equal y > x.
            if (!VisitChild(searchComparisonOperator.First, other.First))
            {
                return false;
            }
            if (!VisitChild(searchComparisonOperator.Second, other.Second))
            {
                return false;
            }
            if (!string.Equals(searchComparisonOperator.Operator, other.Operator))
            {
                return false;
            }
            return VisitAlias(searchComparisonOperator.Alias, other.Alias);
        }

        public bool Visit(ParsedWhereClause whereClause)
        {
            var other = otherAst as ParsedWhereClause;
            if (other == null)
            {
                return false;
            }
            return VisitChild(whereClause.Statement, other.Statement);
        }

        public bool Visit(ParsedNullComparison nullComparison)
        {
            var other = otherAst as ParsedNullComparison;
            if (other == null)
            {
                return false;
            }
            if (!VisitChild(nullComparison.Expression, other.Expression))
            {
                return false;
            }
            // An IS NULL test and an IS NOT NULL test on the same expression are different.
            if (nullComparison.CheckForNotNull != other.CheckForNotNull)
            {
                return false;
            }
            return VisitAlias(nullComparison.Alias, other.Alias);
        }

        public bool Visit(ParsedCast cast)
        {
            var other = otherAst as ParsedCast;
            if (other == null)
            {
                return false;
            }
            if (!VisitChild(cast.Expression, other.Expression))
            {
                return false;
            }
            // Two casts of the same expression to different target types do not match.
            if (cast.ResultingDataType != other.ResultingDataType)
            {
                return false;
            }
            return VisitAlias(cast.Alias, other.Alias);
        }

        public bool Visit(ParsedWhenClause whenClause)
        {
            var other = otherAst as ParsedWhenClause;
            if (other == null)
            {
                return false;
            }
            // The condition and the result of a WHEN branch must both match, and a WHEN branch
            // carries no alias to compare.
            if (!VisitChild(whenClause.IfExpression, other.IfExpression))
            {
                return false;
            }
            return VisitChild(whenClause.ResultExpression, other.ResultExpression);
        }

        public bool Visit(ParsedSimpleCase simpleCase)
        {
            var other = otherAst as ParsedSimpleCase;
            if (other == null)
            {
                return false;
            }
            if (!VisitChild(simpleCase.Expression, other.Expression))
            {
                return false;
            }
            // WHEN branches are compared in order, so reordering branches makes the cases unequal,
            // even when the branches do not overlap.
            if (!VisitChildren(simpleCase.WhenClauses, other.WhenClauses))
            {
                return false;
            }
            // A missing ELSE on both sides counts as equal; an ELSE on only one side does not.
            if (!VisitChild(simpleCase.ElseClause, other.ElseClause))
            {
                return false;
            }
            return VisitAlias(simpleCase.Alias, other.Alias);
        }

        public bool Visit(ParsedSearchedCase searchedCase)
        {
            var other = otherAst as ParsedSearchedCase;
            if (other == null)
            {
                return false;
            }
            if (!VisitChildren(searchedCase.WhenClauses, other.WhenClauses))
            {
                return false;
            }
            if (!VisitChild(searchedCase.ElseClause, other.ElseClause))
            {
                return false;
            }
            // IsIf keeps an IF form apart from a searched CASE that has the same branches.
            if (searchedCase.IsIf != other.IsIf)
            {
                return false;
            }
            return VisitAlias(searchedCase.Alias, other.Alias);
        }

        public bool Visit(ParsedColumnObject columnObject)
        {
            var other = otherAst as ParsedColumnObject;
            if (other == null)
            {
                return false;
            }
            // How strictly names are compared depends on ignoreIdentifierCase; see
            // CompareQualifiedNames.
            if (!this.CompareQualifiedNames(columnObject.QualifiedColumnName, other.QualifiedColumnName))
            {
                return false;
            }
            return VisitAlias(columnObject.Alias, other.Alias);
        }

        public bool Visit(ParsedHierarchyObject hierarchyObject)
        {
            var other = otherAst as ParsedHierarchyObject;
            if (other == null)
            {
                return false;
            }
            // The namespace is compared with EqualsOrdinal whatever ignoreIdentifierCase is set
            // to; only Name follows the flag.
            if (!hierarchyObject.Namespace.EqualsOrdinal(other.Namespace))
            {
                return false;
            }
            if (!this.CompareQualifiedNames(hierarchyObject.Name, other.Name))
            {
                return false;
            }
            return VisitAlias(hierarchyObject.Alias, other.Alias);
        }

        public bool Visit(ParsedViewObject viewObject)
        {
            var other = otherAst as ParsedViewObject;
            if (other == null)
            {
                return false;
            }

            // Only the main table name and the alias take part in this comparison.
            if (!CompareStrings(viewObject.MainTableName, other.MainTableName))
            {
                return false;
            }

            return this.VisitAlias(viewObject.Alias, other.Alias);
        }

        public bool Visit(ParsedHierarchyStatement hierarchyStatement)
        {
            var other = otherAst as ParsedHierarchyStatement;
            if (other == null)
            {
                return false;
            }
            // Levels must match in order, then the base hierarchy (null on both sides counts as
            // equal), the name, and finally the Type value.
            if (!VisitChildren(hierarchyStatement.Levels, other.Levels))
            {
                return false;
            }
            if (!VisitChild(hierarchyStatement.BaseHierarchy, other.BaseHierarchy))
            {
                return false;
            }
            if (!CompareStrings(hierarchyStatement.Name, other.Name))
            {
                return false;
            }
            return hierarchyStatement.Type == other.Type;
        }

        public bool Visit(ParsedSelectionObject selectionObject)
        {
            var other = otherAst as ParsedSelectionObject;
            if (other == null)
            {
                return false;
            }
            if (!CompareStrings(selectionObject.Name, other.Name))
            {
                return false;
            }
            if (!VisitAlias(selectionObject.Alias, other.Alias))
            {
                return false;
            }
            // The table name is compared only when both sides have one. Otherwise the objects
            // match only if neither side has one. For example, a selection with a table name never
            // equals one without a table name, even when Name is the same.
            if (selectionObject.HasTableName && other.HasTableName)
            {
                return CompareStrings(selectionObject.TableName, other.TableName);
            }

            return selectionObject.HasTableName == other.HasTableName;
        }

        public bool Visit(ParsedAlias alias)
        {
            var other = otherAst as ParsedAlias;
            if (other == null)
            {
                return false;
            }
            // This comparison ignores compareAlias. The flag is applied only in VisitAlias, which
            // decides whether this overload is reached at all.
            return CompareStrings(alias.Name, other.Name);
        }

        public bool Visit(ParsedUnpivotExpression unpivotExpression)
        {
            var other = otherAst as ParsedUnpivotExpression;
            if (other == null)
            {
                return false;
            }
            // The unpivoted columns must match by position, then the pivot column and then the
            // value column.
            if (!VisitChildren(unpivotExpression.Columns, other.Columns))
            {
                return false;
            }
            if (!VisitChild(unpivotExpression.PivotColumn, other.PivotColumn))
            {
                return false;
            }
            return VisitChild(unpivotExpression.ValueColumn, other.ValueColumn);
        }

        public bool Visit(ParsedContinuousPlotExpression continuousPlotExpression)
        {
            var other = otherAst as ParsedContinuousPlotExpression;
            if (other == null)
            {
                return false;
            }
            return VisitChildren(continuousPlotExpression.Expressions, other.Expressions);
        }

        public bool Visit(ParsedCategoricalPlotExpression categoricalPlotExpression)
        {
            var other = otherAst as ParsedCategoricalPlotExpression;
            if (other == null)
            {
                return false;
            }
            // HierarchyStatement is a list here, compared element by element.
            return VisitChildren(categoricalPlotExpression.HierarchyStatement, other.HierarchyStatement);
        }

        public bool Visit(ParsedOrderByClause orderByClause)
        {
            var other = otherAst as ParsedOrderByClause;
            if (other == null)
            {
                return false;
            }
            return VisitChildren(orderByClause.SortSpecifications, other.SortSpecifications);
        }

        public bool Visit(ParsedSortSpecification sortSpecification)
        {
            var other = otherAst as ParsedSortSpecification;
            if (other == null)
            {
                return false;
            }
            // The sort key is a qualified name, not a subtree, so it follows ignoreIdentifierCase;
            // the sort order must also be equal.
            if (!CompareQualifiedNames(sortSpecification.SortKey, other.SortKey))
            {
                return false;
            }
            return sortSpecification.SortOrder == other.SortOrder;
        }

        public bool Visit(ParsedNullConstant nullConstant)
        {
            var other = otherAst as ParsedNullConstant;
            if (other == null)
            {
                return false;
            }
            // Every null constant matches every other one; only the alias can tell them apart.
            return VisitAlias(nullConstant.Alias, other.Alias);
        }

        public bool Visit(ParsedJoinDefinition joinDefinition)
        {
            var other = otherAst as ParsedJoinDefinition;
            if (other == null)
            {
                return false;
            }
            // The join condition is checked before the join type and the two inputs. Left and
            // Right are compared by position, so A JOIN B does not equal B JOIN A.
            if (!VisitChild(joinDefinition.Condition, other.Condition))
            {
                return false;
            }
            if (joinDefinition.JoinType != other.JoinType)
            {
                return false;
            }
            if (!VisitChild(joinDefinition.Left, other.Left))
            {
                return false;
            }
            if (!VisitChild(joinDefinition.Right, other.Right))
            {
                return false;
            }
            return VisitAlias(joinDefinition.Alias, other.Alias);
        }

        public bool Visit(ParsedUnionDefinition unionDefinition)
        {
            var other = otherAst as ParsedUnionDefinition;
            if (other == null)
            {
                return false;
            }
            if (!VisitChild(unionDefinition.Left, other.Left))
            {
                return false;
            }
            if (!VisitChild(unionDefinition.Right, other.Right))
            {
                return false;
            }
            if (unionDefinition.UnionType != other.UnionType)
            {
                return false;
            }
            // Only LeftMatches is checked for length. RightMatches and Aliases are read at the
            // same positions, so they must be at least as long as LeftMatches.
            if (unionDefinition.LeftMatches.Count != other.LeftMatches.Count)
            {
                return false;
            }
            for (var i = 0; i < unionDefinition.LeftMatches.Count; i++)
            {
                if (!VisitChild(unionDefinition.LeftMatches[i], other.LeftMatches[i]))
                {
                    return false;
                }
                if (!VisitChild(unionDefinition.RightMatches[i], other.RightMatches[i]))
                {
                    return false;
                }
                // The column aliases are passed to VisitChild, not VisitAlias, so they are
                // compared even when compareAlias is false.
                if (!VisitChild(unionDefinition.Aliases[i], other.Aliases[i]))
                {
                    return false;
                }
            }
            return VisitAlias(unionDefinition.Alias, other.Alias);
        }

        public bool Visit(ParsedInlineTableDefinition inlineTableDefinition)
        {
            var other = otherAst as ParsedInlineTableDefinition;
            if (other == null)
            {
                return false;
            }
            if (!VisitAlias(inlineTableDefinition.Alias, other.Alias))
            {
                return false;
            }
            // Columns are matched by position, comparing each column's alias and then its list of
            // values. For example, two one-column tables with values (1, 2) and (2, 1) do not
            // match.
            if (inlineTableDefinition.Columns.Count != other.Columns.Count)
            {
                return false;
            }
            for (var i = 0; i < inlineTableDefinition.Columns.Count; i++)
            {
                var column = inlineTableDefinition.Columns[i];
                var otherColumn = other.Columns[i];
                if (!VisitAlias(column.Alias, otherColumn.Alias))
                {
                    return false;
                }
                if (!VisitChildren(column.Values, otherColumn.Values))
                {
                    return false;
                }
            }
            return true;
        }

        public bool Visit(ParsedSubQuery subQuery)
        {
            var other = otherAst as ParsedSubQuery;
            if (other == null)
            {
                return false;
            }
            if (!VisitChild(subQuery.Query, other.Query))
            {
                return false;
            }
            return VisitAlias(subQuery.Alias, other.Alias);
        }

        public bool Visit(ParsedCreateViewExpression createViewExpression)
        {
            var other = otherAst as ParsedCreateViewExpression;
            if (other == null)
            {
                return false;
            }
            if (!VisitChild(createViewExpression.Query, other.Query))
            {
                return false;
            }
            // The view column names must have equal counts and match one by one under
            // CompareStrings, and then the view name must match too.
            if (createViewExpression.ViewColumnNames.Count != other.ViewColumnNames.Count)
            {
                return false;
            }
            for (var i = 0; i < createViewExpression.ViewColumnNames.Count; i++)
            {
                if (!CompareStrings(createViewExpression.ViewColumnNames[i], other.ViewColumnNames[i]))
                {
                    return false;
                }
            }
            return CompareStrings(createViewExpression.ViewName, other.ViewName);
        }

        public bool Visit(ParsedScalarSubQuery subQuery)
        {
            var other = otherAst as ParsedScalarSubQuery;
            if (other == null)
            {
                return false;
            }
            if (!this.VisitChild(subQuery.Query, other.Query))
            {
                return false;
            }
            return this.VisitAlias(subQuery.Alias, other.Alias);
        }

        public bool Visit(ParsedInComparison inComparison)
        {
            var other = otherAst as ParsedInComparison;
            if (other == null)
            {
                return false;
            }
            if (!VisitChild(inComparison.LeftHandSide, other.LeftHandSide))
            {
                return false;
            }
            // The IN list is compared in order, so x IN (1, 2) does not equal x IN (2, 1).
            if (!VisitChildren(inComparison.RightHandSide, other.RightHandSide))
            {
                return false;
            }
            if (inComparison.CheckForNotIn != other.CheckForNotIn)
            {
                return false;
            }
            return VisitAlias(inComparison.Alias, other.Alias);
        }

        public bool Visit(ParsedSelectTupleComparison inComparison)
        {
            var other = otherAst as ParsedSelectTupleComparison;
            if (other == null)
            {
                return false;
            }

            // The NOT flag is checked first because it is the cheapest test; the tuple on the left
            // is then compared by position with the subquery on the right.
            if (inComparison.IsNot != other.IsNot)
            {
                return false;
            }

            if (!VisitChildren(inComparison.Lhs, other.Lhs))
            {
                return false;
            }

            if (!VisitChild(inComparison.Rhs, other.Rhs))
            {
                return false;
            }

            return VisitAlias(inComparison.Alias, other.Alias);
        }

        public bool Visit(ParsedTuplesComparison inComparison)
        {
            var other = otherAst as ParsedTuplesComparison;
            if (other == null)
            {
                return false;
            }

            if (inComparison.IsNot != other.IsNot)
            {
                return false;
            }

            if (!VisitChildren(inComparison.Lhs, other.Lhs))
            {
                return false;
            }

            // Rhs is a list of tuples. The number of tuples must be equal, and each tuple is then
            // compared element by element with the matching tuple on the other side.
            if (inComparison.Rhs.Count != other.Rhs.Count)
            {
                return false;
            }

            for (int i = 0; i < inComparison.Rhs.Count; i++)
            {
                if (!VisitChildren(inComparison.Rhs[i], other.Rhs[i]))
                {
                    return false;
                }
            }

            return VisitAlias(inComparison.Alias, other.Alias);
        }
        public bool Visit(ParsedLowLevelColumnExpression expression)
        {
            var other = otherAst as ParsedLowLevelColumnExpression;
            if (other == null)
            {
                return false;
            }
            if (expression.ReturnType != other.ReturnType)
            {
                return false;
            }
            // The low-level text is compared with EqualsOrdinal whatever ignoreIdentifierCase is
            // set to.
            if (!expression.LowLevelExpression.EqualsOrdinal(other.LowLevelExpression))
            {
                return false;
            }
            return VisitAlias(expression.Alias, other.Alias);
        }

        public bool Visit(ParsedPostAggregatingExpression postAggregatingExpression)
        {
            var other = otherAst as ParsedPostAggregatingExpression;
            if (other == null)
            {
                // This mirrors the unwrapping in the constructor. A wrapper with no
                // post-aggregation expressions is rewritten to its inner expression and compared
                // with the other tree. For example, if both sides are such wrappers, the
                // constructor has already unwrapped the other side, so this path compares the two
                // rewritten inner expressions.
                if (postAggregatingExpression.PostAggregationExpressions.Count == 0)
                {
                    var tlar = new TopLevelAliasReplacer(postAggregatingExpression.Alias);
                    var newExpression = postAggregatingExpression.Expression.Accept(tlar);
                    return VisitChild(newExpression, this.otherAst);
                }

                return false;
            }

            // Reached only when the other tree is still a post-aggregating wrapper, so the inner
            // expressions, the post-aggregation lists and the aliases must all match.
            if (!VisitChild(postAggregatingExpression.Expression, other.Expression))
            {
                return false;
            }
            if (!VisitChildren(postAggregatingExpression.PostAggregationExpressions, other.PostAggregationExpressions))
            {
                return false;
            }
            return VisitAlias(postAggregatingExpression.Alias, other.Alias);
        }

        public bool Visit(ParsedColumnNames columnNames)
        {
            var other = otherAst as ParsedColumnNames;
            if (other == null)
            {
                return false;
            }
            // No property other than the alias is compared here, so with compareAlias false any
            // two ParsedColumnNames nodes match.
            return VisitAlias(columnNames.Alias, other.Alias);
        }

        public bool Visit(ParsedSubsets subsets)
        {
            var other = otherAst as ParsedSubsets;
            if (other == null)
            {
                return false;
            }
            // As with ParsedColumnNames, only the alias is compared.
            return VisitAlias(subsets.Alias, other.Alias);
        }

        public bool Match(ParsedSqlAst expr)
        {
            // The entry point: expr chooses the Visit overload, which compares it with the tree
            // given to the constructor.
            return expr.Accept(this);
        }

        private bool VisitChild<T>(T thisChild, T otherChild) where T : ParsedSqlAst
        {
            // Two missing children are equal, and a child present on only one side is a mismatch.
            // Otherwise a new comparer holding otherChild is built, keeping both flags for the
            // whole depth of the tree.
            if (thisChild == null && otherChild == null)
                return true;
            if (thisChild == null || otherChild == null)
                return false;

            var visitor = new ParsedSqlAstComparer(otherChild, compareAlias, ignoreIdentifierCase);
            return thisChild.Accept(visitor);
        }

        private bool VisitChildren<T>(IList<T> thisChildren, IList<T> otherChildren) where T : ParsedSqlAst
        {
            // The lists are compared by count and then by position. The lists themselves are used
            // without a null check, so callers pass lists that are not null. A length mismatch
            // returns false before any element is visited.
            if (thisChildren.Count != otherChildren.Count)
                return false;
            for (int i = 0; i < thisChildren.Count; i++)
            {
                var visitor = new ParsedSqlAstComparer(otherChildren[i], compareAlias, ignoreIdentifierCase);
                if (!thisChildren[i].Accept(visitor))
                    return false;
            }
            return true;
        }

        private bool VisitChildren<T>(ParsedExpressionList<T> thisChildren, ParsedExpressionList<T> otherChildren) where T : ParsedSqlAst
        {
            // This overload works the same way as the IList overload, but for
            // ParsedExpressionList.
            if (thisChildren.Count != otherChildren.Count)
                return false;
            for (int i = 0; i < thisChildren.Count; i++)
            {
                var visitor = new ParsedSqlAstComparer(otherChildren[i], compareAlias, ignoreIdentifierCase);
                if (!thisChildren[i].Accept(visitor))
                    return false;
            }
            return true;
        }

        private bool VisitAlias(ParsedAlias thisAlias, ParsedAlias otherAlias)
        {
            // With alias comparison turned off, a missing alias and a present one count as equal.
            // With it turned on, VisitChild applies its null rules, then Visit(ParsedAlias)
            // compares the names.
            if (!this.compareAlias)
            {
                return true;
            }

            return VisitChild(thisAlias, otherAlias);
        }

        private bool CompareStrings(string first, string second)
        {
            // Case-sensitive matching uses EqualsOrdinal; otherwise the strings are compared
            // ordinally with case ignored. first is dereferenced directly, so it must not be null.
            if (!this.ignoreIdentifierCase)
            {
                return first.EqualsOrdinal(second);
            }

            return first.Equals(second, StringComparison.OrdinalIgnoreCase);
        }

        private bool CompareQualifiedNames(QualifiedName first, QualifiedName second)
        {
            if (!this.ignoreIdentifierCase)
            {
                // QualifiedName supplies both comparisons; the flag only chooses between Equals
                // and EqualsIgnoreCase.
                return first.Equals(second);
            }

            return first.EqualsIgnoreCase(second);
        }

        #endregion
    }
}
