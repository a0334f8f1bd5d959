using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	/// <summary>
	/// Builds two lists with parsed expression text, based on a relation expression. Splits relation into inner and outer parts.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RelationPartialExpressionFinder : ParsedSqlAstVisitor
	{
		private readonly List<string> thisExpressions;
		private readonly List<string> otherExpressions;
		private readonly bool addCacheAnnotations;
		private readonly string otherTableName;

		/// <summary>
		/// Initializes a new instance of the <see cref="RelationPartialExpressionFinder"/> class.
		/// </summary>
		/// <param name="otherTableName">The other table's name.</param>
		/// <param name="thisExpressions">Expressions that are applied to this table.</param>
		/// <param name="otherExpressions">Expressions that are applied to the other table.</param>
		/// <param name="addCacheAnnotations">If cache annotations should be added or not. Should be true for row lookups relations.</param>
		public RelationPartialExpressionFinder(string otherTableName, List<string> thisExpressions, List<string> otherExpressions, bool addCacheAnnotations) {
			this.otherTableName = otherTableName;
			this.thisExpressions = thisExpressions;
			this.otherExpressions = otherExpressions;
			this.addCacheAnnotations = addCacheAnnotations;
		}

		/// <summary>
		/// Handles binary operators.
		/// </summary>
		/// <param name="binaryOperator"></param>
		public override void Visit(ParsedBinaryOperator binaryOperator) {
			// Only AND chains are allowed. Any other binary operator, such as OR, makes the
			// relation expression invalid.
			if (binaryOperator.OperatorSymbol.Equals("and", StringComparison.OrdinalIgnoreCase)) {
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
		public override void Visit(ParsedSearchComparisonOperator searchComparisonOperator) {
			// Only equality comparisons are accepted. Each one adds exactly one entry to both
			// lists, so the two lists stay aligned by index.
			if (searchComparisonOperator.Operator == "=") {
				AllTablesFinder allTables = new AllTablesFinder();
				searchComparisonOperator.First.Accept(allTables);
				ParsedSelectItem thisExpression = searchComparisonOperator.First;
				ParsedSelectItem otherExpression = searchComparisonOperator.Second;
				// Sides are swapped when the first operand refers to the other table, so that
				// thisExpressions always holds this table's side. If both sides refer to the other
				// table, it is still a single swap.
				if (allTables.Tables.Contains(this.otherTableName)) {
					ParsedSelectItem tie = thisExpression;
					thisExpression = otherExpression;
					otherExpression = tie;
				}
				// The annotations are applied to each side with a fresh visitor, after the swap,
				// so that each list gets the annotated form of its own side.
				if (this.addCacheAnnotations) {
					AddCacheAnnotationVisitor prev = new AddCacheAnnotationVisitor();
					thisExpression.Accept(prev);
					thisExpression = (ParsedSelectItem)prev.Result;
					prev = new AddCacheAnnotationVisitor();
					otherExpression.Accept(prev);
					otherExpression = (ParsedSelectItem)prev.Result;
				}
				// The expressions are stored as pretty-printed text, not as nodes.
				this.thisExpressions.Add(thisExpression.PrettyPrint());
				this.otherExpressions.Add(otherExpression.PrettyPrint());
			} else {
				throw ExceptionHelper.InvalidOperation("Should not occur in a relationexpression");
			}
		}
	}
}
