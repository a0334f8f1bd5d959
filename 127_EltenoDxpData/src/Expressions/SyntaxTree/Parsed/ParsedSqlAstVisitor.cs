/*
 * Provides a default depth-first walk over the parsed SQL tree. Each Visit overload calls
 * Accept(this) on the node's children, and the nodes' AcceptCore overrides call
 * visitor.Visit(this) back, so the walk recurses through the whole tree. Subclasses override only
 * the overloads for nodes they care about and can call the base overload to keep descending.
 * Optional parts such as aliases, clauses and ELSE branches are null-checked, while required
 * children are visited unconditionally. The VisitPostAggregationExpressions flag is the class's
 * only state and decides whether post-aggregation expression lists are entered.
 */
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// IParsedSqlAstVisitor base class implementation.
    /// Contains default visitor implementation which visits all embedded ParsedSqlAst nodes.
    /// </summary>
    internal abstract class ParsedSqlAstVisitor : IParsedSqlAstVisitor
    {
        /// <summary>
        /// Defaults to false. Unless a caller sets it before the walk,
        /// Visit(ParsedPostAggregatingExpression) enters the inner Expression and the alias but
        /// skips the PostAggregationExpressions list. Set it before calling Accept, because
        /// changing it mid-walk affects only nodes not yet reached.
        /// </summary>
        public bool VisitPostAggregationExpressions { get; set; }

        /// <summary>
        /// Visits FROM, then GROUP BY, then WHERE, then SELECT, so an overriding visitor sees the
        /// sources and grouping columns before the select items. The first three clauses are
        /// optional and skipped when null, but SelectClause is visited unconditionally and must be
        /// set.
        /// </summary>
        public virtual void Visit(ParsedSelectStatement selectStatement)
        {
            if ((selectStatement.FromClause != null))
            {
                selectStatement.FromClause.Accept(this);
            }
            if ((selectStatement.GroupByClause != null))
            {
                selectStatement.GroupByClause.Accept(this);
            }
            if ((selectStatement.WhereClause != null))
            {
                selectStatement.WhereClause.Accept(this);
            }
            selectStatement.SelectClause.Accept(this);
        }

        public virtual void Visit(ParsedGroupByClause groupByClause)
        {
            foreach (ParsedSelectItem groupColumn in groupByClause.GroupByColumns)
            {
                groupColumn.Accept(this);
            }
        }

        /// <summary>
        /// Constants have no child expressions, so only a non-null alias is visited. The column,
        /// hierarchy, view, selection, null-constant, low-level column, column-names and subsets
        /// overloads below follow the same alias-only pattern.
        /// </summary>
        public virtual void Visit<T>(ParsedConstant<T> constant)
        {
            if ((constant.Alias != null))
            {
                constant.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedFromClause fromClause)
        {
            // SourceTables is visited unconditionally and must be non-null. Unpivot expressions
            // follow in list order, and an empty list adds nothing.
            fromClause.SourceTables.Accept(this);
            foreach (var unpivot in fromClause.UnpivotExpressions)
            {
                unpivot.Accept(this);
            }
        }

        /// <summary>
        /// Alias first, then the left operand before the right. Neither operand is null-checked, so
        /// both are required.
        /// </summary>
        public virtual void Visit(ParsedBinaryOperator op)
        {
            if ((op.Alias != null))
            {
                op.Alias.Accept(this);
            }
            op.LeftHandSide.Accept(this);
            op.RightHandSide.Accept(this);
        }

        public virtual void Visit(ParsedUnaryOperator op)
        {
            if ((op.Alias != null))
            {
                op.Alias.Accept(this);
            }
            op.Argument.Accept(this);
        }

        /// <summary>
        /// Visits the alias, every argument in order, then each OVER expression. Empty lists are
        /// fine, but the lists themselves must be non-null for foreach.
        /// </summary>
        public virtual void Visit(ParsedFunctionCall fc)
        {
            if ((fc.Alias != null))
            {
                fc.Alias.Accept(this);
            }
            foreach (var arg in fc.Arguments)
            {
                arg.Accept(this);
            }
            foreach (var over in fc.OverExpressions)
            {
                over.Accept(this);
            }
        }

        public virtual void Visit(ParsedSelectClause selectClause)
        {
            foreach (ParsedSelectItem column in selectClause.Columns)
            {
                column.Accept(this);
            }
        }

        /// <summary>
        /// First is visited before Second, and both are required.
        /// </summary>
        public virtual void Visit(ParsedSearchComparisonOperator comparisonOperator)
        {
            if ((comparisonOperator.Alias != null))
            {
                comparisonOperator.Alias.Accept(this);
            }
            comparisonOperator.First.Accept(this);
            comparisonOperator.Second.Accept(this);
        }

        public virtual void Visit(ParsedWhereClause whereClause)
        {
            // The WHERE clause holds one condition tree in Statement, which must be non-null.
            whereClause.Statement.Accept(this);
        }

        public virtual void Visit(ParsedNullComparison comp)
        {
            if ((comp.Alias != null))
            {
                comp.Alias.Accept(this);
            }
            comp.Expression.Accept(this);
        }

        public virtual void Visit(ParsedCast cast)
        {
            if ((cast.Alias != null))
            {
                cast.Alias.Accept(this);
            }
            cast.Expression.Accept(this);
        }

        /// <summary>
        /// The condition is visited before its result, and a WHEN clause has no alias handling
        /// here.
        /// </summary>
        public virtual void Visit(ParsedWhenClause whenClause)
        {
            whenClause.IfExpression.Accept(this);
            whenClause.ResultExpression.Accept(this);
        }

        /// <summary>
        /// Simple CASE visits its tested Expression first, then each WHEN clause in order, then the
        /// optional ELSE. The searched form below differs only in having no tested Expression.
        /// </summary>
        public virtual void Visit(ParsedSimpleCase sc)
        {
            if ((sc.Alias != null))
            {
                sc.Alias.Accept(this);
            }
            sc.Expression.Accept(this);
            foreach (ParsedWhenClause wc in sc.WhenClauses)
            {
                wc.Accept(this);
            }
            if ((sc.ElseClause != null))
            {
                sc.ElseClause.Accept(this);
            }
        }

        public virtual void Visit(ParsedSearchedCase sc)
        {
            if ((sc.Alias != null))
            {
                sc.Alias.Accept(this);
            }
            foreach (ParsedWhenClause wc in sc.WhenClauses)
            {
                wc.Accept(this);
            }
            if ((sc.ElseClause != null))
            {
                sc.ElseClause.Accept(this);
            }
        }

        public virtual void Visit(ParsedColumnObject columnObject)
        {
            if ((columnObject.Alias != null))
            {
                columnObject.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedHierarchyObject hierarchyObject)
        {
            if ((hierarchyObject.Alias != null))
            {
                hierarchyObject.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedViewObject viewObject)
        {
            if ((viewObject.Alias != null))
            {
                viewObject.Alias.Accept(this);
            }
        }

        /// <summary>
        /// Levels are visited before the optional BaseHierarchy, and no alias is visited for a
        /// hierarchy statement.
        /// </summary>
        public virtual void Visit(ParsedHierarchyStatement hierarchy)
        {
            foreach (var level in hierarchy.Levels)
            {
                level.Accept(this);
            }
            if ((hierarchy.BaseHierarchy != null))
            {
                hierarchy.BaseHierarchy.Accept(this);
            }
        }

        public virtual void Visit(ParsedSelectionObject selectionObject)
        {
            if ((selectionObject.Alias != null))
            {
                selectionObject.Alias.Accept(this);
            }
        }

        /// <summary>
        /// Aliases are leaves, so every alias.Accept call in this class ends here unless a subclass
        /// overrides this overload.
        /// </summary>
        public virtual void Visit(ParsedAlias alias)
        {
            // No default visiting is done
        }

        /// <summary>
        /// Source columns are visited first, then the pivot and value columns, both of which are
        /// required.
        /// </summary>
        public virtual void Visit(ParsedUnpivotExpression unpivot)
        {
            foreach (var column in unpivot.Columns)
            {
                column.Accept(this);
            }

            unpivot.PivotColumn.Accept(this);
            unpivot.ValueColumn.Accept(this);
        }

        /// <summary>
        /// Each item is a ParsedPostAggregatingExpression, so whether its post-aggregation list is
        /// entered depends on VisitPostAggregationExpressions.
        /// </summary>
        public virtual void Visit(ParsedContinuousPlotExpression continuousPlotExpression)
        {
            foreach (ParsedPostAggregatingExpression expression in continuousPlotExpression.Expressions)
            {
                expression.Accept(this);
            }
        }

        public virtual void Visit(ParsedCategoricalPlotExpression categoricalPlotExpression)
        {
            // HierarchyStatement is enumerated item by item rather than passed to Accept, so only
            // the select items it yields are visited.
            foreach (ParsedSelectItem expression in categoricalPlotExpression.HierarchyStatement)
            {
                expression.Accept(this);
            }
        }

        /// <summary>
        /// Sort specifications are leaves by default, so Visit(ParsedOrderByClause) reaches them
        /// but descends no further.
        /// </summary>
        public virtual void Visit(ParsedSortSpecification sortSpecification)
        {
            // No default visiting is done
        }

        public virtual void Visit(ParsedNullConstant nullConstant)
        {
            if ((nullConstant.Alias != null))
            {
                nullConstant.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedJoinDefinition joinDefinition)
        {
            // Visits the left source, the right source, the optional ON condition, then the alias
            // last. Unlike expression nodes, the table-source and comparison nodes from here on
            // visit their alias after their contents.
            joinDefinition.Left.Accept(this);
            joinDefinition.Right.Accept(this);
            if ((joinDefinition.Condition != null))
            {
                joinDefinition.Condition.Accept(this);
            }
            if ((joinDefinition.Alias != null))
            {
                joinDefinition.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedUnionDefinition unionDefinition)
        {
            unionDefinition.Left.Accept(this);
            unionDefinition.Right.Accept(this);
            // Walks the three lists in lockstep, so RightMatches and Aliases need at least
            // LeftMatches.Count entries. Example: with two matched column pairs the order is
            // left0, right0, alias0, left1, right1, alias1, and then the union's own alias.
            for (var i = 0; i < unionDefinition.LeftMatches.Count; i++)
            {
                unionDefinition.LeftMatches[i].Accept(this);
                unionDefinition.RightMatches[i].Accept(this);
                unionDefinition.Aliases[i].Accept(this);
            }
            if ((unionDefinition.Alias != null))
            {
                unionDefinition.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedInlineTableDefinition inlineTableDefinition)
        {
            // Each column's values are visited before that column's alias. Column aliases are not
            // null-checked, so every column needs one.
            foreach (var column in inlineTableDefinition.Columns)
            {
                foreach (var value in column.Values)
                {
                    value.Accept(this);
                }
                column.Alias.Accept(this);
            }
            if (inlineTableDefinition.Alias != null)
            {
                inlineTableDefinition.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedSubQuery subQuery)
        {
            // The inner select statement is walked fully through Visit(ParsedSelectStatement)
            // before the subquery's own alias.
            subQuery.Query.Accept(this);
            if (subQuery.Alias != null)
            {
                subQuery.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedCreateViewExpression createViewExpression)
        {
            // Only Query is visited.
            createViewExpression.Query.Accept(this);
        }

        public virtual void Visit(ParsedOrderByClause orderByClause)
        {
            foreach (var sortSpec in orderByClause.SortSpecifications)
            {
                sortSpec.Accept(this);
            }
        }

        public virtual void Visit(ParsedScalarSubQuery subQuery)
        {
            subQuery.Query.Accept(this);
            if (subQuery.Alias != null)
            {
                subQuery.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedInComparison inComparison)
        {
            // Left side, then each right-hand value in order, then the alias.
            inComparison.LeftHandSide.Accept(this);
            foreach (var rhs in inComparison.RightHandSide)
            {
                rhs.Accept(this);
            }
            if (inComparison.Alias != null)
            {
                inComparison.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedSelectTupleComparison comparison)
        {
            // Each left tuple element, then the right-hand select statement as a full statement
            // walk, then the alias.
            foreach (var lhs in comparison.Lhs)
            {
                lhs.Accept(this);
            }
            comparison.Rhs.Accept(this);
            if (comparison.Alias != null)
            {
                comparison.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedTuplesComparison comparison)
        {
            // Left tuple items first, then every item of every right-hand tuple row by row. For
            // {a, b} in ({1, 2}, {3, 4}) the order is a, b, 1, 2, 3, 4.
            foreach (var lhs in comparison.Lhs)
            {
                lhs.Accept(this);
            }
            foreach (var rhsList in comparison.Rhs)
            {
                foreach (var rhs in rhsList)
                {
                    rhs.Accept(this);
                }
            }
            if (comparison.Alias != null)
            {
                comparison.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedLowLevelColumnExpression lowLevelExpression)
        {
            if (lowLevelExpression.Alias != null)
            {
                lowLevelExpression.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedPostAggregatingExpression postAggregatingExpression)
        {
            // The inner Expression is optional. PostAggregationExpressions are entered only when
            // the flag is true, and the alias comes last.
            if (postAggregatingExpression.Expression != null)
            {
                postAggregatingExpression.Expression.Accept(this);
            }
            if (VisitPostAggregationExpressions)
            {
                foreach (ParsedSelectItem expression in postAggregatingExpression.PostAggregationExpressions)
                {
                    expression.Accept(this);
                }
            }
            if (postAggregatingExpression.Alias != null)
            {
                postAggregatingExpression.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedColumnNames columnNames)
        {
            if (columnNames.Alias != null)
            {
                columnNames.Alias.Accept(this);
            }
        }

        public virtual void Visit(ParsedSubsets subsets)
        {
            if (subsets.Alias != null)
            {
                subsets.Alias.Accept(this);
            }
        }
    }
}
