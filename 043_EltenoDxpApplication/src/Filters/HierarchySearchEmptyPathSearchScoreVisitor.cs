/*
 * Walks a column search expression and returns an integer score for an empty path. Each comparison
 * or name leaf scores 0, or 1 under an odd number of enclosing NOT expressions.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Search.Parser;
using Elteno.Dxp.Internal.Search.SyntaxTree;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
	internal class
		HierarchySearchEmptyPathSearchScoreVisitor : IColumnSearchVisitor<int> {
		private readonly bool negated;
		public HierarchySearchEmptyPathSearchScoreVisitor(bool negated) {
			this.negated = negated;
		}
		public int Visit(ColumnSearchBinaryOperation binaryOperator) {
			var firstResult = binaryOperator.First.Accept(this);
			var secondResult = binaryOperator.Second.Accept(this);
			// With leaf scores of 0 or 1, the product acts as AND and (a+1)(b+1)-1 acts as OR;
			// negation swaps the two forms. For example, a negated And of leaves 1 and 1 uses the
			// OR form, (2·2)-1 = 3, so results can exceed 1.
			return binaryOperator.Operator == ColumnSearchBinaryOperationType.And ^ negated ? firstResult * secondResult : (firstResult + 1) * (secondResult + 1) - 1;
		}
		public int Visit(ColumnSearchComparisonOperator comparisonOperator) {
			return negated ? 1 : 0;
		}

		public int Visit(ColumnSearchName name) {
			return negated ? 1 : 0;
		}
		public int Visit(ColumnSearchNotExpression notExpression) {
			var notVisitor = new HierarchySearchEmptyPathSearchScoreVisitor(!negated);
			return notExpression.Expression.Accept(notVisitor);
		}
		public int Visit(ColumnSearchOptimizedOrExpression optimizedOrExpression) {
			throw new InvalidOperationException("Path search not supported for optimized search expressions");
		}
	}
}
