using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;

namespace Elteno.Dxp.Data.Adapters.Ssas.Mdx
{
	internal class SubCubeLevelOptimizationDecider : SubCubeExpressionVisitor
	{
		/// <summary>
		/// Starts true so an expression with no disqualifying node, such as a lone true or false
		/// leaf, allows the optimizations; visits only ever clear it.
		/// </summary>
		private bool optimizeFlag = true;

		private SubCubeLevelOptimizationDecider()
		{
		}

		public static bool UseSubCubeLevelOptimizations(SubCubeExpression expression)
		{
			// A fresh instance per call keeps the flag from leaking between expressions, which is
			// why the constructor is private.
			var sclud = new SubCubeLevelOptimizationDecider();
			expression.Accept(sclud);
			return sclud.optimizeFlag;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override void Visit(SubCubeGroundSingleHierarchyAndExpression node)
		{
            // for further optimizations, traverse and gather list of single-hierarchy members
            // this optimization is known as NonEmptyByMembersList
		}

		/// <summary>
		/// Any nested intersection clears the flag, and its operands are not visited.
		/// </summary>
		public override void Visit(SubCubeSingleHierarchyAndExpression node)
		{
            // this is where the actual intersection happens, so it's way to late for these optimizations
            // this optimization is known as NonEmptyByZip
			optimizeFlag = false;
		}

		public override void Visit(SubCubeSimpleMultiHierarchyAndExpression node)
		{
			foreach (SubCubeExpression operand in node.Operands)
			{
				// Once an operand has cleared the flag the answer is fixed at false, so the
				// remaining operands are skipped; the check runs before each visit, including the
				// first.
				if (!optimizeFlag)
				{
					return;
				}

				operand.Accept(this);
			}
		}

		public override void Visit(SubCubeMultiHierarchyAndExpression node)
		{
		    // this optimization is known as NonEmptyByMDX
			optimizeFlag = false;
		}

		public override void Visit(SubCubeSingleHierarchyOrExpression node)
		{
            // this optimization is known as NonEmptyByUnion
			foreach (SubCubeExpression operand in node.Operands)
			{
				// Union operands are inspected one by one; a single disqualifying operand rules
				// out the optimizations for the whole expression.
				if (!optimizeFlag)
				{
					return;
				}

				operand.Accept(this);
			}
		}

		public override void Visit(SubCubeMultiHierarchyOrExpression node)
		{
            // this optimization is known as NonEmptyByUnion
            foreach (SubCubeExpression operand in node.Operands)
			{
				if (!optimizeFlag)
				{
					return;
				}

				operand.Accept(this);
			}
		}

		/// <summary>
		/// Negation always clears the flag regardless of its operand.
		/// </summary>
		public override void Visit(SubCubeNotExpression node)
		{
		    // while this would be an optimization it will never appear since NOT is not produced by the pseudo code generator
            // this optimization is known as NonEmptyByNotInPrevSq
			optimizeFlag = false;
		}

		public override void Visit(SubCubeTrueExpression node)
		{
		    // might eliminate the sub-cube condition, but we can "skip" this and produce an empty expression
		}

		public override void Visit(SubCubeFalseExpression node)
		{
		    // might eliminate the sub-cube condition, but we can "skip" this and produce an empty expression
		}
	}
}
