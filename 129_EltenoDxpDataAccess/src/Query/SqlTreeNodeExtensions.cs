using Elteno.Dxp.Internal;
using System;
using System.Linq;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Provides extension methods for SQL query tree nodes.
	/// </summary>
	[DataAccessApi]
	public static class SqlTreeNodeExtensions
	{
		/// <summary>
		/// Tests exact match between the tree structures.
		/// </summary>
		/// <param name="left">node to compare</param>
		/// <param name="right">other node to compare</param>
		/// <returns>true if both node structures are equal, false otherwise</returns>
		public static bool StructurallyEquals(this SqlTreeNode left, SqlTreeNode right)
		{
			// Short-circuit handling of reference equality, nulls
			if (left == null)
			{
				// Two null nodes count as structurally equal; a null node never equals a non-null
				// one.
				return right == null;
			}
			// Past this point both sides are non-null, so the structural comparison below never
			// gets a null argument.
			if (right == null)
			{
				return false;
			}

			// Compare structure
			return left.StructuralCompareTo(right) == 0;
		}

		/// <summary>
		/// Determines whether this expression is a conjunction (SQL AND expression).
		/// </summary>
		/// <param name="expression">expression to inspect</param>
		/// <returns>true if this is a conjunction; otherwise false</returns>
		public static bool IsAnd(this SqlExpression expression)
		{
			// Matching is by operator name only, ignoring case, so "and" and "AND" both qualify.
			return expression.AsAnd() != null;
		}

		/// <summary>
		/// Determines whether this expression is a disjunction (SQL OR expression).
		/// </summary>
		/// <param name="expression">expression to inspect</param>
		/// <returns>true if this is a disjunction; otherwise false</returns>
		public static bool IsOr(this SqlExpression expression)
		{
			return expression.AsOr() != null;
		}

		/// <summary>
		/// If this expression is a conjunction (SQL AND expression) expression, returns a <see cref="SqlBinaryExpression"/>. Otherwise, returns null.
		/// </summary>
		/// <param name="expression">expression to test</param>
		/// <returns>null if this is not a conjunction (AND); otherwise the corresponding <see cref="SqlBinaryExpression"/></returns>
		public static SqlBinaryExpression AsAnd(this SqlExpression expression)
		{
			return expression.AsBinaryExpression("AND");
		}

		/// <summary>
		/// If this expression is a disjunction (SQL OR expression), returns a <see cref="SqlBinaryExpression"/>. Otherwise, returns null.
		/// </summary>
		/// <param name="expression">expression to test</param>
		/// <returns>null if this is not a disjunction (OR); otherwise the corresponding <see cref="SqlBinaryExpression"/></returns>
		public static SqlBinaryExpression AsOr(this SqlExpression expression)
		{
			return expression.AsBinaryExpression("OR");
		}

		/// <summary>
		/// Returns the given expression as a <see cref="SqlBinaryExpression"/> if its operator equals the given
		/// operator name (case insensitive). Relational, conjunctive and disjunctive expressions are supported.
		/// </summary>
		/// <param name="expression">expression to inspect</param>
		/// <param name="operatorName">legal values are &lt; &lt;= &gt; &gt;= = &lt;&gt; AND OR</param>
		/// <returns>null if this is not a binary expression with the given operator; otherwise a <see cref="SqlBinaryExpression"/> with an operator that is equal to the given operatorName</returns>
		public static SqlBinaryExpression AsBinaryExpression(this SqlExpression expression, String operatorName)
		{
			// The operator name is the receiver of Equals, so a null operatorName throws instead
			// of returning null. A null expression fails the type test and yields null.
			if (expression is SqlBinaryExpression sqlBinaryExpression &&
				operatorName.Equals(sqlBinaryExpression.OperatorName, StringComparison.OrdinalIgnoreCase))
			{
				return sqlBinaryExpression;
			}

			return null;
		}

		/// <summary>
		/// Determines if the given expression is a function call with the given function name. For the purpose of this
		/// test, function names are for all practical purposes case insensitive.
		/// </summary>
		/// <param name="expression">expression to inspect</param>
		/// <param name="functionName">case insensitive function name to test for</param>
		/// <returns>whether the expression represents a call to the given function or not</returns>
		public static bool IsFunctionCall(this SqlExpression expression, String functionName)
		{
			return expression.AsFunctionCall(functionName) != null;
		}

		/// <summary>
		/// Returns the given expression as a <see cref="SqlFunctionCall"/> if the given expression represents a call to
		/// the given function. For the purpose of this test, function names are for all practical purposes case insensitive.
		/// </summary>
		/// <param name="expression">expression to inspect</param>
		/// <param name="functionName">case insensitive function name to test for</param>
		/// <returns>null if this is not a function call to the given function; otherwise a <see cref="SqlFunctionCall"/> instance</returns>
		public static SqlFunctionCall AsFunctionCall(this SqlExpression expression, String functionName)
		{
			// A null expression or one that is not a function call yields null without checking
			// the name.
			if (expression is SqlFunctionCall sqlFunction &&
				sqlFunction.IsFunction(functionName))
			{
				return sqlFunction;
			}

			return null;
		}

		/// <summary>
		/// Determines if the given function call represents a call to the given function. For the purpose of this test,
		/// function names are for all practical purposes case insensitive.
		/// </summary>
		/// <param name="functionCall">expression to inspect</param>
		/// <param name="functionName">case insensitive function name to test for</param>
		/// <returns>whether the function call represents a call to the given function or not</returns>
		public static Boolean IsFunction(this SqlFunctionCall functionCall, String functionName)
		{
			// Comparison is ordinal and ignores case. A null functionName throws, while a null
			// Name on the call just gives false.
			return functionName.Equals(functionCall.Name, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Recursively analyzes the tree for grouping (<c>GROUP BY</c>) applied to columns in the from <paramref name="query"/>,
		/// not including the <c>GROUP BY</c> operations of <paramref name="query"/> subqueries.
		/// </summary>
		/// <param name="query">the query to inspect.</param>
		/// <returns>Boolean indicating if grouping is occurring in the <paramref name="query"/>.</returns>
		public static Boolean IsGrouping(this SqlQuery query)
		{
			// A fresh finder for each call, so a result never carries over from an earlier query.
			GroupByFinder groupByFinder = new GroupByFinder();
			query.Accept(groupByFinder);
			return groupByFinder.FoundGroupBy;
		}

		/// <summary>
		/// Walks the query tree and records whether any GROUP BY clause is reached outside
		/// subqueries.
		/// </summary>
		private class GroupByFinder : SqlQueryWalker
		{
			/// <summary>
			/// Gets whether there exists or not a grouping operation (<c>FoundGroupBy</c>) in the expression tree.
			/// </summary>
			/// <returns><see langword="true"/> if a grouping operation was found, otherwise <see langword="false"/>.</returns>
			public bool FoundGroupBy { get; private set; }

			/// <summary>
			/// The override does not call the base walk, so nothing inside a subquery is visited
			/// and an inner GROUP BY never sets the flag.
			/// </summary>
			public override void Visit(SqlSubquery selectSubquery)
			{
				// Skip over subqueries (don't want GROUP BY of subqueries)
			}

			public override void Visit(SqlGroupByClause groupByClause)
			{
				// The flag is only ever set, never cleared, so one GROUP BY anywhere in the outer
				// query is enough.
				FoundGroupBy = true;
			}
		}
	}
}
