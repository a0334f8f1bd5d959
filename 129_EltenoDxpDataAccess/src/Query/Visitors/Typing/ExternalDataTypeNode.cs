/*
 * Wraps one fixed external type as a leaf of a type expression, with ResultType set to it at
 * construction. TrySolve without a suggestion resets the result to that type; with one, the
 * arbiter converts the fixed type to the suggestion, storing the result and explicit cast type, or
 * clearing both and failing. After LexicalCompareTypeWith ties, nodes are ordered by the injected
 * comparer on their types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class ExternalDataTypeNode : TypeExpressionNode
	{
		private readonly IComparer<ExternalTypeInfo> comparer;

		public ExternalDataTypeNode(ExternalTypeInfo type, IComparer<ExternalTypeInfo> comparer)
		{
			this.Type = type;
			this.comparer = comparer;
			ResultType = type;
		}

		public ExternalTypeInfo Type { get; private set; }

		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			if (suggestedType == null)
			{
				resultType = ResultType = Type;
				explicitCastDataType = ExplicitCastDataType = null;
				return true;
			}

			ExternalTypeInfo result;
			string explicitType;

			// Conversion starts from Type rather than the previous ResultType, so the effects of
			// earlier suggestions do not pile up.
			if (typeArbiter.TryConvert(Type, suggestedType, out result, out explicitType))
			{
				resultType = ResultType = result;
				explicitCastDataType = ExplicitCastDataType = explicitType;
				return true;
			}

			resultType = ResultType = null;
			explicitCastDataType = ExplicitCastDataType = null;

			return false;
		}

		internal override int CompareTo(TypeExpressionNode right)
		{
			int result = LexicalCompareTypeWith(right);
			if (result != 0)
			{
				return result;
			}

			return CompareTo((ExternalDataTypeNode)right);
		}

		private int CompareTo(ExternalDataTypeNode right)
		{
			return comparer.Compare(Type, right.Type);
		}
	}
}
