using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors {
	/// <summary>
	/// Represents a cursor builder for a <see cref="ParsedExpression"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExpressionCursorBuilder<T> : ExpressionCursorBuilder {
		/// <summary>
		/// Creates a new instance of <see cref="ExpressionCursorBuilder"/>
		/// </summary>
		/// <param name="expression">The expression with no transformations applied</param>
		/// <param name="subQueryParts">Transformations that's part of a subquery, that should be applied for each row returned in the subquery. E.g. max([A]) should find the max for each row, partitioned by A</param>
		/// <param name="expressionOrigin">The origin of the expression, if any</param>
		public ExpressionCursorBuilder(ParsedSelectItem expression,
			ImmutableList<ParsedSelectItem> subQueryParts, ColumnOrigin expressionOrigin)
			: base(expression, subQueryParts, expressionOrigin) {
		}

		/// <summary>
		/// Builds an <see cref="ExpressionCursor{T}"/>
		/// </summary>
		public ExpressionCursor<T> Build() {
			// The builder holds only the parts a cursor needs, so each call to Build returns a
			// new, separate cursor over the same expression, subquery parts and origin.
			return new ExpressionCursor<T>(Expression, SubQueryParts, Origin);
		}
	}
}
