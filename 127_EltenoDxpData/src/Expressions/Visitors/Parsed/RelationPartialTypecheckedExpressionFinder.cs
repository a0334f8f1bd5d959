using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	/// <summary>
	/// Builds two lists with parsed expression text, based on a relation expression. Splits relation into inner and outer parts.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RelationPartialTypecheckedExpressionFinder : TypecheckedSqlAstVisitor
	{
		private readonly List<TypecheckedColumnExpression> thisExpressions;
		private readonly List<TypecheckedColumnExpression> otherExpressions;
		private readonly string otherTableName;

		/// <summary>
		/// Initializes a new instance of the <see cref="RelationPartialTypecheckedExpressionFinder"/> class.
		/// </summary>
		/// <param name="otherTableName">The other table's name.</param>
		/// <param name="thisExpressions">Expressions that are applied to this table.</param>
		/// <param name="otherExpressions">Expressions that are applied to the other table.</param>
		public RelationPartialTypecheckedExpressionFinder(string otherTableName, List<TypecheckedColumnExpression> thisExpressions, List<TypecheckedColumnExpression> otherExpressions) {
			this.otherTableName = otherTableName;
			this.thisExpressions = thisExpressions;
			this.otherExpressions = otherExpressions;
		}

		/// <summary>
		/// Handles binary operators.
		/// </summary>
		/// <param name="binaryOperator"></param>
		public override void Visit(TypecheckedBinaryOperator binaryOperator) {
			// The operator symbol is read from the parsed node. Only AND, compared
			// case-insensitively, is allowed to recurse.
			if (binaryOperator.Parsed.OperatorSymbol.Equals("and", StringComparison.OrdinalIgnoreCase)) {
				binaryOperator.LeftHandSide.Accept(this);
				binaryOperator.RightHandSide.Accept(this);
			} else {
				throw ExceptionHelper.InvalidOperation("Should not occur in a relationexpression");
			}
		}

		/// <summary>
		/// Handles expressions.
		/// </summary>
		/// <param name="searchComparisonOperator"></param>
		public override void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator) {
			// Each equality adds one entry to each list at the same position, and the two lists
			// are filled by the caller in step.
			if (searchComparisonOperator.Parsed.Operator == "=") {
				AllTablesFinder allTables = new AllTablesFinder();
				searchComparisonOperator.First.Accept(allTables);
				TypecheckedColumnExpression thisExpression = searchComparisonOperator.First;
				TypecheckedColumnExpression otherExpression = searchComparisonOperator.Second;
				// The sides are swapped when the first operand refers to the other table, so
				// thisExpressions holds this table's side.
				if (allTables.Tables.Contains(this.otherTableName)) {
					TypecheckedColumnExpression tie = thisExpression;
					thisExpression = otherExpression;
					otherExpression = tie;
				}
				// Typechecked nodes are stored as they are, with no annotation and no printing,
				// unlike the parsed variant.
				this.thisExpressions.Add(thisExpression);
				this.otherExpressions.Add(otherExpression);
			} else {
				throw ExceptionHelper.InvalidOperation("Should not occur in a relationexpression");
			}
		}
	}
}
