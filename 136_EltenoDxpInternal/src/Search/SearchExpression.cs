using System.Collections.Generic;
using Elteno.Dxp.Internal.Search.SyntaxTree;

namespace Elteno.Dxp.Internal.Search
{
	/// <summary>
	/// A parsed column search expression, or the error that parsing it gave.
	/// </summary>
	internal sealed class SearchExpression
	{
		private readonly IColumnSearchExpression syntaxTree;

		private readonly string errorExpression;

		private readonly string errorMessage;

		private readonly string displayErrorMessage;

		/// <summary>
		/// Creates a valid search expression from its syntax tree.
		/// </summary>
		/// <param name="syntaxTree">The syntax tree the tree parser built.</param>
		/// <param name="optimize">When true, an "or" of exact matches on one property is turned into
		/// one set lookup.</param>
		public SearchExpression(IColumnSearchExpression syntaxTree, bool optimize)
		{
			this.syntaxTree = optimize ? Optimize(syntaxTree) : syntaxTree;
		}

		/// <summary>
		/// Creates an invalid search expression that carries the parse error.
		/// </summary>
		/// <param name="errorExpression">The expression that failed to parse.</param>
		/// <param name="errorMessage">The invariant error message.</param>
		/// <param name="displayErrorMessage">The localized error message for the user.</param>
		public SearchExpression(string errorExpression, string errorMessage, string displayErrorMessage)
		{
			this.errorExpression = errorExpression;
			this.errorMessage = errorMessage;
			this.displayErrorMessage = displayErrorMessage;
		}

		/// <summary>
		/// Gets whether the expression parsed.
		/// </summary>
		public bool IsValid => this.syntaxTree != null;

		/// <summary>
		/// Gets the syntax tree, or null when the expression did not parse.
		/// </summary>
		public IColumnSearchExpression SyntaxTree => this.syntaxTree;

		/// <summary>
		/// Gets the expression that failed to parse.
		/// </summary>
		public string ErrorExpression => this.errorExpression;

		/// <summary>
		/// Gets the invariant error message.
		/// </summary>
		public string ErrorMessage => this.errorMessage;

		/// <summary>
		/// Gets the localized error message for the user.
		/// </summary>
		public string DisplayErrorMessage => this.displayErrorMessage;

		/// <summary>
		/// Tells whether the item matches; an invalid expression matches nothing.
		/// </summary>
		public bool Match<T>(T item, InternalTryGetProperty<T> tryGetProperty)
		{
			return this.syntaxTree != null && this.syntaxTree.Match(item, tryGetProperty);
		}

		private static IColumnSearchExpression Optimize(IColumnSearchExpression expression)
		{
			var comparisons = new List<ColumnSearchComparisonOperator>();
			if (!CollectExactMatchDisjuncts(expression, comparisons) || comparisons.Count < 2)
			{
				return expression;
			}

			string property = comparisons[0].Property;
			bool matchNull = false;
			var values = new List<string>();
			foreach (ColumnSearchComparisonOperator comparison in comparisons)
			{
				if (!string.Equals(comparison.Property, property, System.StringComparison.OrdinalIgnoreCase) || !comparison.IsValidRegex)
				{
					return expression;
				}

				if (comparison.IsValueNull)
				{
					matchNull = true;
				}
				else
				{
					values.Add(comparison.Value);
				}
			}

			return new ColumnSearchOptimizedOrExpression(property, matchNull, values);
		}

		private static bool CollectExactMatchDisjuncts(IColumnSearchExpression expression, List<ColumnSearchComparisonOperator> comparisons)
		{
			if (expression is ColumnSearchBinaryOperation binary)
			{
				return binary.Operator == ColumnSearchBinaryOperationType.Or
					&& CollectExactMatchDisjuncts(binary.First, comparisons)
					&& CollectExactMatchDisjuncts(binary.Second, comparisons);
			}

			if (expression is ColumnSearchComparisonOperator comparison && comparison.Operator == ColumnSearchComparisonOperatorType.ExactMatch)
			{
				comparisons.Add(comparison);
				return true;
			}

			return false;
		}
	}
}
