using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Transformations;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;
using Resources = Elteno.Dxp.Data.Access.Adapters.DraraNorLdm.Resources;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	[DoNotUseOutsideAssembly]
	internal sealed class DraraNorLdmWhenClauseExtractor : CopyVisitor
	{
		/// <summary>
		/// Stands in for each extracted when clause so the surrounding AND keeps its shape;
		/// constant folding later removes it, and a lone true drops the where clause.
		/// </summary>
		private static readonly SqlConstantValue TrueConstant = SqlQueryFactory.CreateTruthValue(true, DataValueType.Bool);

		/// <summary>
		/// Depth counter of enclosing nodes (OR, NOT, CASE, CAST, function calls, IN, null tests)
		/// where a when clause cannot be lifted out without changing the meaning.
		/// </summary>
		private int insideDisallowed;
		/// <summary>
		/// Depth of enclosing AND nodes; a when_between directly under an AND is taken by the AND
		/// visit, so the function visit must not take it again.
		/// </summary>
		private int insideAnd;
		private readonly List<SqlBetweenExpression> whenClauses = new List<SqlBetweenExpression>();
		/// <summary>
		/// Formatted text of each kept clause, so the same clause written twice is kept only once.
		/// </summary>
		private readonly HashSet<string> formattedWhenClauses = new HashSet<string>();
		private readonly SqlQueryFormatter formatter = new SqlQueryFormatter();
		/// <summary>
		/// Cleared by AddWhenClause when a clause sits under a disallowed node; checked after the
		/// walk instead of throwing inside the visitor.
		/// </summary>
		private bool valid = true;

		// Private to prevent direct access from outside.
		private DraraNorLdmWhenClauseExtractor()
		{
		}

		/// <summary>
		/// Checks whether the given expression is a valid expression for the DraraNor LDM data adapter.
		/// </summary>
		/// <param name="expression">The expression to check.</param>
		/// <param name="errorMessage">The error message (null if valid).</param>
		/// <returns><see langword="true"/> if valid, otherwise <see langword="false"/>.</returns>
		public static bool IsValidExpression(SqlExpression expression, out string errorMessage)
		{
			// Reuses the extraction and treats any DataAdapterException it throws as the reason
			// the expression is invalid; the outputs are discarded.
			try
			{
				SqlWhereClause newWhereClause;
				SqlBetweenExpression whenClause;
				ExtractWhenClause(SqlQueryFactory.CreateWhereClause(expression), out newWhereClause, out whenClause);
				errorMessage = null;
				return true;
			}
			catch (DataAdapterException ex)
			{
				errorMessage = ex.Error.GetShortDisplayMessage();
				return false;
			}
		}

		/// <summary>
		/// Splits a where clause into the remaining filter and one combined when_between range.
		/// Both outputs are null for a null input; the remaining filter is also null when nothing
		/// but true is left. Throws if a when clause is in an untranslatable place or clauses use
		/// different columns.
		/// </summary>
		public static void ExtractWhenClause(SqlWhereClause whereClause, out SqlWhereClause newWhereClause, out SqlBetweenExpression whenClause)
		{
			if (whereClause == null)
			{
				newWhereClause = null;
				whenClause = null;
				return;
			}

			// Extract SN() expressions.
			newWhereClause = SnWhenClauseExtractor.Execute(whereClause);

			// Simplify the where clause to make it easier to identify the when clause.
			newWhereClause = BooleanExpressionSimplifier.Execute(newWhereClause);

			// The order matters: SN() contents are lifted first and the tree simplified, so when
			// clauses appear as plain AND operands the visitor can find.
			var whenClauseVisitor = new DraraNorLdmWhenClauseExtractor();
			newWhereClause.Accept(whenClauseVisitor);
			if (!whenClauseVisitor.valid)
			{
				throw DataAdapterMethodError
					.CreateMarkingTranslationError(Resources.WhenClauseMarkingIssue)
					.Exception();
			}

			// The merge runs only after the validity check, so a rejected placement reports the
			// marking error rather than a column mismatch.
			whenClause = CombineWhenClauses(whenClauseVisitor.whenClauses);
			newWhereClause = (SqlWhereClause)whenClauseVisitor.Result;

			if (newWhereClause != null)
			{
				// Make sure that we don't have constants in the expression.
				newWhereClause = ConstantFoldingAndPropagation.Execute(newWhereClause);

				// If the result is nothing but the "true" constant then just remove that node.
				var value = newWhereClause.Expression as SqlTruthValue;
				if (value != null && value.Value == true)
				{
					newWhereClause = null;
				}
			}
		}

		/// <summary>
		/// Merges several ranges on one expression into their intersection. For example, between t1
		/// and t2 plus between t3 and t4 gives between max(t1, t3) and min(t2, t4). Bounds that
		/// compare equal structurally are listed once.
		/// </summary>
		private static SqlBetweenExpression CombineWhenClauses(IReadOnlyCollection<SqlBetweenExpression> whenClauses)
		{
			// If we have 0 or 1 when clauses then we don't have to do anything.
			if (whenClauses.Count <= 1)
			{
				// Returns null for an empty list.
				return whenClauses.SingleOrDefault();
			}

			// If we have more than one when cluase then we need to do some extra checking here.

			// The bounds are simple strings that has no algebra in them.
			SqlExpression usedExpression = null;

			// The lower bound is the first time value that goes into the max function.
			var lowerBoundTimes = new List<SqlExpression>();

			// The upper bound is the last time value that goes into the min function.
			var upperBoundTimes = new List<SqlExpression>();

			// We calculate max / min for all the supplied time clauses.
			foreach (var clause in whenClauses)
			{
				// It's only a problem if the expression is not the very same expression.
				if (usedExpression != null && usedExpression.StructuralCompareTo(clause.Expression) != 0)
				{
					// Only one time expression is supported; clauses on different columns cannot
					// be merged into one range.
					throw DataAdapterMethodError
						.CreateMarkingTranslationError(Resources.WhenClauseMultipleColumnsNotSupported)
						.Exception();
				}

				usedExpression = clause.Expression;

				if (lowerBoundTimes.All(e => e.StructuralCompareTo(clause.LowerBound) != 0))
				{
					lowerBoundTimes.Add(clause.LowerBound);
				}

				if (upperBoundTimes.All(e => e.StructuralCompareTo(clause.UpperBound) != 0))
				{
					upperBoundTimes.Add(clause.UpperBound);
				}
			}

			// If all clauses have the same time values then we don't have to wrap the values in min/max.
			var lowerBoundTime = lowerBoundTimes.Count == 1
				? lowerBoundTimes[0]
				: SqlQueryFactory.CreateFunctionCall("max", lowerBoundTimes, DataValueType.DateTime);

			var upperBoundTime = upperBoundTimes.Count == 1
				? upperBoundTimes[0]
				: SqlQueryFactory.CreateFunctionCall("min", upperBoundTimes, DataValueType.DateTime);

			return (SqlBetweenExpression)SqlQueryFactory.CreateBetweenExpression(
				usedExpression,
				lowerBoundTime,
				upperBoundTime,
				DataValueType.Bool);
		}

		/// <summary>
		/// Only AND is transparent. Any other binary operator, such as OR or a comparison, marks
		/// its subtree as disallowed.
		/// </summary>
		public override void Visit(SqlBinaryExpression binaryOperatorExpression)
		{
			if (!binaryOperatorExpression.IsAnd())
			{
				insideDisallowed++;

				base.Visit(binaryOperatorExpression);

				insideDisallowed--;
				return;
			}

			insideAnd++;

			// Find if there is a time constraint in the Left or Right
			var leftWhenClause = TryGetWhenClause(binaryOperatorExpression.Left);
			// Checks both operands before visiting, because a matched operand is replaced by true
			// and must not be visited as an ordinary function call.
			var rightWhenClause = TryGetWhenClause(binaryOperatorExpression.Right);

			// Use base processing as usual if there is no WHEN clause
			if (leftWhenClause == null && rightWhenClause == null)
			{
				// Nothing is lifted here, so the base copy handles the whole node.
				base.Visit(binaryOperatorExpression);
				insideAnd--;
				return;
			}

			// Handle the remaining child
			var left = Transform(binaryOperatorExpression.Left);
			// Operands are transformed even when they are when clauses; the transformed value is
			// then discarded and replaced by true.
			var right = Transform(binaryOperatorExpression.Right);

			// Separate clauses
			if (leftWhenClause != null)
			{
				AddWhenClause(leftWhenClause);
				left = TrueConstant;
			}

			if (rightWhenClause != null)
			{
				AddWhenClause(rightWhenClause);
				right = TrueConstant;
			}

			// Push the finished result to the stack
			SqlExpression result = SqlQueryFactory.CreateAndExpression(
				left, right,
				binaryOperatorExpression.ExpectedType);

			Stack.Push((SqlTreeNode)result);
			insideAnd--;
		}

		public override void Visit(SqlNotExpression notExpression)
		{
			insideDisallowed++;

			base.Visit(notExpression);

			insideDisallowed--;
		}

		public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
		{
			insideDisallowed++;

			base.Visit(sqlSearchedCaseExpression);

			insideDisallowed--;
		}

		public override void Visit(SqlCastExpression sqlCastExpression)
		{
			insideDisallowed++;

			base.Visit(sqlCastExpression);

			insideDisallowed--;
		}

		public override void Visit(SqlFunctionCall sqlFunctionCall)
		{
			var whenClause = TryGetWhenClause(sqlFunctionCall);
			// Reached for a when_between that is not a direct AND operand, for example the
			// top-level expression. It is lifted when no AND encloses it or when a disallowed node
			// encloses it; otherwise it is copied as an ordinary function under the disallowed count.
			if (whenClause != null && (insideAnd == 0 || insideDisallowed > 0))
			{
				AddWhenClause(whenClause);

				Stack.Push(TrueConstant);
			}
			else
			{
				insideDisallowed++;

				base.Visit(sqlFunctionCall);

				insideDisallowed--;
			}
		}

		public override void Visit(SqlColumnReference columnReference)
		{
			insideDisallowed++;

			base.Visit(columnReference);

			insideDisallowed--;
		}

		public override void Visit(SqlInValuesExpression sqlInValuesExpression)
		{
			insideDisallowed++;

			base.Visit(sqlInValuesExpression);

			insideDisallowed--;
		}

		public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
		{
			insideDisallowed++;

			base.Visit(sqlIsNotNullExpression);

			insideDisallowed--;
		}

		public override void Visit(SqlIsNullExpression sqlIsNullExpression)
		{
			insideDisallowed++;

			base.Visit(sqlIsNullExpression);

			insideDisallowed--;
		}

		public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
		{
			insideDisallowed++;

			base.Visit(sqlSimpleCaseExpression);

			insideDisallowed--;
		}

		private void AddWhenClause(SqlBetweenExpression clause)
		{
			// The clause is still recorded so the walk can finish; the caller throws afterwards
			// because valid is false.
			if (insideDisallowed > 0)
			{
				valid = false;
			}

			// Don't add duplicates.
			var formattedWhenClause = formatter.DoFormat(clause);
			if (formattedWhenClauses.Add(formattedWhenClause))
			{
				whenClauses.Add(clause);
			}
		}

		private static SqlBetweenExpression TryGetWhenClause(SqlExpression expression)
		{
			// Assumes the call has at least three parameters: the expression, the lower bound and
			// the upper bound.
			var functionCall = expression.AsFunctionCall("when_between");
			if (functionCall != null)
			{
				var parameters = functionCall.Parameters;
				return (SqlBetweenExpression) SqlQueryFactory.CreateBetweenExpression(
					parameters[0],
					parameters[1],
					parameters[2],
					DataValueType.Bool);
			}

			return null;
		}

		/// <summary>
		/// Extract when clauses contained inside SN() expressions.
		/// </summary>
		private sealed class SnWhenClauseExtractor : CopyVisitor
		{
			/// <summary>
			/// Nesting depth of SN() calls; the list of lifted clauses is reset only at the
			/// outermost one, so inner SN calls share it.
			/// </summary>
			private int inSn;
			private IList<SqlExpression> whenBetweens;

			public static T Execute<T>(T node) where T : SqlTreeNode
			{
				var visitor = new SnWhenClauseExtractor();
				node.Accept(visitor);
				return (T)visitor.Result;
			}

			public override void Visit(SqlFunctionCall sqlFunctionCall)
			{
				if (sqlFunctionCall.IsFunction("SN"))
				{
					inSn++;
					if (inSn == 1)
					{
						whenBetweens = new List<SqlExpression>();
					}

					base.Visit(sqlFunctionCall);

					inSn--;
					// After inSn is decremented, an inner SN call with clauses also rebuilds with
					// the shared list. Lifted clauses are ANDed back beside the SN call so the
					// outer extractor can see them.
					if (whenBetweens.Any())
					{
						// Remember to keep everything from the original SN clause.
						SqlExpression rebuiltExpression = SqlQueryFactory.CreateAndExpression(
							(SqlExpression)Stack.Pop(),
							whenBetweens[0],
							DataValueType.Bool);

						foreach (SqlExpression whenClause in whenBetweens.Skip(1))
						{
							rebuiltExpression = SqlQueryFactory.CreateAndExpression(
								rebuiltExpression,
								whenClause,
								DataValueType.Bool);
						}

						Stack.Push(rebuiltExpression);
						return;
					}
				}
				else
				{
					base.Visit(sqlFunctionCall);
				}
			}

			public override void Visit(SqlBinaryExpression sqlBinaryExpression)
			{
				// Inside SN, a when_between operand of an AND is removed and the other operand
				// takes the AND's place. If both operands match, only the left one is lifted.
				if (inSn > 0 && sqlBinaryExpression.IsAnd())
				{
					base.Visit(sqlBinaryExpression);

					var transformed = (SqlBinaryExpression)Stack.Pop();
					if (IsWhenBetween(transformed.Left))
					{
						whenBetweens.Add(transformed.Left);
						Stack.Push(transformed.Right);
					}
					else
					{
						if (IsWhenBetween(transformed.Right))
						{
							whenBetweens.Add(transformed.Right);
							Stack.Push(transformed.Left);
						}
						else
						{
							Stack.Push(transformed);
						}
					}
					return;
				}

				base.Visit(sqlBinaryExpression);
			}

			private static bool IsWhenBetween(SqlExpression expression)
			{
				return expression.IsFunctionCall("when_between");
			}
		}
	}
}
