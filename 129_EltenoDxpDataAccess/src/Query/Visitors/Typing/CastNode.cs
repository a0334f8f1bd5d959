using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Access.Query.Visitors.Typing;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class CastNode : TypeExpressionNode
	{
		public CastNode(TypeExpressionNode expression, SqlDataType dataType)
		{
			this.Expression = expression;
			this.DataType = dataType;
		}

		public TypeExpressionNode Expression { get; private set; }
		public SqlDataType DataType { get; private set; }

		internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
		{
			// Only runs the inner expression when nothing is suggested and it is still unsolved;
			// its result and cast are not used, the cast's own type comes from DataType below.
			if (suggestedType == null && Expression.ResultType == null && !Expression.TrySolve(null, typeArbiter, out resultType, out explicitCastDataType))
			{
				return false;
			}

			if (ResultType == null)
			{
				// The default type for DataType is worked out on the first call; calls with a
				// suggestion convert from the default type instead.
				ResultType = typeArbiter.ProvideDefaultTypeFor(DataType);
				ExplicitCastDataType = null;
			}

			// If we have received some suggestion on what we should cast to, we coerce the cast type to it.
			if (suggestedType != null)
			{
				ExternalTypeInfo result;
				string explicitType;

				if (!typeArbiter.TryConvert(typeArbiter.ProvideDefaultTypeFor(DataType), suggestedType, out result, out explicitType))
				{
					// A failed conversion clears the stored type, so the next call starts over
					// from the default type.
					resultType = ResultType = null;
					explicitCastDataType = ExplicitCastDataType = null;
					return false;
				}

				ResultType = result;
				ExplicitCastDataType = explicitType;
			}

			resultType = ResultType;
			explicitCastDataType = ExplicitCastDataType;

			return true;
		}

		internal override int CompareTo(TypeExpressionNode right)
		{
			int result = LexicalCompareTypeWith(right);
			if (result != 0)
			{
				return result;
			}

			// The cast is safe because LexicalCompareTypeWith returned zero, which this code takes
			// to mean right is also a CastNode.
			return CompareTo((CastNode)right);
		}

		private int CompareTo(CastNode right)
		{
			int dataTypeResult = string.CompareOrdinal(DataType.TypeName, right.DataType.TypeName);
			// Type names are compared first, and the inner expressions only break a tie.
			return dataTypeResult == 0 ? Expression.CompareTo(right.Expression) : dataTypeResult;
		}
	}
}
