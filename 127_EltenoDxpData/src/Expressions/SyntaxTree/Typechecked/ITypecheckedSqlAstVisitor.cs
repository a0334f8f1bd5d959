/*
 * Declares a void visitor over type-checked SQL syntax tree nodes, with one Visit overload per
 * node class, covering clauses, operators, objects, subqueries and plot expressions. The methods
 * return nothing, so an implementer keeps whatever it gathers in its own state. The method chosen
 * depends on the static type of the argument. Adding a node class means adding an overload here,
 * which every implementer must then provide.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked {
    /* Query visitors needed to implement a visitor pattern interface needed to
     * modify the ASTNode and thus used to edit the typechecked tree into an
     * evaluation-ready tree.
     */
    [DoNotUseOutsideAssembly]
    internal interface ITypecheckedSqlAstVisitor {
        void Visit(TypecheckedSelectStatement selectStatement);
        void Visit(TypecheckedGroupByClause groupByClause);
        /// <summary>
        /// Generic over the constant's value type, so one method serves constants of every type;
        /// implementations see the value through T.
        /// </summary>
        void Visit<T>(TypecheckedConstant<T> constant);
        void Visit(TypecheckedFromClause fromClause);
        void Visit(TypecheckedBinaryOperator binaryOperator);
        void Visit(TypecheckedUnaryOperator unaryOperator);
        void Visit(TypecheckedFunctionCall functionCall);
        void Visit(TypecheckedSelectClause selectClause);
        void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator);
        void Visit(TypecheckedWhereClause whereClause);
        void Visit(TypecheckedNullComparison nullComparison);
        void Visit(TypecheckedCast cast);
        void Visit(TypecheckedColumnObject column);
        void Visit(TypecheckedHierarchyObject hierachyObject);
        void Visit(TypecheckedViewObject viewObject);
        /// <summary>
        /// Hierarchy statements and hierarchy objects each have their own overload.
        /// </summary>
        void Visit(TypecheckedHierarchyStatement hierarchyStatement);
        void Visit(TypecheckedSelectionObject selectionObject);
        void Visit(TypecheckedAlias alias);
        void Visit(TypecheckedUnpivotExpression unpivotExpression);
        void Visit(TypecheckedContinuousPlotExpression continuousPlotExpression);
        void Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression);
        void Visit(TypeCheckedOrderByClause orderByClause);
        void Visit(TypeCheckedSortSpecification sortSpecification);
        void Visit(TypeCheckedNullConstant nullConstant);
        void Visit(TypeCheckedJoinDefinition joinDefinition);
        void Visit(TypeCheckedUnionDefinition unionDefinition);
        void Visit(TypeCheckedInlineTableDefinition inlineTableDefinition);
        void Visit(TypeCheckedSubQuery subQuery);
        void Visit(TypeCheckedCreateViewExpression createViewExpression);
        /// <summary>
        /// Scalar subqueries get an overload separate from general subqueries.
        /// </summary>
        void Visit(TypecheckedScalarSubQuery subQuery);
        void Visit(TypecheckedInComparison inComparison);
        void Visit(TypeCheckedSelectTupleComparison inComparison);
        void Visit(TypeCheckedTuplesComparison inComparison);
        void Visit(TypecheckedLowLevelColumnExpression expression);
        /// <summary>
        /// Post-aggregating expressions get an overload separate from ordinary operators and
        /// function calls.
        /// </summary>
        void Visit(TypecheckedPostAggregatingExpression postAggregatingExpression);
        /// <see cref="IParsedSelectItemVisitor{T}.Visit(ParsedColumnNames)"/>
        void Visit(TypeCheckedColumnNames columnNames);
        /// <see cref="IParsedSelectItemVisitor{T}.Visit(ParsedSubsets)"/>
        void Visit(TypeCheckedSubsets subsets);
    }
}
