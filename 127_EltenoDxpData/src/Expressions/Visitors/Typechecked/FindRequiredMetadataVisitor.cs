using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Visitor that checks which ITDF properties a query needs in order to evaluate the resulting query.
    ///
    /// The result is available in ReferencesNeedingPropertiesCallback.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class FindRequiredMetadataVisitor : ITypecheckedSqlAstVisitor
    {
        private readonly bool parentUsesPropertiesCallback;
        private readonly CxxSession session;
        private readonly HashSet<string> referencesNeedingPropertiesCallbacks;

        // Implementing with visitor pattern since we need the parent nodes to query the child elements.
        //      Also important to note that all public methods are part of the ITypecheckedSqlAstVisitor interface.

        /// <summary>
        /// Visits the full query and identifies which ITDF properties a query needs in order to evaluate the query.
        /// </summary>
        public FindRequiredMetadataVisitor(CxxSession session)
            : this(session, false, new HashSet<string>())
        {
        }

        /// <summary>
        /// A flag and set are passed in so that child and subquery visitors can share the parent's
        /// result set instead of creating their own.
        /// </summary>
        private FindRequiredMetadataVisitor(CxxSession session, bool parentUsesPropertiesCallback, HashSet<string> references)
        {
            this.parentUsesPropertiesCallback = parentUsesPropertiesCallback;
            this.session = session;
            referencesNeedingPropertiesCallbacks = references;
        }

        /// <summary> The property references which are needed as input to computations. </summary>
        public HashSet<string> ReferencesNeedingPropertiesCallback
        {
            // The same set instance is returned that nested visitors add to. Read it after the
            // visit has finished.
            get { return referencesNeedingPropertiesCallbacks; }
        }

        /// <summary> Visitor method for select statements. </summary>
        public void Visit(TypecheckedSelectStatement selectStatement)
        {
            VisitSelectStatement(selectStatement);
        }

        /// <summary> Visitor method for groupby clauses. </summary>
        public void Visit(TypecheckedGroupByClause groupByClause)
        {
            // GROUP BY columns reset the flag to false. Only operators inside them can mark their
            // own column references.
            VisitChildren(groupByClause.GroupByColumns, false);
        }

        /// <summary> Visitor method for constants. </summary>
        public void Visit<T>(TypecheckedConstant<T> constant)
        {
            // Nothing
        }

        /// <summary> Visitor method for from clauses. </summary>
        public void Visit(TypecheckedFromClause fromClause)
        {
            fromClause.TableDefinition.Accept(this);
            foreach (TypecheckedUnpivotExpression expression in fromClause.UnpivotExpressions)
            {
                expression.Accept(this);
            }
        }

        /// <summary> Visitor method for binary operators. </summary>
        public void Visit(TypecheckedBinaryOperator binaryOperator)
        {
            // Even though childrens properties callbacks needed depends on the child node, for simplicity we always keep them all or none.
            bool operatorNeedsProperties = binaryOperator.ImplementationMethod.NeedsPropertiesCallback(session);
            // Both operands get the same flag even if only one of them actually needs properties.
            // This may record more columns than strictly required, but never fewer for this
            // operator.
            VisitChild(binaryOperator.LeftHandSide, operatorNeedsProperties);
            VisitChild(binaryOperator.RightHandSide, operatorNeedsProperties);
        }

        /// <summary> Visitor method for unary operators. </summary>
        public void Visit(TypecheckedUnaryOperator unaryOperator)
        {
            // Even though the argument properties callbacks needed depends on the child node, for simplicity we always keep them all or none.
            bool operatorNeedsProperties = unaryOperator.ImplementationMethod.NeedsPropertiesCallback(session);
            VisitChild(unaryOperator.Argument, operatorNeedsProperties);
        }

        /// <summary> Visitor method for function calls. </summary>
        public void Visit(TypecheckedFunctionCall functionCall)
        {
            // NavigationMethods ignore the "needsPropertiesCallback" flag, to avoid circular references.
            bool functionCallNeedsProperties = functionCall.ImplementationMethod.NeedsPropertiesCallback(session) && functionCall.ImplementationMethod.MethodCategory != DataMethodCategory.NavigationMethod;
            VisitChildren(functionCall.Arguments, functionCallNeedsProperties);
            // OVER expressions are always visited with the flag false. The function's need for
            // properties applies to its arguments only.
            VisitChildren(functionCall.OverExpressions, false);
        }

        /// <summary> Visitor method for select clauses. </summary>
        public void Visit(TypecheckedSelectClause selectClause)
        {
            // Select clauses are reached only through VisitSelectClause, which applies the
            // per-column alias check. Reaching this method means some node called Accept on a
            // select clause directly.
            throw ExceptionHelper.InvalidOperation("The select clause visit method should never be called");
        }

        /// <summary> Visitor method for search are comparisons. </summary>
        public void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
        {
            bool operatorNeedsProperties = searchComparisonOperator.ImplementationMethod.NeedsPropertiesCallback(session);
            VisitChild(searchComparisonOperator.First, operatorNeedsProperties);
            VisitChild(searchComparisonOperator.Second, operatorNeedsProperties);
        }

        /// <summary> Visitor method for where clauses. </summary>
        public void Visit(TypecheckedWhereClause whereClause)
        {
            whereClause.Statement.Accept(this);
        }

        /// <summary> Visitor method for null comparisons. </summary>
        public void Visit(TypecheckedNullComparison nullComparison)
        {
            // Even though the expression properties callbacks needed depends on the node, for simplicity we always keep them all or none.
            bool nullNeedsProperties = nullComparison.ImplementationMethod.NeedsPropertiesCallback(session);
            VisitChild(nullComparison.Expression, nullNeedsProperties);
        }

        /// <summary> Visitor method for casts. </summary>
        public void Visit(TypecheckedCast cast)
        {
            cast.Expression.Accept(this);
        }

        /// <summary> Visitor method for column objects. </summary>
        public void Visit(TypecheckedColumnObject column)
        {
            // A column is recorded only when the nearest enclosing operator, function or
            // comparison reported that it needs properties. Nodes that visit children with "this"
            // (cast, where, joins, in-comparisons and others) pass the current flag down
            // unchanged.
            if (parentUsesPropertiesCallback)
            {
                // Only the bare column name is stored, without its qualifier. The set is a
                // HashSet, so a column referenced several times is added once.
                referencesNeedingPropertiesCallbacks.Add(column.Parsed.QualifiedColumnName.Name);
            }
        }

        /// <summary> Visitor method for hierarchy objects. </summary>
        public void Visit(TypecheckedHierarchyObject hierarchyObject)
        {
            // Nothing
        }

        /// <summary> Visitor method for view objects. </summary>
        public void Visit(TypecheckedViewObject viewObject)
        {
            // Nothing
        }

        /// <summary> Visitor method for hierarchy statements. </summary>
        public void Visit(TypecheckedHierarchyStatement hierarchyStatement)
        {
            foreach (TypecheckedColumnExpression expression in hierarchyStatement.Levels)
            {
                expression.Accept(this);
            }

            // A hierarchy may have no base hierarchy. The levels are always visited; the base only
            // when present.
            if (hierarchyStatement.BaseHierarchy != null)
            {
                hierarchyStatement.BaseHierarchy.Accept(this);
            }
        }

        /// <summary> Visitor method for selection objects. </summary>
        public void Visit(TypecheckedSelectionObject selectionObject)
        {
            // Nothing
        }

        /// <summary> Visitor method for aliases. </summary>
        public void Visit(TypecheckedAlias alias)
        {
            // Nothing
        }

        /// <summary> Visitor method for unpivot expressions. </summary>
        public void Visit(TypecheckedUnpivotExpression unpivotExpression)
        {
            foreach (TypecheckedColumnObject columnObject in unpivotExpression.Columns)
            {
                columnObject.Accept(this);
            }
            unpivotExpression.PivotColumn.Accept(this);
            unpivotExpression.ValueColumn.Accept(this);
        }

        /// <summary> Visitor method for continuous plot expressions. </summary>
        public void Visit(TypecheckedContinuousPlotExpression continuousPlotExpression)
        {
            foreach (TypecheckedPostAggregatingExpression expression in continuousPlotExpression.Expressions)
            {
                expression.Accept(this);
            }
        }

        /// <summary> Visitor method for categorical plot expressions. </summary>
        public void Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression)
        {
            foreach (TypecheckedColumnExpression hierarchy in categoricalPlotExpression.HierarchyStatement)
            {
                hierarchy.Accept(this);
            }
        }

        /// <summary> Visitor method for typechecked column names. </summary>
        public void Visit(TypeCheckedColumnNames columnNames)
        {
            // Column name lists are expected to have been expanded before this visitor runs.
            // Meeting one here is treated as an invalid state rather than being skipped.
            throw ExceptionHelper.InvalidOperation("Column names should've been replaced by now");
        }

        /// <summary> Visitor method for typechecked sutsets. </summary>
        public void Visit(TypeCheckedSubsets subsets)
        {
            // Subsets are likewise expected to be replaced earlier, so they are rejected rather
            // than ignored.
            throw ExceptionHelper.InvalidOperation("Subsets should've been replaced by now");
        }

        /// <summary> Visitor method for typechecked sort specifications. </summary>
        public void Visit(TypeCheckedSortSpecification sortSpecification)
        {
            // Nothing at the moment
        }

        /// <summary> Visitor method for typechecked null constants. </summary>
        public void Visit(TypeCheckedNullConstant nullConstant)
        {
            // Nothing
        }

        /// <summary> Visitor method for order by clauses. </summary>
        public void Visit(TypeCheckedOrderByClause orderByClause)
        {
            foreach (TypeCheckedSortSpecification specification in orderByClause.SortSpecifications)
            {
                specification.Accept(this);
            }
        }

        /// <summary> Visitor method for typechecked join definitions. </summary>
        public void Visit(TypeCheckedJoinDefinition joinDefinition)
        {
            joinDefinition.Left.Accept(this);
            joinDefinition.Right.Accept(this);
            // A join may have no condition. In that case only the two table definitions are
            // visited.
            if (joinDefinition.Condition != null)
            {
                joinDefinition.Condition.Accept(this);
            }
        }

        /// <summary> Visitor method for typechecked union definitions. </summary>
        public void Visit(TypeCheckedUnionDefinition unionDefinition)
        {
            unionDefinition.Left.Accept(this);
            unionDefinition.Right.Accept(this);
            // LeftMatches and RightMatches are indexed together. RightMatches must have at least
            // as many entries as LeftMatches, or the indexing throws.
            for (int i = 0; i < unionDefinition.LeftMatches.Count; i++)
            {
                unionDefinition.LeftMatches[i].Accept(this);
                unionDefinition.RightMatches[i].Accept(this);
            }
        }

        /// <summary> Visitor method for typechecked inline table definitions. </summary>
        public void Visit(TypeCheckedInlineTableDefinition inlineTableDefinition)
        {
            // Nothing
        }

        /// <summary> Visitor method for typechecked subqueries. </summary>
        public void Visit(TypeCheckedSubQuery subQuery)
        {
            // The subquery starts with the flag false, so an outer operator needing properties
            // does not mark the subquery's columns directly. They are shared through the same set,
            // which lets the subquery's select clause see names the outer query already recorded.
            FindRequiredMetadataVisitor visitor = new FindRequiredMetadataVisitor(session, false, referencesNeedingPropertiesCallbacks);
            // This calls VisitSelectStatement directly rather than Accept. That bypasses the
            // public select statement entry and reuses the same traversal with the fresh flag.
            visitor.VisitSelectStatement(subQuery.Query);
        }

        /// <summary> Visitor method for typechecked create views expressions. </summary>
        public void Visit(TypeCheckedCreateViewExpression createViewExpression)
        {
            createViewExpression.Query.Accept(this);
        }

        /// <summary> Visitor method for typechecked scalar subqueries. </summary>
        public void Visit(TypecheckedScalarSubQuery subQuery)
        {
            subQuery.Query.Accept(this);
        }

        /// <summary> Visitor method for typechecked in-comparisons. </summary>
        public void Visit(TypecheckedInComparison inComparison)
        {
            inComparison.LeftHandSide.Accept(this);
            foreach (TypecheckedColumnExpression expression in inComparison.RightHandSide)
            {
                expression.Accept(this);
            }
        }

        /// <summary> Visitor method for typechecked group-in-subquery-comparisons. </summary>
        public void Visit(TypeCheckedSelectTupleComparison inComparison)
        {
            foreach (TypecheckedColumnExpression expression in inComparison.Lhs)
            {
                expression.Accept(this);
            }
            inComparison.Rhs.Accept(this);
        }

        /// <summary> Visitor method for typechecked group-in-values-comparisons. </summary>
        public void Visit(TypeCheckedTuplesComparison inComparison)
        {
            foreach (TypecheckedColumnExpression expression in inComparison.Lhs)
            {
                expression.Accept(this);
            }
            foreach (ImmutableList<TypecheckedColumnExpression> tuple in inComparison.Rhs)
            {
                foreach (TypecheckedColumnExpression expression in tuple)
                {
                    expression.Accept(this);
                }
            }
        }

        /// <summary> Visitor method for typechecked low level column expressions. </summary>
        public void Visit(TypecheckedLowLevelColumnExpression expression)
        {
            // Nothing to do
        }

        /// <summary>
        /// Post-aggregating expressions are not supported on their own. Continuous plot expressions
        /// call Accept on each of them, so visiting one of those reaches this throw.
        /// </summary>
        public void Visit(TypecheckedPostAggregatingExpression postAggregatingExpression)
        {
            throw new NotSupportedException();
        }

        private void VisitSelectStatement(TypecheckedSelectStatement selectStatement)
        {
            // The select clause is visited before GROUP BY, WHERE, ORDER BY and FROM. So when the
            // select columns are checked, only alias names already added by an enclosing query or
            // earlier work are in the set.
            VisitSelectClause(selectStatement.Select);
            if (selectStatement.GroupBy != null)
            {
                Visit(selectStatement.GroupBy);
            }
            if (selectStatement.Where != null)
            {
                Visit(selectStatement.Where);
            }
            if (selectStatement.OrderBy != null)
            {
                Visit(selectStatement.OrderBy);
            }
            if (selectStatement.From != null)
            {
                Visit(selectStatement.From);
            }
        }

        /// <summary>
        /// Each select column is checked against the shared set as it is visited, so the order of
        /// columns matters. A column whose alias was added by an earlier column is marked
        /// correctly. A column whose alias only gets referenced by a later column in the same
        /// clause is not marked by this single pass.
        /// </summary>
        private void VisitSelectClause(TypecheckedSelectClause selectClause)
        {
            // Setup properties callback mode from parent node (for the parent node to communicate with its childen).
            foreach (TypecheckedColumnExpression child in selectClause.Columns)
            {
                // If the alias of the expression is referenced by another expression that needs properties, its own references need them too.
                bool aliasIsReferencedInOtherExpression = child.Alias != null && referencesNeedingPropertiesCallbacks.Contains(child.Alias.Parsed.Name);
                VisitChild(child, aliasIsReferencedInOtherExpression);
            }
        }

        /// <summary> Add if a column reference is necessary for the visited child. </summary>
        /// <param name="child"> Item to visit. </param>
        /// <param name="parentUsesProperties"> True if this expression needs the properties callback </param>
        private void VisitChild<T>(T child, bool parentUsesProperties)
            where T : TypecheckedColumnExpression
        {
            // Operands such as a binary operator's sides may be null. A null child is skipped
            // rather than visited.
            if (child == null)
            {
                return;
            }
            // Each child gets its own visitor carrying the flag computed by the parent node. The
            // set is shared, not copied, so every nested visitor adds to the same result. The flag
            // does not leak upward or to siblings.
            FindRequiredMetadataVisitor visitor = new FindRequiredMetadataVisitor(session, parentUsesProperties, referencesNeedingPropertiesCallbacks);
            child.Accept(visitor);
        }

        private void VisitChildren<T>(IEnumerable<T> children, bool parentUsesProperties)
            where T : TypecheckedColumnExpression
        {
            foreach (T child in children)
            {
                VisitChild(child, parentUsesProperties);
            }
        }
    }
}
