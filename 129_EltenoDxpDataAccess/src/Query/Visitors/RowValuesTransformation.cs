namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Contains functions that simplifies or eliminates tuples (row values, multiple columns in single expression).
	/// </summary>
	[DataAccessApi]
	public static class RowValuesTransformation
	{
		/// <summary>
		/// Optimizes the SQL query by combing predicates into tuple-in expressions.
		/// </summary>
		/// <typeparam name="T">The <see cref="SqlTreeNode"/> type.</typeparam>
		/// <param name="node">The node where to start optimization</param>
		/// <returns>The resulting optimized query.</returns>
		public static T Optimize<T>(T node) where T : SqlTreeNode
		{
			RowValuesOptimizer optimizer;
			// Each pass merges only adjacent pairs, so passes repeat until one makes no rewrite.
			// For example, a OR b OR c needs two passes.
			do
			{
				optimizer = new RowValuesOptimizer();
				node.Accept(optimizer);
				node = (T)optimizer.Result;
			} while (optimizer.DidRewrite);

			return node;
		}

		/// <summary>
		/// Eliminates the use of tuples entirely.
		/// </summary>
		/// <typeparam name="T">The <see cref="SqlTreeNode"/> type.</typeparam>
		/// <param name="node">The node where to start optimization</param>
		/// <returns>The resulting optimized query.</returns>
		public static T RewriteToRelationalExpressions<T>(T node) where T : SqlTreeNode
		{
			RowValuesRewriter rewriter = new RowValuesRewriter();
			node.Accept(rewriter);
			return (T)rewriter.Result;
		}

		/// <summary>
		/// Extracts null values in in-expression to a separate equality expression.
		/// <para>
		/// This makes API comprising expressions executed in-memory behave the same way as
		/// DBs which require the user to explicitly check null equality.
		/// </para>
		/// </summary>
		/// <typeparam name="T">The <see cref="SqlTreeNode"/> type.</typeparam>
		/// <param name="node">The node where to start optimization</param>
		/// <returns>The resulting optimized query.</returns>
		public static T ExtractNullComparisons<T>(T node) where T : SqlTreeNode
		{
			NullValuesExtractor extractor = new NullValuesExtractor();
			node.Accept(extractor);
			return (T)extractor.Result;
		}

		/// <summary>
		/// This is lazy, so the NotSupported exception is raised only when a non-tuple element is
		/// reached during enumeration.
		/// </summary>
		private static IEnumerable<SqlRowValueExpression> CastRowValueExpressions(IEnumerable<SqlExpression> values)
		{
			foreach (var expression in values)
			{
				if (!(expression is SqlRowValueExpression))
				{
					throw ExceptionHelper.NotSupported("Only RowValueExpressions can be used in tuple-in lists. Got expression of type '{0}'.", expression.GetType().Name);
				}

				yield return (SqlRowValueExpression)expression;
			}
		}

		private sealed class RowValuesOptimizer : CopyVisitor
		{
			public bool DidRewrite { get; private set; }

			/// <inheritdoc />
			public override void Visit(SqlBinaryExpression binaryExpression)
			{
				var rewrite = Rewrite(binaryExpression);
				if (rewrite == null)
				{
					base.Visit(binaryExpression);
					return;
				}

				// The merged expression is visited again so it can merge further with its own
				// subexpressions in the same pass.
				DidRewrite = true;
				rewrite.Accept(this);
			}

			private static SqlExpression Rewrite(SqlBinaryExpression binaryExpression)
			{
				SqlInValuesExpression left;
				SqlInValuesExpression right;
				if (TryGetTuplesInExpression(binaryExpression.Left, out left)
					&& TryGetTuplesInExpression(binaryExpression.Right, out right)
					&& left.Negated == right.Negated)
				{
					var negated = left.Negated;
					// Lists are joined only for OR of IN, or AND of NOT IN. Both keep the meaning
					// of the original.
					if (!(binaryExpression.IsOr() && !negated || binaryExpression.IsAnd() && negated))
					{
						return null;
					}

					if (!left.Left.StructurallyEquals(right.Left))
					{
						// cannot combine different tuples into a single in-expression
						return null;
					}

					return SqlQueryFactory.CreateInExpression(left.Left, left.Right.Concat(right.Right).ToList(), negated, binaryExpression.ExpectedType);
				}

				return null;
			}

			private static bool TryGetTuplesInExpression(SqlExpression expr, out SqlInValuesExpression inValues)
			{
				var inVal = expr as SqlInValuesExpression;
				if (inVal != null && inVal.Left is SqlRowValueExpression)
				{
					inValues = inVal;
					return true;
				}

				inValues = null;
				return false;
			}
		}

		private sealed class RowValuesRewriter : CopyVisitor
		{
			public override void Visit(SqlInValuesExpression sqlInValuesExpression)
			{
				var left = sqlInValuesExpression.Left as SqlRowValueExpression;
				if (left == null)
				{
					base.Visit(sqlInValuesExpression);
					return;
				}

				bool negated = sqlInValuesExpression.Negated;
				var leftComponents = left.Components;

				var tuples = CastRowValueExpressions(sqlInValuesExpression.Right);
				var relationalComparisons = new List<SqlExpression>();
				foreach (var tuple in tuples)
				{
					var exprs = new List<SqlExpression>();
					// Components are matched by index, so each tuple must have no more components
					// than the left row value.
					for (int i = 0; i < tuple.Components.Count; ++i)
					{
						var tupleValue = tuple.Components[i];
						var testExpression =
							tupleValue is SqlNull
							? SqlQueryFactory.CreateIsNullExpression(leftComponents[i], DataValueType.Bool)
							: SqlQueryFactory.CreateEqualsExpression(leftComponents[i], tupleValue, DataValueType.Bool);

						testExpression.Accept(this);

						exprs.Add((SqlExpression)Stack.Pop());
					}

					var conjunction = SqlQueryFactory.CreateBinaryOperatorExpressions("AND", exprs, DataValueType.Bool);
					if (negated)
					{
						conjunction = SqlQueryFactory.CreateNotExpression(conjunction, DataValueType.Bool);
					}

					relationalComparisons.Add(conjunction);
				}

				// By De Morgan, NOT IN becomes an AND of negated conjunctions, and IN becomes an
				// OR of them.
				var operatorText = negated ? "AND" : "OR";
				Stack.Push(SqlQueryFactory.CreateBinaryOperatorExpressions(operatorText, relationalComparisons, DataValueType.Bool));
			}
		}

		private sealed class NullValuesExtractor : CopyVisitor
		{
			public override void Visit(SqlInValuesExpression sqlInValuesExpression)
			{
				var left = sqlInValuesExpression.Left as SqlRowValueExpression;
				if (left == null)
				{
					base.Visit(sqlInValuesExpression);
					return;
				}

				bool negated = sqlInValuesExpression.Negated;
				var tuples = CastRowValueExpressions(sqlInValuesExpression.Right);

				var tuplesWithNull = new List<SqlExpression>();
				var tuplesWithoutNull = new List<SqlExpression>();

				foreach (var tuple in tuples)
				{
					if (tuple.Components.Any(c => c is SqlNull))
					{
						tuplesWithNull.Add(tuple);
					}
					else
					{
						tuplesWithoutNull.Add(tuple);
					}
				}

				// When no tuple has a NULL, the IN expression is only copied and nothing else
				// changes.
				if (!tuplesWithNull.Any())
				{
					base.Visit(sqlInValuesExpression);
					return;
				}

				var inComparisons = new List<SqlExpression>();
				// An IN with an empty list is not emitted, so only the rewritten NULL tuples are
				// left.
				if (tuplesWithoutNull.Any())
				{
					inComparisons.Add(SqlQueryFactory.CreateInExpression(left, tuplesWithoutNull, negated, DataValueType.Bool));
				}

				var inCompWithNull = SqlQueryFactory.CreateInExpression(left, tuplesWithNull, negated, DataValueType.Bool);
				inComparisons.Add(RewriteToRelationalExpressions<SqlExpression>(inCompWithNull));

				var combination = SqlQueryFactory.CreateBinaryOperatorExpressions(negated ? "AND" : "OR", inComparisons, DataValueType.Bool);
				Stack.Push(combination);
			}
		}
	}
}
