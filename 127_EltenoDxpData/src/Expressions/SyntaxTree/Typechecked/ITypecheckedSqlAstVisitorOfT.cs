/*
 * Declares a visitor over the type-checked SQL syntax tree, with one Visit overload per node type
 * and a single result type T shared by all of them. The overload is picked by the node's static
 * type, so a new node type needs an overload here and in every implementation.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// Visitor for the type checked AST
	/// </summary>
	/// <typeparam name="T">The result type of the visitor</typeparam>
	[DoNotUseOutsideAssembly]
	internal interface ITypecheckedSqlAstVisitor<T>
	{
		T Visit(TypecheckedSelectStatement selectStatement);
		T Visit(TypecheckedGroupByClause groupByClause);
		/// <summary>
		/// The constant node is generic in its value type, so this overload takes T2 and one method
		/// covers constants of every value type.
		/// </summary>
		T Visit<T2>(TypecheckedConstant<T2> constant);
		T Visit(TypecheckedFromClause fromClause);
		T Visit(TypecheckedBinaryOperator binaryOperator);
		T Visit(TypecheckedUnaryOperator unaryOperator);
		T Visit(TypecheckedFunctionCall functionCall);
		T Visit(TypecheckedSelectClause selectClause);
		T Visit(TypecheckedSearchComparisonOperator searchComparisonOperator);
		T Visit(TypecheckedWhereClause whereClause);
		T Visit(TypecheckedNullComparison nullComparison);
		T Visit(TypecheckedCast cast);
		T Visit(TypecheckedColumnObject columnObject);
		T Visit(TypecheckedHierarchyObject hierachyObject);
		T Visit(TypecheckedViewObject viewObject);
		T Visit(TypecheckedHierarchyStatement hierarchyStatement);
		T Visit(TypecheckedSelectionObject selectionObject);
		T Visit(TypecheckedAlias alias);
		T Visit(TypecheckedUnpivotExpression unpivotExpression);
		T Visit(TypecheckedContinuousPlotExpression continuousPlotExpression);
		T Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression);
		T Visit(TypeCheckedOrderByClause orderByClause);
		T Visit(TypeCheckedSortSpecification sortSpecification);
		T Visit(TypeCheckedNullConstant nullConstant);
		T Visit(TypeCheckedJoinDefinition joinDefinition);
		T Visit(TypeCheckedUnionDefinition unionDefinition);
		T Visit(TypeCheckedInlineTableDefinition inlineTableDefinition);
		T Visit(TypeCheckedSubQuery subQuery);
		T Visit(TypeCheckedCreateViewExpression createViewExpression);
		T Visit(TypecheckedScalarSubQuery subQuery);
		T Visit(TypecheckedInComparison inComparison);
		/// <summary>
		/// These tuple comparisons reuse the parameter name inComparison, so only the parameter
		/// type tells the overloads apart.
		/// </summary>
		T Visit(TypeCheckedSelectTupleComparison inComparison);
		T Visit(TypeCheckedTuplesComparison inComparison);
		T Visit(TypecheckedLowLevelColumnExpression expression);
		/// <summary>
		/// Visit method used when creating subsets
		/// </summary>
		T Visit(TypecheckedPostAggregatingExpression postAggregatingExpression);

		/// <summary>
		/// Column-name lists and subsets are visited as well and yield a T like any other node.
		/// </summary>
		T Visit(TypeCheckedColumnNames columnNames);
		T Visit(TypeCheckedSubsets subsets);
	}
}
