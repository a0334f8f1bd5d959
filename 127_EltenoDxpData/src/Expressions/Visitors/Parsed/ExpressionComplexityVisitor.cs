/*
 * Scores a parsed expression tree by walking it recursively and summing per-node weights, so
 * larger trees get larger numbers. Most operator and function nodes count 1 plus their children,
 * and leaves such as constants and column references count 1. Container nodes such as clauses,
 * when clauses and select clauses add nothing of their own, only their children's scores. A few
 * nodes use fixed or derived weights instead of recursing. Single sub-nodes are dispatched through
 * Accept, while child sequences go through the private summing helper.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A visitor that tries to determine the complexity of a ParsedSqlAst-expression-tree. The complexity of a tree is defined
	/// as the number of nodes in the tree.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ExpressionComplexityVisitor : IParsedSqlAstVisitor<int>
	{
		/// <summary>
		/// Sums only the clauses that are present, and the statement itself adds nothing, so a
		/// statement with every clause null scores 0.
		/// </summary>
		public int Visit( ParsedSelectStatement selectStatement )
		{
			int count = 0;
			if ( selectStatement.SelectClause != null )
				count += Visit( selectStatement.SelectClause );

			if ( selectStatement.FromClause != null )
				count += Visit( selectStatement.FromClause );

			if ( selectStatement.WhereClause != null )
				count += Visit( selectStatement.WhereClause );

			if ( selectStatement.GroupByClause != null )
				count += Visit( selectStatement.GroupByClause );

			if ( selectStatement.OrderByClause != null )
				count += Visit( selectStatement.OrderByClause );
			return count;
		}

		public int Visit( ParsedGroupByClause groupByClause )
		{
			return Visit( groupByClause.GroupByColumns );
		}

		public int Visit<T2>( ParsedConstant<T2> constant )
		{
			return 1;
		}

		public int Visit( ParsedFromClause fromClause )
		{
			return fromClause.SourceTables.Accept( this ) + Visit( fromClause.UnpivotExpressions );
		}

		public int Visit( ParsedBinaryOperator binaryOperator )
		{
			// Example: a + 1 scores 1 for the operator, 1 for the column and 1 for the constant,
			// giving 3.
			return 1 + ( (ParsedSqlAst) binaryOperator.LeftHandSide ). Accept( this ) + ( (ParsedSqlAst) binaryOperator.RightHandSide ). Accept( this );
		}

		public int Visit( ParsedUnaryOperator unaryOperator )
		{
			return 1 + ( (ParsedSqlAst) unaryOperator.Argument ). Accept( this );
		}

		public int Visit( ParsedFunctionCall functionCall )
		{
			// Counts the call, its arguments and any over expressions; f(a, 'x') with no over
			// expressions scores 1 + 1 + 1 = 3.
			return 1 + Visit( functionCall.Arguments ) + Visit( functionCall.OverExpressions );
		}

		public int Visit( ParsedSelectClause selectClause )
		{
			return Visit( selectClause.Columns );
		}

		public int Visit( ParsedSearchComparisonOperator searchComparisonOperator )
		{
			return 1 + ( (ParsedSqlAst) searchComparisonOperator.First ). Accept( this ) + ( (ParsedSqlAst) searchComparisonOperator.Second ). Accept( this );
		}

		public int Visit( ParsedWhereClause whereClause )
		{
			return whereClause.Statement. Accept( this );
		}

		public int Visit( ParsedNullComparison nullComparison )
		{
			return 1 + ( (ParsedSqlAst) nullComparison.Expression ). Accept( this );
		}

		public int Visit( ParsedCast cast )
		{
			return 1 + ( (ParsedSqlAst) cast.Expression ). Accept( this );
		}

		public int Visit( ParsedWhenClause whenClause )
		{
			// A when clause adds nothing for itself; the enclosing case node supplies the 1.
			return ( (ParsedSqlAst) whenClause.IfExpression ). Accept( this ) + ( (ParsedSqlAst) whenClause.ResultExpression ). Accept( this );
		}

		public int Visit( ParsedSimpleCase simpleCase )
		{
			// The else branch is optional and is scored only when present.
			int count = 1 + ( (ParsedSqlAst) simpleCase.Expression ). Accept( this ) + Visit( simpleCase.WhenClauses );
			if ( simpleCase.ElseClause != null )
				count += ( (ParsedSqlAst) simpleCase.ElseClause ). Accept( this );
			return count;
		}

		public int Visit( ParsedSearchedCase searchedCase )
		{
			int count = 1 + Visit( searchedCase.WhenClauses );
			if ( searchedCase.ElseClause != null )
				count += ( (ParsedSqlAst) searchedCase.ElseClause ). Accept( this );
			return count;
		}

		public int Visit( ParsedColumnObject columnObject )
		{
			return 1;
		}

		public int Visit( ParsedHierarchyObject hierachyObject )
		{
			return 1;
		}

		public int Visit( ParsedViewObject viewObject )
		{
			return 1;
		}

		public int Visit( ParsedHierarchyStatement hierarchyStatement )
		{
			return 1 + Visit( hierarchyStatement.Levels );
		}

		public int Visit( ParsedSelectionObject selectionObject )
		{
			return 1;
		}

		public int Visit( ParsedAlias alias )
		{
			// An alias scores 0, so naming an item never changes its complexity.
			return 0;
		}

		public int Visit( ParsedUnpivotExpression unpivotExpression )
		{
			// An unpivot expression is scored as a flat 2 without visiting its contents.
			return 2;
		}

		public int Visit( ParsedContinuousPlotExpression continuousPlotExpression )
		{
			return Visit( continuousPlotExpression.Expressions );
		}

		public int Visit( ParsedCategoricalPlotExpression categoricalPlotExpression )
		{
			int retVal = 0;
			// Only the hierarchy levels are scored; the plot expression itself adds nothing.
			foreach ( var heirarchyLevel in categoricalPlotExpression.HierarchyStatement )
				retVal += heirarchyLevel.Accept( this );
			return retVal;
		}

		public int Visit( ParsedOrderByClause orderByClause )
		{
			return Visit( orderByClause.SortSpecifications );
		}

		public int Visit( ParsedSortSpecification sortSpecification )
		{
			// A sort specification counts 1 whatever it sorts on, because its contents are not
			// visited.
			return 1;
		}

		public int Visit( ParsedNullConstant nullConstant )
		{
			return 1;
		}

		public int Visit( ParsedJoinDefinition joinDefinition )
		{
			return 1 + joinDefinition.Left. Accept( this ) + joinDefinition.Right. Accept( this );
		}

		public int Visit( ParsedUnionDefinition unionDefinition )
		{
			// Besides both sides, each entry in LeftMatches adds 1.
			return 1 + unionDefinition.Left. Accept( this ) + unionDefinition.Right. Accept( this ) + unionDefinition.LeftMatches.Count;
		}

		public int Visit( ParsedInlineTableDefinition inlineTableDefinition )
		{
			// An inline table is weighed by its column count alone, so three columns score 3, and
			// nothing inside it is visited.
			return inlineTableDefinition.Columns.Count;
		}

		public int Visit( ParsedSubQuery subQuery )
		{
			return 1 + Visit( subQuery.Query );
		}

		public int Visit( ParsedCreateViewExpression createViewExpression )
		{
			return 1 + Visit( createViewExpression.Query );
		}

		public int Visit( ParsedScalarSubQuery subQuery )
		{
			return 1 + Visit( subQuery.Query );
		}

		public int Visit( ParsedInComparison inComparison )
		{
			return 1 + ( (ParsedSqlAst) inComparison.LeftHandSide ). Accept( this ) + Visit( inComparison.RightHandSide );
		}

		public int Visit( ParsedSelectTupleComparison inComparison )
		{
			return 1 + Visit( inComparison.Lhs ) + Visit( inComparison.Rhs );
		}

		public int Visit( ParsedTuplesComparison inComparison )
		{
			// Each right-hand tuple is summed through the sequence helper, so a tuple with no
			// items adds 0.
			int score = 1 + Visit( inComparison.Lhs );
			foreach ( var tuple in inComparison.Rhs )
			{
				score += Visit( tuple );
			}
			return score;
		}

		public int Visit( ParsedLowLevelColumnExpression expression )
		{
			// Low-level text is weighed by length using integer division: 45 characters score 2,
			// and anything under 20 characters scores 0.
			return expression.LowLevelExpression.Length / 20;
		}

		public int Visit( ParsedPostAggregatingExpression postAggregatingExpression )
		{
			// The main expression is optional; without it only the post-aggregation expressions
			// count, and the node itself adds nothing.
			if ( postAggregatingExpression.Expression != null )
			{
				return ( (ParsedSqlAst) postAggregatingExpression.Expression ). Accept( this ) + Visit( postAggregatingExpression.PostAggregationExpressions );
			}
			return Visit( postAggregatingExpression.PostAggregationExpressions );
		}

		public int Visit( ParsedColumnNames columnNames )
		{
			return 1;
		}

		public int Visit( ParsedSubsets subsets )
		{
			return 1;
		}

		/// <summary>
		/// Sums Accept over each element, and an empty sequence gives 0. Every list-valued child
		/// property, such as arguments and when clauses, is scored through this helper.
		/// </summary>
		private int Visit<T>( IEnumerable<T> seq ) where T : ParsedSqlAst
		{
			int retVal = 0;
			foreach ( var elem in seq )
			{
				retVal += elem.Accept( this );
			}

			return retVal;
		}
	}
}
