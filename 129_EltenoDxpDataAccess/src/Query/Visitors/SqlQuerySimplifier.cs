namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	using System.Collections.Generic;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Visitor for simplifying SQL queries, used to perform simple transformations that reduce the
	/// complexity of the SQL expressions. Will reuse instances unmodified expressions to reduce
	/// memory usage.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlQuerySimplifier : CopyVisitor
	{
		private SqlQuerySimplifier()
		{
		}

		/// <summary>
		/// Simplify the query.
		/// </summary>
		/// <param name="query"> The sql query to simplify. </param>
		/// <returns> The simplified sql query. </returns>
		public static SqlQuery Simplify(SqlQuery query)
		{
			SqlQuerySimplifier simplifier = new SqlQuerySimplifier();
			simplifier.Visit(query);
			return (SqlQuery) simplifier.Result;
		}

		/// <inheritdoc />
		public override void Visit(SqlNotExpression notExpression)
		{
			// The inner expression is simplified first, so NOT NOT x collapses even when the inner
			// NOT came from a deeper rewrite.
			var expression = Transform(notExpression.Expression);
			var notType = expression as SqlNotExpression;
			if (notType != null)
			{
				// if we have a nested not -> replace the expression with the inner variant
				Stack.Push(notType.Expression);
				return;
			}

			Stack.Push(SqlQueryFactory.CreateNotExpression(expression, notExpression.ExpectedType));
		}

		/// <inheritdoc />
		public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
		{
			IList<SqlWhenClause> whenClauses = TrySimplifyCaseExpression(sqlSimpleCaseExpression.WhenClauses,
				sqlSimpleCaseExpression.ElseClause);

			if (whenClauses == null)
			{
				// The original node is reused without visiting its children, so nested expressions
				// inside an unsimplified CASE are not simplified.
				Stack.Push(sqlSimpleCaseExpression);
				return;
			}

			Stack.Push(SqlQueryFactory.CreateCaseExpression(sqlSimpleCaseExpression.Condition, whenClauses,
				sqlSimpleCaseExpression.ElseClause, sqlSimpleCaseExpression.ExpectedType));
		}

		/// <inheritdoc />
		public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
		{
			var whenClauses = TrySimplifyCaseExpression(sqlSearchedCaseExpression.WhenClauses,
				sqlSearchedCaseExpression.ElseClause);

			if (whenClauses == null)
			{
				Stack.Push(sqlSearchedCaseExpression);
				return;
			}

			Stack.Push(SqlQueryFactory.CreateCaseExpression(whenClauses, sqlSearchedCaseExpression.ElseClause,
				sqlSearchedCaseExpression.ExpectedType));
		}

		// convert when not x then 0 when x then 1 else 0 -> when x then 1 end
		private static IList<SqlWhenClause> TrySimplifyCaseExpression(
			IList<SqlWhenClause> whenClauses, SqlExpression elseExpression)
		{
			// Only the form with exactly two WHENs and an ELSE is handled, and null means keep the
			// original.
			if (whenClauses.Count != 2 || elseExpression == null)
			{
				// simplify would only work if we just have two when clauses and an else
				// so not covering that case
				return null;
			}

			int resultsPresentWhenIndex;

			SqlWhenClause firstWhen = whenClauses[0];
			SqlWhenClause secondWhen = whenClauses[1];

			SqlExpression condition;
			SqlNotExpression negatedCondition;
			SqlExpression negatedResult;

			// find out which part of the case is negated
			var firstNotCondition = firstWhen.Condition as SqlNotExpression;
			if (firstNotCondition != null)
			{
				if (secondWhen.Condition is SqlNotExpression)
				{
					// both of the parts were negated
					return null;
				}

				condition = secondWhen.Condition;
				negatedCondition = firstNotCondition;
				negatedResult = firstWhen.Result;
				resultsPresentWhenIndex = 1;
			}
			else
			{
				var secondNotCondition = secondWhen.Condition as SqlNotExpression;
				if (secondNotCondition == null)
				{
					// none of the parts were negated
					return null;
				}

				condition = firstWhen.Condition;
				negatedCondition = secondNotCondition;
				negatedResult = secondWhen.Result;
				resultsPresentWhenIndex = 0;
			}

			// check if the predicates of the whens are opposite of each other (i.e. foo = bar and not (foo = bar))
			if (condition.StructuralCompareTo(negatedCondition.Expression) != 0)
			{
				return null;
			}

			// make sure the results of both whens are not equal, if opposite, then either the result of the then part
			// or the else part must also be equal
			if (negatedResult.StructuralCompareTo(elseExpression) == 0)
			{
				// case when x then 1 when not x then 0 else 0
				// or
				// case when cond1 then 0 when not cond1 then 1 else 0 (re-map to x)
				return new List<SqlWhenClause>
				{
					whenClauses[resultsPresentWhenIndex],
				};
			}

			// When the positive branch equals ELSE, only the negated WHEN is kept, and every other
			// case falls through to ELSE.
			if (whenClauses[resultsPresentWhenIndex].Result.StructuralCompareTo(elseExpression) == 0)
			{
				// case when x then 0 when not x then 1 else 1
				// or
				// case when cond1 then 1 when not cond1 then 0 else 1 (re-map to not x)
				return new List<SqlWhenClause>
				{
					whenClauses[resultsPresentWhenIndex == 0 ? 1 : 0],
				};
			}

			return null;
		}
	}
}
