/*
 * Types a simple CASE expression, one that compares a single operand against its WHEN values. The
 * operand is typed first, using the whole expression's suggested type as its hint, and its type is
 * then passed, together with the suggestion, to the base CaseNode solver. Ordering extends the
 * base CaseNode comparison with the operand, and a missing operand sorts first.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	[DoNotUseOutsideAssembly]
	internal class SimpleCaseNode : CaseNode
	{
		private readonly TypeExpressionNode conditionNode;

		public SimpleCaseNode(TypeExpressionNode conditionNode, IList<OperatorNode> whenClauses, TypeExpressionNode elseNode) : base(whenClauses, elseNode)
		{
			this.conditionNode = conditionNode;
		}

		/// <summary>
		/// When solving the operand fails, this node's types are reset to null and the base solver
		/// is not called.
		/// </summary>
		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (conditionNode.ResultType == null)
			{
				if (!conditionNode.TrySolve(suggestedType, typeArbiter, out resultType, out explicitCastDataType))
				{
					ResultType = resultType = null;
					ExplicitCastDataType = explicitCastDataType = null;
					return false;
				}
				conditionNode.ResultType = resultType;
				conditionNode.ExplicitCastDataType = explicitCastDataType;
			}
			
			return TrySolve(conditionNode.ResultType, suggestedType, typeArbiter, out resultType, out explicitCastDataType);
		}

		internal override int CompareTo(TypeExpressionNode right)
		{
			int comparison = LexicalCompareTypeWith(right);
			if (comparison != 0)
				return comparison;
			else
				return CompareTo((SimpleCaseNode) right);
		}

		/// <summary>
		/// The base comparison of the WHEN and ELSE parts decides first. The operand only breaks
		/// ties, and a null operand sorts before a present one.
		/// </summary>
		private int CompareTo(SimpleCaseNode right)
		{
			int comparison = base.CompareTo(right);

			if (comparison != 0)
				return comparison;

			if (conditionNode == null)
			{
				if (right.conditionNode != null)
					return -1;
				return 0;
			}

			if (right.conditionNode != null)
				return conditionNode.CompareTo(right.conditionNode);

			return 1;
		}
	}
}
