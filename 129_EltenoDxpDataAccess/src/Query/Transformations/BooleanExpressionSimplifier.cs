#if DEBUG
#endif
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Transformations
{
	internal sealed class BooleanExpressionSimplifier : CopyVisitor
	{
		private bool didRewrite;

		private BooleanExpressionSimplifier()
		{
			// empty
		}

		public static T Execute<T>(T node) where T : SqlTreeNode
		{
			BooleanExpressionSimplifier simplifier;
			do
			{
				simplifier = new BooleanExpressionSimplifier();
				node.Accept(simplifier);
				node = (T) simplifier.Result;
			} while (simplifier.didRewrite);

			return node;
		}

		private static SqlBinaryExpression And(SqlExpression left, SqlExpression right)
		{
			return (SqlBinaryExpression)SqlQueryFactory.CreateAndExpression(left, right, DataValueType.Bool);
		}

		public override void Visit(SqlBinaryExpression binaryExpression)
		{
			SqlExpression simplification = Rewrite(binaryExpression);
			if (simplification == null)
			{
				base.Visit(binaryExpression);
				return;
			}

			didRewrite = true;
			simplification.Accept(this);
		}

		private static SqlExpression Rewrite(SqlBinaryExpression binaryExpression)
		{
			if(!binaryExpression.IsAnd() && !binaryExpression.IsOr())
				return null;

			return Rewrite1(binaryExpression)
			       ?? Rewrite2(binaryExpression)
			       ?? Rewrite3(binaryExpression)
			       ?? Rewrite4(binaryExpression);
		}

		private static IEnumerable<SqlExpression> Flatten(SqlExpression expression)
		{
			var andExpression = expression.AsAnd();
			if(andExpression == null)
			{
				yield return expression;
			}
			else
			{
				foreach (var simple in Flatten(andExpression.Left))
				{
					yield return simple;
				}

				foreach (var simple in Flatten(andExpression.Right))
				{
					yield return simple;
				}
			}
		}

		private static SqlExpression Unflatten(IEnumerable<SqlExpression> expressions, string operatorName)
		{
			SqlExpression expression = null;
			foreach (var simpleExpression in expressions.Where(expr => expr != null))
			{
				if (expression == null)
				{
					expression = simpleExpression;
				}
				else
				{
					expression = SqlQueryFactory.CreateBinaryOperatorExpression(operatorName,
					                                                            expression, simpleExpression,
					                                                            DataValueType.Bool);
				}
			}
			return expression;
		}

		private static SqlExpression Rewrite1(SqlBinaryExpression binaryExpression)
		{
			if (!binaryExpression.IsOr()) return null;

			SqlBinaryExpression leftAnd = binaryExpression.Left.AsAnd();
			SqlBinaryExpression rightAnd = binaryExpression.Right.AsAnd();

			if (leftAnd == null || rightAnd == null) return null;

			IEnumerable<SqlExpression> oneClauses = Flatten(leftAnd);
			var otherClauses = Flatten(rightAnd).ToList();

			var oneOnly = new Queue<SqlExpression>();
			var twoOnly = new Queue<SqlExpression>();

			foreach (var expr in oneClauses)
			{
				var idx = otherClauses.FindIndex(r => r.StructurallyEquals(expr));
				if (idx != -1)
				{
					twoOnly.Enqueue(expr);
					otherClauses.RemoveAt(idx);
				}
				else
				{
					oneOnly.Enqueue(expr);
				}
			}

			// Could not find any common expressions... cannot rewrite
			if (!twoOnly.Any()) return null;

			var common = Unflatten(twoOnly, "AND");
			var left = Unflatten(oneOnly, "AND");
			var right = Unflatten(otherClauses, "AND");

			if (left == null || right == null)
			{
				return common;
			}

			var newRight = Unflatten(new[] {left, right},
				"OR");
			return Unflatten(new[] {common, newRight},
				"AND");

		}

		/// <summary>
		/// <![CDATA[ 
		/// A AND B --> A AND simplify(B, NOT A)
		/// ]]>
		/// </summary>
		private static SqlExpression Rewrite2(SqlBinaryExpression binaryExpression)
		{
			if (!binaryExpression.IsAnd()) return null;

			var testExpressions = Flatten(binaryExpression.Left);
			SqlExpression expressionToMutate = binaryExpression.Right;
			var didUpdate = false;

			foreach (var testExpr in testExpressions)
			{
				var expressionRemover = new ExpressionRemover(testExpr);
				expressionToMutate.Accept(expressionRemover);
				if (expressionRemover.DidChange)
				{
					expressionToMutate = (SqlExpression) expressionRemover.Result;
					didUpdate = true;
				}
			}

			return didUpdate ? And(binaryExpression.Left, expressionToMutate) : null;
		}

		/// <summary>
		/// <![CDATA[ 
		/// A AND B --> B AND A
		/// ]]>
		/// </summary>
		private static SqlExpression Rewrite3(SqlBinaryExpression binaryExpression)
		{
			if (!binaryExpression.IsAnd()) return null;

			return Rewrite2(And(binaryExpression.Right, binaryExpression.Left));
		}

		/// <summary>
		/// <![CDATA[ 
		/// A OP A --> A
		/// ]]>
		/// </summary>
		private static SqlExpression Rewrite4(SqlBinaryExpression binaryExpression)
		{
			if (!binaryExpression.IsRelational && binaryExpression.Left.StructurallyEquals(binaryExpression.Right))
			{
				return binaryExpression.Left;
			}

			return null;
		}

		private sealed class ExpressionRemover : CopyVisitor
		{
			private readonly SqlExpression expression;

			public ExpressionRemover(SqlExpression expression)
			{
				this.expression = expression;
			}

			public bool DidChange { get; private set; }

			public override void Visit(SqlBinaryExpression binaryExpression)
			{
				if (!binaryExpression.IsAnd())
				{
					base.Visit(binaryExpression);
					return;
				}

				SqlExpression st;
				if (expression.StructurallyEquals(binaryExpression.Left))
				{
					st = binaryExpression.Right;
				}
				else if (expression.StructurallyEquals(binaryExpression.Right))
				{
					st = binaryExpression.Left;
				}
				else
				{
					base.Visit(binaryExpression);
					return;
				}

				st.Accept(this);
				DidChange = true;
			}
		}
	}
}
